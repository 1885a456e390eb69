// Stand-in for the Unity engine's UnityEngine.Events: UnityAction and UnityEvent, with runtime
// listeners and the persistent calls that a prefab wires (a target, a method name, an argument).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	[Serializable]
	public class PersistentCall
	{
		public Object target;
		public string methodName;
		public string argument;

		internal void Invoke(object[] eventArgs)
		{
			if (target == null)
			{
				return;
			}
			MethodInfo method = target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
				.Where(m => m.Name == methodName && m.GetParameters().Length <= 1)
				.OrderByDescending(m => m.GetParameters().Length == (argument != null ? 1 : eventArgs.Length)).FirstOrDefault();
			if (method == null)
			{
				Debug.LogError("UnityEvent: no method " + methodName + " on " + target);
				return;
			}
			ParameterInfo[] parameters = method.GetParameters();
			object[] args = parameters.Length == 0 ? new object[0] :
				argument != null ? new[] { Convert.ChangeType(argument, parameters[0].ParameterType) } : eventArgs;
			// An exception thrown by the called method reaches the caller wrapped in a
			// TargetInvocationException. Unity's event calls the method through a delegate, so
			// there the exception passes through unwrapped.
			method.Invoke(target, args);
		}
	}

	[Serializable]
	public abstract class UnityEventBase
	{
		[SerializeField]
		private List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

		internal void AddPersistentCall(Object target, string methodName, object argument)
		{
			m_PersistentCalls.Add(new PersistentCall
			{
				target = target,
				methodName = methodName,
				argument = argument == null ? null : Convert.ToString(argument, System.Globalization.CultureInfo.InvariantCulture)
			});
		}

		protected void InvokePersistent(params object[] args)
		{
			foreach (PersistentCall call in m_PersistentCalls.ToArray())
			{
				call.Invoke(args);
			}
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		[NonSerialized]
		private readonly List<UnityAction> listeners = new List<UnityAction>();

		public void AddListener(UnityAction call)
		{
			listeners.Add(call);
		}

		public void RemoveListener(UnityAction call)
		{
			listeners.Remove(call);
		}

		public void Invoke()
		{
			InvokePersistent();
			foreach (UnityAction listener in listeners.ToArray())
			{
				listener();
			}
		}
	}
}
