// Stand-in for DOTween (DG.Tweening), the tweening library: the DOTween entry point and the runner.
// Live tweens are advanced once a frame by Time.deltaTime from the Update of a component on a
// DontDestroyOnLoad GameObject ("[DOTween]"), made when the first tween is made and made again if
// it was destroyed.
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
	public static class DOTween
	{
		/// <summary>Makes an empty sequence that plays at once.</summary>
		public static Sequence Sequence()
		{
			var sequence = new Sequence();
			TweenManager.Add(sequence);
			return sequence;
		}
	}

	internal static class TweenManager
	{
		private static readonly List<Tween> live = new List<Tween>();
		private static DOTweenComponent runner;

		internal static void Add(Tween tween)
		{
			if (runner == null)
			{
				var go = new GameObject("[DOTween]");
				Object.DontDestroyOnLoad(go);
				go.hideFlags = HideFlags.HideAndDontSave;
				runner = go.AddComponent<DOTweenComponent>();
			}
			live.Add(tween);
		}

		internal static void Remove(Tween tween)
		{
			live.Remove(tween);
		}

		/// <summary>Tweens made during this pass start moving on the next frame.</summary>
		internal static void Update(float deltaTime)
		{
			foreach (Tween tween in live.ToArray())
			{
				tween.Advance(deltaTime);
			}
		}
	}

	internal sealed class DOTweenComponent : MonoBehaviour
	{
		private void Update()
		{
			TweenManager.Update(Time.deltaTime);
		}
	}
}
