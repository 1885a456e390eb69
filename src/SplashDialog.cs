/*
 * An empty dialog type; all of its behaviour comes from BaseDialog.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class SplashDialog : BaseDialog
{ }
