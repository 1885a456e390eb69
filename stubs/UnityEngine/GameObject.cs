// Stand-in for the Unity engine: GameObject, Component, Behaviour and MonoBehaviour, with active
// flags, components and the lifecycle messages that Unity sends by name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		private readonly Transform ownTransform;
		private bool active = true;
		internal bool isAsset;
		internal bool dontDestroyOnLoad;

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name) : this(name, false)
		{
		}

		public GameObject(string name, params Type[] components) : this(name, false)
		{
			foreach (Type type in components)
			{
				AddComponent(type);
			}
		}

		internal GameObject(string name, bool asset)
		{
			this.name = name;
			isAsset = asset;
			// Every object gets a RectTransform here, even one made from code, so casting its
			// transform to RectTransform always works. In Unity, an object made from code has a
			// plain Transform, and that cast fails.
			ownTransform = new RectTransform();
			ownTransform.Attach(this);
			components.Add(ownTransform);
			if (!asset)
			{
				EngineLoop.Register(this);
			}
		}

		public Transform transform
		{
			get { return ownTransform; }
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		public bool activeSelf
		{
			get { return active; }
		}

		public bool activeInHierarchy
		{
			get
			{
				return active && !isAsset && !destroyed &&
					(ownTransform.parent == null || ownTransform.parent.gameObject.activeInHierarchy);
			}
		}

		public void SetActive(bool value)
		{
			if (active == value)
			{
				return;
			}
			bool wasActive = activeInHierarchy;
			active = value;
			if (wasActive != activeInHierarchy)
			{
				EngineLoop.PropagateActivation(this, !wasActive);
			}
		}

		internal void SetActiveSilently(bool value)
		{
			active = value;
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type type)
		{
			if (typeof(Transform).IsAssignableFrom(type))
			{
				return ownTransform;
			}
			Component component = CreateComponent(type);
			EngineLoop.ComponentAdded(component);
			return component;
		}

		/// <summary>Adds a component without sending it any message (used while building objects).</summary>
		internal Component CreateComponent(Type type)
		{
			var component = (Component)Activator.CreateInstance(type, true);
			component.Attach(this);
			components.Add(component);
			return component;
		}

		public T GetComponent<T>()
		{
			return (T)(object)GetComponent(typeof(T));
		}

		public Component GetComponent(Type type)
		{
			return components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));
		}

		public T[] GetComponents<T>()
		{
			return components.Where(c => !c.destroyed).OfType<T>().ToArray();
		}

		public T GetComponentInChildren<T>(bool includeInactive = false)
		{
			return GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			var found = new List<T>();
			CollectInChildren(this, includeInactive, found);
			return found.ToArray();
		}

		private static void CollectInChildren<T>(GameObject go, bool includeInactive, List<T> found)
		{
			if (!includeInactive && !go.activeSelf)
			{
				return;
			}
			found.AddRange(go.GetComponents<T>());
			foreach (Transform child in go.transform.children.ToArray())
			{
				CollectInChildren(child.gameObject, includeInactive, found);
			}
		}

		/// <summary>Finds an active object by name, or by path from a root when it starts with '/'.</summary>
		public static GameObject Find(string name)
		{
			if (name.StartsWith("/"))
			{
				string[] parts = name.Substring(1).Split(new[] { '/' }, 2);
				GameObject root = EngineLoop.SceneObjects.FirstOrDefault(
					go => go.transform.parent == null && go.name == parts[0] && go.activeInHierarchy);
				if (root == null || parts.Length == 1)
				{
					return root;
				}
				Transform child = root.transform.Find(parts[1]);
				return child != null && child.gameObject.activeInHierarchy ? child.gameObject : null;
			}
			// A name that contains '/' but does not start with it is compared to whole object
			// names here, so it matches only an object literally named that way. Unity treats such
			// a name as a path down the hierarchy.
			return EngineLoop.SceneObjects.FirstOrDefault(go => go.name == name && go.activeInHierarchy);
		}
	}

	public class Component : Object
	{
		private GameObject owner;

		internal void Attach(GameObject go)
		{
			owner = go;
		}

		public GameObject gameObject
		{
			get { return owner; }
		}

		public Transform transform
		{
			get { return owner.transform; }
		}

		public override string name
		{
			get { return owner.name; }
			set { owner.name = value; }
		}

		public T GetComponent<T>()
		{
			return owner.GetComponent<T>();
		}

		public Component GetComponent(Type type)
		{
			return owner.GetComponent(type);
		}

		public T GetComponentInChildren<T>(bool includeInactive = false)
		{
			return owner.GetComponentInChildren<T>(includeInactive);
		}
	}

	public class Behaviour : Component
	{
		private bool isEnabled = true;
		internal bool awoken;
		internal bool started;
		internal bool tracked;

		internal void SetEnabledSilently(bool value)
		{
			isEnabled = value;
		}

		public bool enabled
		{
			get { return isEnabled; }
			set
			{
				if (isEnabled == value)
				{
					return;
				}
				isEnabled = value;
				if (awoken && gameObject.activeInHierarchy)
				{
					EngineLoop.SendMessage(this, value ? "OnEnable" : "OnDisable");
				}
			}
		}

		public bool isActiveAndEnabled
		{
			get { return !destroyed && isEnabled && awoken && gameObject.activeInHierarchy; }
		}
	}

	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (!gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			return EngineLoop.StartCoroutine(this, routine);
		}

		public void StopCoroutine(Coroutine routine)
		{
			EngineLoop.StopCoroutines(c => c == routine);
		}

		public void StopCoroutine(IEnumerator routine)
		{
			EngineLoop.StopCoroutines(c => c.owner == this && c.routine == routine);
		}

		public void StopAllCoroutines()
		{
			EngineLoop.StopCoroutines(c => c.owner == this);
		}
	}

	/// <summary>Draws a sprite in the world; nothing is drawn here.</summary>
	public sealed class SpriteRenderer : Component
	{
	}
}
