using System;
using System.Collections.Generic;

namespace raksha
{
	/// <summary>A config item: a message that belongs to a root (the config database it was read into).</summary>
	public class RakshaItem : ProtoItem
	{
		[NonSerialized]
		private RakshaRoot root;

		public RakshaItem()
		{
		}

		public RakshaItem(RakshaRoot root)
		{
			this.root = root;
		}

		internal RakshaRoot Root
		{
			get { return root; }
			set { root = value; }
		}

		/// <summary>The ids of referenced items, in order; an empty array for null.</summary>
		protected static string[] _GetListIds<T>(T[] items, Func<T, string> id)
		{
			return items == null ? new string[0] : Array.ConvertAll(items, item => id(item));
		}

		/// <summary>The database of type T: this item's own root, else the one loaded last of that type.</summary>
		public T GetDb<T>() where T : RakshaRoot
		{
			return root as T ?? RakshaRoot.Current<T>();
		}
	}

	/// <summary>The root of a config database. The one loaded last of each type is the current one.</summary>
	public class RakshaRoot : RakshaItem
	{
		private static readonly Dictionary<Type, RakshaRoot> current = new Dictionary<Type, RakshaRoot>();

		public RakshaRoot()
		{
			Root = this;
		}

		public static T Current<T>() where T : RakshaRoot
		{
			RakshaRoot root;
			current.TryGetValue(typeof(T), out root);
			return root as T;
		}

		/// <summary>Makes every item reachable through the public fields belong to this root (after a JSON load).</summary>
		public void AdoptItems()
		{
			Adopt(this, new HashSet<object>());
		}

		private void Adopt(object value, HashSet<object> seen)
		{
			if (value == null || value is string || !seen.Add(value))
			{
				return;
			}
			var item = value as RakshaItem;
			if (item != null)
			{
				item.Root = this;
				foreach (System.Reflection.FieldInfo field in value.GetType().GetFields())
				{
					Adopt(field.GetValue(value), seen);
				}
			}
			else if (value is System.Collections.IList)
			{
				foreach (object element in (System.Collections.IList)value)
				{
					Adopt(element, seen);
				}
			}
		}

		/// <summary>Makes this the current database of its type.</summary>
		public void MakeCurrent()
		{
			current[GetType()] = this;
		}
	}
}
