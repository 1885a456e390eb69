using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Plays a DOTween sequence each time it is enabled, or when triggered. The sequence holds the
/// tweens configured for this animation; with none it finishes on the next frame.
/// Events.OnSequenceComplete fires when a play finishes (or is skipped to its end), not when it is
/// reset.
/// </summary>
public class UIAnimSequence : MonoBehaviour
{
    [Serializable]
    public class SequenceEvents
    {
        public UnityEvent OnSequenceComplete = new UnityEvent();
    }

    [SerializeField]
    private SequenceEvents events = new SequenceEvents();

    private bool playing;
    private bool resetting;

    public SequenceEvents Events
    {
        get { return events; }
    }

    /// <summary>The current play's sequence; null before the first play and after Reset.</summary>
    public Sequence Sequence { get; private set; }

    private void OnEnable()
    {
        OnTriggerSequence();
    }

    public bool IsPlaying()
    {
        return playing;
    }

    /// <summary>Makes the sequence now if there is none yet, so callers can hook it before it plays.</summary>
    public void PreloadSequence()
    {
        if (Sequence == null)
        {
            Sequence = CreateSequence();
        }
    }

    /// <summary>
    /// Starts a play and returns its sequence. While a play (or a preloaded sequence) is still
    /// running, that sequence is returned instead.
    /// </summary>
    public Sequence OnTriggerSequence()
    {
        if (Sequence == null || !playing)
        {
            Sequence = CreateSequence();
        }
        return Sequence;
    }

    /// <summary>Jumps a running play to its end, firing its callbacks.</summary>
    public void Skip()
    {
        if (Sequence != null && playing)
        {
            Sequence.Complete(true);
        }
    }

    /// <summary>Stops the current play without completing it and forgets its sequence.</summary>
    public void Reset()
    {
        if (Sequence != null)
        {
            resetting = true;
            Sequence.Kill();
            resetting = false;
        }
        Sequence = null;
        playing = false;
    }

    private Sequence CreateSequence()
    {
        Sequence sequence = DOTween.Sequence();
        playing = true;
        // OnKill follows completion; callers may replace OnComplete, so it is not used here.
        sequence.OnKill(() => HandleKilled(sequence));
        return sequence;
    }

    private void HandleKilled(Sequence sequence)
    {
        if (sequence != Sequence)
        {
            return;
        }
        playing = false;
        if (!resetting && this != null)
        {
            events.OnSequenceComplete.Invoke();
        }
    }
}
