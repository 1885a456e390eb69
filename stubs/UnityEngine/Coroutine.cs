// Stand-in for the Unity engine: coroutines and the yield instructions they wait on.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour owner;
		internal readonly IEnumerator routine;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal bool done;
		internal int resumeFrame;
		private object waitingOn;
		private float waitUntil;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			this.owner = owner;
			this.routine = routine;
			stack.Push(routine);
		}

		internal void Wait(object yielded)
		{
			waitingOn = yielded;
			var seconds = yielded as WaitForSeconds;
			if (seconds != null)
			{
				waitUntil = Time.time + seconds.seconds;
			}
			resumeFrame = yielded is WaitForEndOfFrame ? Time.frameCount : Time.frameCount + 1;
		}

		internal bool IsReady(bool endOfFrame)
		{
			if (waitingOn is WaitForEndOfFrame)
			{
				return endOfFrame;
			}
			if (endOfFrame)
			{
				return false;
			}
			var seconds = waitingOn as WaitForSeconds;
			if (seconds != null)
			{
				return Time.time >= waitUntil;
			}
			var operation = waitingOn as AsyncOperation;
			if (operation != null)
			{
				return operation.isDone;
			}
			var other = waitingOn as Coroutine;
			return other == null || other.done;
		}
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }

		public object Current
		{
			get { return null; }
		}

		public bool MoveNext()
		{
			return keepWaiting;
		}

		public virtual void Reset()
		{
		}
	}
}
