// Stand-in for the Unity engine's player loop, driven by the host: each Step() is one frame
// (Start, Update, coroutines, LateUpdate, OnGUI, end-of-frame coroutines, then destruction).
// Messages are found by name, private ones too, and an exception in one is logged, as in Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class EngineLoop
	{
		/// <summary>The fixed length of one frame, in seconds.</summary>
		public const float FrameSeconds = 1f / 30f;

		private static readonly List<GameObject> sceneObjects = new List<GameObject>();
		private static readonly List<Behaviour> behaviours = new List<Behaviour>();
		private static readonly List<Coroutine> coroutines = new List<Coroutine>();
		private static readonly List<KeyValuePair<Object, float>> pendingDestroys = new List<KeyValuePair<Object, float>>();
		private static readonly Dictionary<(Type, string, int), MethodInfo> messageCache = new Dictionary<(Type, string, int), MethodInfo>();
		private static string pendingScene;

		/// <summary>What each named scene creates; the host fills it (Startup creates the App object).</summary>
		public static readonly Dictionary<string, Action> Scenes = new Dictionary<string, Action>();

		/// <summary>The labels drawn by OnGUI in the last frame.</summary>
		public static readonly List<string> GuiLabels = new List<string>();

		/// <summary>Where Debug writes; the console by default.</summary>
		public static TextWriter Log = Console.Out;

		internal static IEnumerable<GameObject> SceneObjects
		{
			get { return sceneObjects.Where(go => !go.destroyed); }
		}

		/// <summary>The objects at the top of the scene's hierarchy.</summary>
		public static IEnumerable<GameObject> Roots
		{
			get { return SceneObjects.Where(go => go.transform.parent == null).ToList(); }
		}

		internal static void Register(GameObject go)
		{
			sceneObjects.Add(go);
		}

		internal static void ComponentAdded(Component component)
		{
			var behaviour = component as Behaviour;
			if (behaviour == null || component.gameObject.isAsset)
			{
				return;
			}
			Track(behaviour);
			if (component.gameObject.activeInHierarchy)
			{
				Awaken(behaviour);
			}
		}

		internal static void Track(Behaviour behaviour)
		{
			if (!behaviour.tracked)
			{
				behaviour.tracked = true;
				behaviours.Add(behaviour);
			}
		}

		private static void Awaken(Behaviour behaviour)
		{
			if (!behaviour.awoken)
			{
				behaviour.awoken = true;
				SendMessage(behaviour, "Awake");
			}
			if (behaviour.enabled && !behaviour.destroyed && behaviour.gameObject.activeInHierarchy)
			{
				SendMessage(behaviour, "OnEnable");
			}
		}

		/// <summary>Sends Awake/OnEnable or OnDisable down a hierarchy whose active state changed.</summary>
		internal static void PropagateActivation(GameObject go, bool nowActive)
		{
			if (go.isAsset)
			{
				return;
			}
			foreach (Component component in go.components.ToArray())
			{
				var behaviour = component as Behaviour;
				if (behaviour == null || behaviour.destroyed)
				{
					continue;
				}
				Track(behaviour);
				if (nowActive)
				{
					Awaken(behaviour);
				}
				else if (behaviour.awoken && behaviour.enabled)
				{
					SendMessage(behaviour, "OnDisable");
				}
			}
			if (!nowActive)
			{
				StopCoroutines(c => c.owner.gameObject == go);
			}
			foreach (Transform child in go.transform.children.ToArray())
			{
				if (child.gameObject.activeSelf)
				{
					PropagateActivation(child.gameObject, nowActive);
				}
			}
		}

		/// <summary>Calls a message method by name (private ones too); returns what it returned.</summary>
		public static object SendMessage(object target, string methodName, params object[] args)
		{
			Type type = target.GetType();
			var key = (type, methodName, args.Length);
			MethodInfo method;
			if (!messageCache.TryGetValue(key, out method))
			{
				for (Type t = type; t != null && method == null; t = t.BaseType)
				{
					method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == args.Length);
				}
				messageCache[key] = method;
			}
			if (method == null)
			{
				return null;
			}
			try
			{
				return method.Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
				return null;
			}
		}

		private static void SendToAll(string methodName, Func<Behaviour, bool> filter, params object[] args)
		{
			foreach (Behaviour behaviour in behaviours.ToArray())
			{
				if (!behaviour.destroyed && filter(behaviour))
				{
					SendMessage(behaviour, methodName, args);
				}
			}
		}

		/// <summary>True between Pause(true) and Pause(false): a paused player runs no frames, as on a device.</summary>
		public static bool Paused { get; private set; }

		/// <summary>What the device does outside the player while it is paused, once each frame's time (a full-screen ad).</summary>
		internal static Action WhilePaused;

		/// <summary>Runs one frame; while paused, only the frame's time passes outside the player.</summary>
		public static void Step()
		{
			if (Paused && WhilePaused != null)
			{
				WhilePaused();
			}
			if (Paused)
			{
				return;
			}
			Time.Advance(FrameSeconds);
			behaviours.RemoveAll(b => b.destroyed);
			StartNewBehaviours();
			SendToAll("Update", b => b.isActiveAndEnabled && b.started);
			ResumeCoroutines(false);
			SendToAll("LateUpdate", b => b.isActiveAndEnabled && b.started);
			GuiLabels.Clear();
			SendToAll("OnGUI", b => b.isActiveAndEnabled && b.started);
			ResumeCoroutines(true);
			ProcessDestroys();
			if (pendingScene != null)
			{
				string scene = pendingScene;
				pendingScene = null;
				LoadScene(scene);
			}
		}

		public static void RunFrames(int count)
		{
			for (int i = 0; i < count; i++)
			{
				Step();
			}
		}

		/// <summary>Sends Start once to each active script; a Start that returns IEnumerator runs as a coroutine.</summary>
		private static void StartNewBehaviours()
		{
			foreach (Behaviour behaviour in behaviours.ToArray())
			{
				if (!behaviour.destroyed && behaviour.isActiveAndEnabled && !behaviour.started)
				{
					behaviour.started = true;
					var routine = SendMessage(behaviour, "Start") as IEnumerator;
					if (routine != null && behaviour is MonoBehaviour)
					{
						((MonoBehaviour)behaviour).StartCoroutine(routine);
					}
				}
			}
		}

		/// <summary>Sends OnApplicationPause(paused) to every active script; the frames stop until resumed.</summary>
		public static void Pause(bool paused)
		{
			Paused = paused;
			SendToAll("OnApplicationPause", b => b.awoken && b.gameObject.activeInHierarchy, paused);
		}

		/// <summary>Sends OnApplicationQuit to every active script, then destroys the scene.</summary>
		public static void Quit()
		{
			SendToAll("OnApplicationQuit", b => b.awoken && b.gameObject.activeInHierarchy);
			foreach (GameObject root in Roots)
			{
				DestroyNow(root);
			}
			Reset();
		}

		/// <summary>Forgets every object, coroutine and pending scene (a fresh start of the player).</summary>
		public static void Reset()
		{
			sceneObjects.Clear();
			behaviours.Clear();
			coroutines.Clear();
			pendingDestroys.Clear();
			GuiLabels.Clear();
			pendingScene = null;
			Paused = false;
			WhilePaused = null;
			Time.Reset();
		}

		internal static void RequestScene(string sceneName)
		{
			pendingScene = sceneName;
		}

		/// <summary>Destroys the scene's roots that are not DontDestroyOnLoad and builds the named scene.</summary>
		public static void LoadScene(string sceneName)
		{
			foreach (GameObject root in Roots.Where(r => !r.dontDestroyOnLoad))
			{
				DestroyNow(root);
			}
			Action build;
			if (Scenes.TryGetValue(sceneName, out build))
			{
				build();
			}
			else
			{
				Debug.LogError("Scene '" + sceneName + "' couldn't be loaded.");
			}
		}

		// ---- coroutines

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			var coroutine = new Coroutine(owner, routine);
			coroutines.Add(coroutine);
			Run(coroutine);
			return coroutine;
		}

		internal static void StopCoroutines(Predicate<Coroutine> match)
		{
			foreach (Coroutine coroutine in coroutines.Where(c => match(c)).ToList())
			{
				Finish(coroutine);
			}
		}

		private static void ResumeCoroutines(bool endOfFrame)
		{
			foreach (Coroutine coroutine in coroutines.ToArray())
			{
				if (!coroutine.done && coroutine.resumeFrame <= Time.frameCount && coroutine.IsReady(endOfFrame))
				{
					Run(coroutine);
				}
			}
		}

		/// <summary>Steps a coroutine until it yields something to wait for, or ends.</summary>
		private static void Run(Coroutine coroutine)
		{
			while (!coroutine.done)
			{
				IEnumerator top = coroutine.stack.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					Finish(coroutine);
					return;
				}
				if (coroutine.done)
				{
					return;
				}
				if (!more)
				{
					coroutine.stack.Pop();
					if (coroutine.stack.Count == 0)
					{
						Finish(coroutine);
						return;
					}
					continue;
				}
				object yielded = top.Current;
				var nested = yielded as IEnumerator;
				if (nested != null)
				{
					coroutine.stack.Push(nested);
					continue;
				}
				coroutine.Wait(yielded);
				return;
			}
		}

		private static void Finish(Coroutine coroutine)
		{
			coroutine.done = true;
			coroutines.Remove(coroutine);
		}

		// ---- destruction

		internal static void ScheduleDestroy(Object obj, float delay)
		{
			pendingDestroys.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
		}

		private static void ProcessDestroys()
		{
			foreach (KeyValuePair<Object, float> pending in pendingDestroys.ToArray())
			{
				if (pending.Value <= Time.time)
				{
					pendingDestroys.Remove(pending);
					DestroyNow(pending.Key);
				}
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj.destroyed)
			{
				return;
			}
			var go = obj as GameObject;
			if (go != null)
			{
				foreach (Transform child in go.transform.children.ToArray())
				{
					DestroyNow(child.gameObject);
				}
				foreach (Component component in go.components.ToArray())
				{
					DestroyComponent(component);
				}
				if (go.transform.parent != null)
				{
					go.transform.parent.children.Remove(go.transform);
				}
				go.destroyed = true;
				sceneObjects.Remove(go);
				return;
			}
			var comp = obj as Component;
			if (comp is Transform)
			{
				return;
			}
			if (comp != null)
			{
				DestroyComponent(comp);
				comp.gameObject.components.Remove(comp);
				return;
			}
			obj.destroyed = true;
		}

		private static void DestroyComponent(Component component)
		{
			var behaviour = component as Behaviour;
			if (behaviour != null && behaviour.awoken)
			{
				if (behaviour.enabled && component.gameObject.activeInHierarchy)
				{
					SendMessage(behaviour, "OnDisable");
				}
				SendMessage(behaviour, "OnDestroy");
				StopCoroutines(c => c.owner == behaviour);
			}
			component.destroyed = true;
		}
	}
}
