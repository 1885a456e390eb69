// Stand-in for DOTween (DG.Tweening), the tweening library: the tween types. A tween waits out its
// delay, then interpolates its target from the value it finds at start to the end value over its
// duration, completes (OnComplete) and dies (OnKill). The frames come from DOTween's runner object
// (DOTween.cs). Only what the game's scripts call is here.
using System;
using UnityEngine;

namespace DG.Tweening
{
	public delegate void TweenCallback();

	public enum Ease
	{
		Linear,
		InOutQuad
	}

	public abstract class Tween
	{
		internal float duration;
		internal float delay;
		internal Ease ease = Ease.Linear;
		internal TweenCallback onComplete;
		internal TweenCallback onKill;

		/// <summary>Seconds since the tween was created, its delay included.</summary>
		private float position;
		private bool started;
		private bool completed;
		private bool killed;

		/// <summary>The object the tween changes; when it is destroyed the tween dies quietly.</summary>
		private readonly UnityEngine.Object target;

		internal Tween(UnityEngine.Object target, float duration)
		{
			this.target = target;
			this.duration = Math.Max(0f, duration);
		}

		/// <summary>Jumps to the end, firing OnComplete and then OnKill.</summary>
		public void Complete()
		{
			Complete(false);
		}

		/// <summary>
		/// Jumps to the end, firing OnComplete and then OnKill. In DOTween withCallbacks also fires the
		/// callbacks of the tweens inside a sequence; sequences here hold none, so it changes nothing.
		/// </summary>
		public void Complete(bool withCallbacks)
		{
			if (killed || completed)
			{
				return;
			}
			if (TargetGone())
			{
				Kill();
				return;
			}
			Start();
			position = delay + duration;
			Finish();
		}

		/// <summary>Stops the tween where it is and fires OnKill; with complete, it completes first.</summary>
		public void Kill(bool complete = false)
		{
			if (killed)
			{
				return;
			}
			if (complete && !completed)
			{
				Complete();
				return;
			}
			killed = true;
			TweenManager.Remove(this);
			Fire(onKill);
		}

		/// <summary>Moves the tween on by seconds of its own time (one frame's worth).</summary>
		internal void Advance(float seconds)
		{
			if (killed || completed)
			{
				return;
			}
			if (TargetGone())
			{
				Kill();
				return;
			}
			position += seconds;
			if (position < delay)
			{
				return;
			}
			Start();
			float elapsed = position - delay;
			if (elapsed >= duration)
			{
				Finish();
				return;
			}
			Apply(Evaluate(elapsed / duration));
		}

		/// <summary>Sets the tween to the end and completes it; it then dies.</summary>
		private void Finish()
		{
			Start();
			Apply(1f);
			completed = true;
			Fire(onComplete);
			Kill();
		}

		private void Start()
		{
			if (!started)
			{
				started = true;
				Startup();
			}
		}

		private bool TargetGone()
		{
			return !ReferenceEquals(target, null) && target == null;
		}

		private float Evaluate(float t)
		{
			switch (ease)
			{
				case Ease.InOutQuad:
					return t < 0.5f ? 2f * t * t : 1f - (-2f * t + 2f) * (-2f * t + 2f) / 2f;
				default:
					return t;
			}
		}

		/// <summary>Reads the start value from the target, on the first frame after the delay.</summary>
		protected abstract void Startup();

		/// <summary>Sets the target at eased progress t.</summary>
		internal abstract void Apply(float t);

		/// <summary>An exception in a callback is logged and the tween goes on, as DOTween does.</summary>
		internal static void Fire(TweenCallback callback)
		{
			if (callback == null)
			{
				return;
			}
			try
			{
				callback();
			}
			catch (Exception e)
			{
				Debug.LogError("DOTween: a tween callback threw: " + e);
			}
		}
	}

	/// <summary>A tween of one Vector3 value on a target (a position or a scale).</summary>
	public sealed class Tweener : Tween
	{
		private readonly Func<Vector3> getter;
		private readonly Action<Vector3> setter;
		private readonly Vector3 endValue;
		private readonly bool snapping;
		private Vector3 startValue;

		internal Tweener(UnityEngine.Object target, Func<Vector3> getter, Action<Vector3> setter, Vector3 endValue, float duration, bool snapping)
			: base(target, duration)
		{
			this.getter = getter;
			this.setter = setter;
			this.endValue = endValue;
			this.snapping = snapping;
		}

		protected override void Startup()
		{
			startValue = getter();
		}

		internal override void Apply(float t)
		{
			Vector3 value = new Vector3(
				startValue.x + (endValue.x - startValue.x) * t,
				startValue.y + (endValue.y - startValue.y) * t,
				startValue.z + (endValue.z - startValue.z) * t);
			if (snapping)
			{
				value = new Vector3((float)Math.Round(value.x), (float)Math.Round(value.y), (float)Math.Round(value.z));
			}
			setter(value);
		}
	}

	/// <summary>
	/// In DOTween, a tween made of tweens placed on one timeline. Nothing in the game's scripts adds
	/// to one, so placing tweens (Append, Join, Insert) is not here: a sequence holds no tweens,
	/// lasts no time and completes on its first frame after its delay.
	/// </summary>
	public sealed class Sequence : Tween
	{
		internal Sequence()
			: base(null, 0f)
		{
		}

		protected override void Startup()
		{
		}

		internal override void Apply(float t)
		{
		}
	}
}
