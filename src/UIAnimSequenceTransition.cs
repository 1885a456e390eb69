/*
 * A transition driven by two UIAnimSequence objects. Starting a fade turns on the matching
 * sequence's GameObject, and if the opposite sequence is still playing it is skipped and hidden.
 * Update reports completion to the base class once the sequence for the current state stops
 * playing. FastForward skips that sequence and reports completion right away.
 */
using UnityEngine;
using UnityEngine.UI;
using com.torvinex.unityui;

public class UIAnimSequenceTransition : SAUITransition
{
	[SerializeField]
	private UIAnimSequence FadeInSequence;

	[SerializeField]
	private UIAnimSequence FadeOutSequence;

	private void Awake()
	{
	}

	protected override void DoFadeIn(bool instantly)
	{
		// Stops an unfinished fade-out so the two sequences never play at once.
		if (FadeOutSequence.IsPlaying())
		{
			FadeOutSequence.Skip();
			FadeOutSequence.gameObject.SetActive(false);
		}
		FadeInSequence.gameObject.SetActive(true);
	}

	protected override void DoFadeOut(bool instantly)
	{
		if (FadeInSequence.IsPlaying())
		{
			FadeInSequence.Skip();
			FadeInSequence.gameObject.SetActive(false);
		}
		FadeOutSequence.gameObject.SetActive(true);
	}

	public override void FastForward()
	{
		base.FastForward();

		if (State == SAUITranstionState.INTRANSITION_IN)
		{
			if (FadeInSequence != null)
				FadeInSequence.Skip();
			OnFadedIn();
		}
		else if (State == SAUITranstionState.INTRANSITION_OUT)
		{
			if (FadeOutSequence != null)
				FadeOutSequence.Skip();
			OnFadedOut();
		}
	}

	private void Update()
	{
		if (State == SAUITranstionState.INTRANSITION_IN && FadeInSequence != null && !FadeInSequence.IsPlaying())
		{
			OnFadedIn();
		}
		else if (State == SAUITranstionState.INTRANSITION_OUT && FadeOutSequence != null && !FadeOutSequence.IsPlaying())
		{
			OnFadedOut();
		}
	}
}
