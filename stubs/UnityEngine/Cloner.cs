// Stand-in for the Unity engine's Instantiate: clones a hierarchy, copies the serialized fields
// (public ones and [SerializeField] ones, as Unity serializes them) and remaps the references
// that point inside the cloned hierarchy to their clones. Awake and OnEnable follow for an active
// clone.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	internal static class Cloner
	{
		private static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

		public static Object Instantiate(Object original, Transform parent, bool worldPositionStays)
		{
			if (original == null)
			{
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			GameObject source = original as GameObject ?? (original is Component ? ((Component)original).gameObject : null);
			if (source == null)
			{
				Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
				copy.name = original.name + "(Clone)";
				CopyFields(original, copy, new Dictionary<Object, Object>());
				return copy;
			}
			var map = new Dictionary<Object, Object>();
			GameObject clone = CloneHierarchy(source, map);
			clone.name = source.name + "(Clone)";
			foreach (KeyValuePair<Object, Object> pair in map.ToList())
			{
				if (pair.Key is Component && !(pair.Key is Transform))
				{
					CopyFields(pair.Key, pair.Value, map);
				}
			}
			clone.transform.SetParent(parent, worldPositionStays);
			ActivateClones(clone);
			return map[original];
		}

		private static GameObject CloneHierarchy(GameObject source, Dictionary<Object, Object> map)
		{
			var clone = new GameObject(source.name, false);
			clone.SetActiveSilently(source.activeSelf);
			map[source] = clone;
			map[source.transform] = clone.transform;
			// Only the local position, scale, size delta and pivot are carried over, so every
			// other transform value of the clone keeps its default; Unity's Instantiate gives the
			// clone the source's whole transform, rotation included.
			var from = (RectTransform)source.transform;
			var to = (RectTransform)clone.transform;
			to.localPosition = from.localPosition;
			to.localScale = from.localScale;
			to.sizeDelta = from.sizeDelta;
			to.pivot = from.pivot;
			foreach (Component component in source.components.Where(c => !(c is Transform) && !c.destroyed))
			{
				Component copy = clone.CreateComponent(component.GetType());
				if (component is Behaviour)
				{
					((Behaviour)copy).SetEnabledSilently(((Behaviour)component).enabled);
				}
				map[component] = copy;
			}
			foreach (Transform child in source.transform.children)
			{
				GameObject childClone = CloneHierarchy(child.gameObject, map);
				childClone.transform.SetParent(clone.transform, false);
			}
			return clone;
		}

		/// <summary>Registers the clone's behaviours and sends Awake/OnEnable to the active ones.</summary>
		private static void ActivateClones(GameObject clone)
		{
			if (clone.activeInHierarchy)
			{
				EngineLoop.PropagateActivation(clone, true);
			}
			else
			{
				foreach (Behaviour behaviour in clone.GetComponentsInChildren<Behaviour>(true))
				{
					EngineLoop.Track(behaviour);
				}
			}
		}

		/// <summary>The fields Unity serializes: public or [SerializeField], not static, readonly or [NonSerialized].</summary>
		public static FieldInfo[] SerializedFields(Type type)
		{
			FieldInfo[] fields;
			if (!fieldCache.TryGetValue(type, out fields))
			{
				var list = new List<FieldInfo>();
				for (Type t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
				{
					list.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.Where(f => !f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) &&
							IsSerializable(f.FieldType)));
				}
				fields = list.ToArray();
				fieldCache[type] = fields;
			}
			return fields;
		}

		private static bool IsSerializable(Type type)
		{
			if (type.IsArray)
			{
				// Arrays and lists whose elements are themselves arrays or lists count as
				// serialized here and are copied, while Unity serializes no such nested collection
				// and does not copy that field into the clone.
				return type.GetArrayRank() == 1 && IsSerializable(type.GetElementType());
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				return IsSerializable(type.GetGenericArguments()[0]);
			}
			return type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type) ||
				(type.IsDefined(typeof(SerializableAttribute), false) && !type.IsAbstract && !type.IsGenericTypeDefinition &&
					!typeof(Delegate).IsAssignableFrom(type));
		}

		private static void CopyFields(object from, object to, Dictionary<Object, Object> map)
		{
			foreach (FieldInfo field in SerializedFields(from.GetType()))
			{
				field.SetValue(to, CopyValue(field.GetValue(from), map, 0));
			}
		}

		private static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
		{
			if (value == null || value is string || value.GetType().IsPrimitive || value.GetType().IsEnum)
			{
				return value;
			}
			var unityObject = value as Object;
			if (!ReferenceEquals(unityObject, null))
			{
				Object mapped;
				return map.TryGetValue(unityObject, out mapped) ? mapped : value;
			}
			var array = value as Array;
			if (array != null)
			{
				Array copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
				for (int i = 0; i < array.Length; i++)
				{
					copy.SetValue(CopyValue(array.GetValue(i), map, depth), i);
				}
				return copy;
			}
			var list = value as IList;
			if (list != null)
			{
				var copy = (IList)Activator.CreateInstance(value.GetType());
				foreach (object item in list)
				{
					copy.Add(CopyValue(item, map, depth));
				}
				return copy;
			}
			if (value.GetType().IsValueType || depth >= 10)
			{
				return value;
			}
			object nested = Activator.CreateInstance(value.GetType(), true);
			foreach (FieldInfo field in SerializedFields(value.GetType()))
			{
				field.SetValue(nested, CopyValue(field.GetValue(value), map, depth + 1));
			}
			return nested;
		}
	}
}
