/*
 * Drives a fill bar in which one value sets the foreground image's fill amount and picks its
 * colour from the gradient.
 */
using UnityEngine;
using UnityEngine.UI;

public class ProgressBar : MonoBehaviour
{
    public Image BG;
    public Image FG;
    public Gradient Gradient;

    public float Value
    {
        get { return FG.fillAmount; }
        set
        {
            FG.fillAmount = value;
            FG.color = Gradient.Evaluate(value);
        }
    }
}
