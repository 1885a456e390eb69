// Stand-in for DOTween (DG.Tweening), the tweening library: the extension methods the game's
// scripts call, the Transform shortcuts (DOMove, DOScale) and the tween settings (SetDelay,
// SetEase, OnComplete, OnKill). Settings return the tween so they chain.
using UnityEngine;

namespace DG.Tweening
{
	public static class ShortcutExtensions
	{
		/// <summary>Moves the transform's world position to endValue.</summary>
		public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
		{
			var tween = new Tweener(target, () => target.position, value => target.position = value, endValue, duration, snapping);
			TweenManager.Add(tween);
			return tween;
		}

		/// <summary>Scales the transform's local scale to endValue.</summary>
		public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
		{
			var tween = new Tweener(target, () => target.localScale, value => target.localScale = value, endValue, duration, false);
			TweenManager.Add(tween);
			return tween;
		}

		/// <summary>Scales the transform's local scale to endValue on all three axes.</summary>
		public static Tweener DOScale(this Transform target, float endValue, float duration)
		{
			return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
		}
	}

	public static class TweenSettingsExtensions
	{
		/// <summary>Waits delay seconds before starting; only counts before the tween has started.</summary>
		public static T SetDelay<T>(this T t, float delay) where T : Tween
		{
			t.delay = delay;
			return t;
		}

		public static T SetEase<T>(this T t, Ease ease) where T : Tween
		{
			t.ease = ease;
			return t;
		}

		/// <summary>Replaces the callback fired when the tween completes.</summary>
		public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
		{
			t.onComplete = action;
			return t;
		}

		/// <summary>Replaces the callback fired when the tween dies (after completing or on Kill).</summary>
		public static T OnKill<T>(this T t, TweenCallback action) where T : Tween
		{
			t.onKill = action;
			return t;
		}
	}
}
