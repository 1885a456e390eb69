/*
 * Drives a shader swipe transition with a timer, SwipeValue, that counts up from 0 to Duration
 * while fading in and back down to 0 while fading out. Each frame its fraction of Duration is
 * written to the material's "_Cutoff" float. Start takes the Image's material and gives it the
 * transition texture. The base class state picks the direction, and reaching either end calls
 * OnFadedIn or OnFadedOut.
 */
using UnityEngine;
using UnityEngine.UI;
using com.torvinex.unityui;

public class ShaderTransition : SAUITransition
{
	public float Duration = 1.0f;

	[SerializeField]
	private Texture EffectTexture;

	private float SwipeValue;

	private Material EffectMaterial;

	protected override void Start()
	{
		base.Start();

		// Update divides by Duration, so a zero or negative value would give infinity or NaN; it
		// falls back to one second.
		if (Duration <= 0.0f)
			Duration = 1.0f;

		EffectMaterial = GetComponent<Image>().material;
		EffectMaterial.SetTexture("_TransitionTex", EffectTexture);
	}

	protected override void DoFadeIn(bool instantly)
	{
		SwipeValue = 0.0f;
	}

	protected override void DoFadeOut(bool instantly)
	{
		SwipeValue = Duration;
	}

	public override void FastForward()
	{
		base.FastForward();

		if (State == SAUITranstionState.INTRANSITION_IN)
		{
			SwipeValue = Duration;
			OnFadedIn();
		}
		else if (State == SAUITranstionState.INTRANSITION_OUT)
		{
			SwipeValue = 0.0f;
			OnFadedOut();
		}
	}

	private void Update()
	{
		if (State == SAUITranstionState.INTRANSITION_IN)
		{
			if (SwipeValue < Duration)
			{
				SwipeValue += Time.deltaTime;

				if (SwipeValue >= Duration)
				{
					SwipeValue = Duration;
					OnFadedIn();
				}
			}
		}
		else if (State == SAUITranstionState.INTRANSITION_OUT)
		{
			if (SwipeValue > 0.0f)
			{
				SwipeValue -= Time.deltaTime;

				if (SwipeValue <= 0.0f)
				{
					SwipeValue = 0.0f;
					OnFadedOut();
				}
			}
		}

		// The value is written every frame in every state; for example, Duration 2 and SwipeValue
		// 0.5 give a cutoff of 0.25.
		EffectMaterial.SetFloat("_Cutoff", SwipeValue / Duration);
	}
}
