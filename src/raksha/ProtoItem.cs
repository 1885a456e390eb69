using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace raksha
{
	/// <summary>
	/// A message of the key-tagged binary format. Generated classes override ReadKey and Write with
	/// their own keys; the others get the default, which reads and writes the public instance
	/// fields keyed by declaration order (base class fields first, starting at 1).
	/// </summary>
	public class ProtoItem
	{
		private static readonly Dictionary<Type, FieldInfo[]> keyedFields = new Dictionary<Type, FieldInfo[]>();

		/// <summary>Reads one keyed field; the default reads the field keyed by declaration order.</summary>
		protected virtual void ReadKey(int _key, ProtoInput _input)
		{
			FieldInfo[] fields = KeyedFields(GetType());
			if (_key < 1 || _key > fields.Length)
			{
				_input.Skip();
				return;
			}
			FieldInfo field = fields[_key - 1];
			field.SetValue(this, _input.ReadValue(field.FieldType));
		}

		/// <summary>Writes the fields; the default writes every non-null public field keyed by declaration order.</summary>
		public virtual void Write(ProtoOutput _output)
		{
			FieldInfo[] fields = KeyedFields(GetType());
			for (int i = 0; i < fields.Length; i++)
			{
				object value = fields[i].GetValue(this);
				if (value != null)
				{
					_output.WriteValue((uint)(i + 1), value);
				}
			}
		}

		internal void ReadFields(ProtoInput input)
		{
			int key;
			while (input.ReadTag(out key))
			{
				ReadKey(key, input);
			}
		}

		private static FieldInfo[] KeyedFields(Type type)
		{
			FieldInfo[] fields;
			lock (keyedFields)
			{
				if (!keyedFields.TryGetValue(type, out fields))
				{
					var chain = new List<Type>();
					for (Type t = type; t != typeof(ProtoItem) && t != null; t = t.BaseType)
					{
						chain.Insert(0, t);
					}
					fields = chain.SelectMany(t => t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly)
						.OrderBy(f => f.MetadataToken)).ToArray();
					keyedFields[type] = fields;
				}
			}
			return fields;
		}

		public byte[] ToBytes()
		{
			return ProtoOutput.ToBytes(this, 128);
		}

		public static T FromBytes<T>(byte[] bytes) where T : ProtoItem
		{
			return ProtoInput.FromBytes<T>(bytes);
		}

		/// <summary>A copy through the binary format, of the same concrete type and in the same root.</summary>
		public ProtoItem DeepCopy()
		{
			var item = this as RakshaItem;
			return ProtoInput.FromBytes<ProtoItem>(ToBytes(), item != null ? item.Root : null);
		}
	}
}
