// Stand-in for DOTween (DG.Tweening), the tweening library: the tween types. A tween waits out its
// delay, then interpolates its target from the value it finds at start to the end value over its
// duration, completes (OnComplete) and dies (OnKill). The frames come from DOTween's runner object
// (DOTween.cs). Only what the game's scripts call is here.
using System;
using System.Collections.Generic;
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

		/// <summary>Set for a tween nested in a sequence, which then drives it.</summary>
		internal Sequence parent;

		internal Tween(UnityEngine.Object target, float duration)
		{
			this.target = target;
			this.duration = Math.Max(0f, duration);
		}

		internal bool IsAlive
		{
			get { return !killed; }
		}

		internal bool IsComplete
		{
			get { return completed; }
		}

		internal float Position
		{
			get { return position; }
		}

		/// <summary>Jumps to the end, firing OnComplete and then OnKill.</summary>
		public void Complete()
		{
			Complete(false);
		}

		/// <summary>
		/// Jumps to the end, firing OnComplete and then OnKill. For a sequence, withCallbacks also fires
		/// the callbacks of the tweens inside it.
		/// </summary>
		public void Complete(bool withCallbacks)
		{
			if (killed || completed || parent != null)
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
			Finish(withCallbacks);
		}

		/// <summary>Stops the tween where it is and fires OnKill; with complete, it completes first.</summary>
		public void Kill(bool complete = false)
		{
			if (killed)
			{
				return;
			}
			if (complete && !completed && parent == null)
			{
				Complete();
				return;
			}
			killed = true;
			TweenManager.Remove(this);
			KillNested();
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
				Finish(true);
				return;
			}
			Apply(Evaluate(elapsed / duration), elapsed, true);
		}

		/// <summary>Sets the tween to the end and completes it; a top-level tween then dies.</summary>
		internal void Finish(bool nestedCallbacks)
		{
			Start();
			Apply(1f, duration, nestedCallbacks);
			completed = true;
			if (parent == null || nestedCallbacks)
			{
				Fire(onComplete);
			}
			if (parent == null)
			{
				Kill();
			}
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

		/// <summary>Sets the target at eased progress t, elapsed seconds after the delay.</summary>
		internal abstract void Apply(float t, float elapsed, bool nestedCallbacks);

		internal virtual void KillNested()
		{
		}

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

		internal override void Apply(float t, float elapsed, bool nestedCallbacks)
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
	/// A tween made of tweens placed on one timeline; it lasts until the last one ends. Nothing in
	/// the game's scripts adds to one yet, so placing tweens (Append, Join, Insert) is not public.
	/// </summary>
	public sealed class Sequence : Tween
	{
		private readonly List<KeyValuePair<float, Tween>> nested = new List<KeyValuePair<float, Tween>>();

		internal Sequence()
			: base(null, 0f)
		{
		}

		/// <summary>Places tween at atPosition seconds on this sequence's timeline.</summary>
		internal void Insert(float atPosition, Tween tween)
		{
			TweenManager.Remove(tween);
			tween.parent = this;
			nested.Add(new KeyValuePair<float, Tween>(atPosition, tween));
			duration = Math.Max(duration, atPosition + tween.delay + tween.duration);
		}

		protected override void Startup()
		{
		}

		internal override void Apply(float t, float elapsed, bool nestedCallbacks)
		{
			foreach (var entry in nested.ToArray())
			{
				Tween tween = entry.Value;
				float local = elapsed - entry.Key;
				if (local < 0f || tween.IsComplete || !tween.IsAlive)
				{
					continue;
				}
				if (local >= tween.delay + tween.duration)
				{
					tween.Finish(nestedCallbacks);
				}
				else
				{
					tween.Advance(local - tween.Position);
				}
			}
		}

		internal override void KillNested()
		{
			foreach (var entry in nested)
			{
				entry.Value.Kill();
			}
		}
	}
}
