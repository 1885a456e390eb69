using System.Collections;
using TorviNex.UnityCommon;
using UnityEngine;

/// <summary>
/// The app's coroutine host. It survives scene loads, so its coroutines run on until they end,
/// are stopped, or the object is destroyed.
/// </summary>
public class PangolinCoroutineRunner : MonoBehaviour, IPangolinCoroutineRunner
{
    private void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }

    public Coroutine StartProfiledCoroutine(string name, IEnumerator routine)
    {
        return StartCoroutine(ProfiledCoroutine.Wrap(name, routine));
    }
}
