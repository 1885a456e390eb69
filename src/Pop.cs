using DG.Tweening;
using UnityEngine;

/// <summary>A quick pop of its transform: up to PopScale and back to its resting scale over Duration.</summary>
public class Pop : MonoBehaviour
{
    public float PopScale = 1.25f;
    public float Duration = 0.3f;

    private Vector3 restingScale = Vector3.one;
    private Tween running;

    private void Awake()
    {
        restingScale = transform.localScale;
    }

    /// <summary>With restart, a pop that is running starts over; without, it is left to finish.</summary>
    public void PopBegin(bool restart)
    {
        if (running != null)
        {
            if (!restart)
            {
                return;
            }
            running.Kill();
        }
        transform.localScale = restingScale;
        Tween up = transform.DOScale(restingScale * PopScale, Duration * 0.5f);
        Track(up);
        up.OnComplete(() =>
        {
            if (running == up && this != null)
            {
                Track(transform.DOScale(restingScale, Duration * 0.5f));
            }
        });
    }

    /// <summary>running names the pop's live tween; it is cleared when that tween dies.</summary>
    private void Track(Tween tween)
    {
        running = tween;
        tween.OnKill(() =>
        {
            if (running == tween)
            {
                running = null;
            }
        });
    }
}
