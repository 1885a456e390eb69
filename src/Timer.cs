using UnityEngine;

/// <summary>A countdown in game time (Time.time). A timer that was never started counts as finished.</summary>
public class Timer
{
    private float startTime;
    private float duration;

    public void Start(float seconds)
    {
        startTime = Time.time;
        duration = seconds;
    }

    public bool Finished
    {
        get { return GetCompletionPercentage() >= 1f; }
    }

    /// <summary>0 at the start, 1 once the duration has passed.</summary>
    public float GetCompletionPercentage()
    {
        if (duration <= 0f)
        {
            return 1f;
        }
        return Mathf.Clamp01((Time.time - startTime) / duration);
    }
}
