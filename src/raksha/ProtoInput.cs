/*
 * Decodes the key-tagged binary format that ProtoOutput writes back into ProtoItem objects.
 * FromBytes starts a reader over the whole buffer. ReadMessage picks the concrete type from the
 * leading type name, creates the item and lets its ReadFields pull each tag, then read each
 * ReadKey value through this reader's typed reads. Length-prefixed parts (nested messages, arrays,
 * lists) are read by a child reader bounded to that part, which shares the buffer and the root.
 * The first RakshaRoot read becomes the root for items created after it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace raksha
{
	/// <summary>Reads what ProtoOutput writes. Items read in a root belong to it.</summary>
	public class ProtoInput
	{
		/// <summary>
		/// Caches name lookups for all readers, misses included (stored as null), so an unknown
		/// name scans the loaded assemblies only once; it is static, hence the lock in FindType.
		/// </summary>
		private static readonly Dictionary<string, Type> typesByName = new Dictionary<string, Type>();

		private readonly byte[] buffer;
		private int position;
		private readonly int end;
		private RakshaRoot root;
		/// <summary>
		/// Wire type of the tag most recently read by ReadTag; Skip depends on it, so Skip must
		/// follow the ReadTag of the same field.
		/// </summary>
		private int wireType;

		private ProtoInput(byte[] buffer, int position, int end, RakshaRoot root)
		{
			this.buffer = buffer;
			this.position = position;
			this.end = end;
			this.root = root;
		}

		public static T FromBytes<T>(byte[] bytes, RakshaRoot root = null) where T : ProtoItem
		{
			return (T)new ProtoInput(bytes, 0, bytes.Length, root).ReadMessage(typeof(T));
		}

		/// <summary>Reads a message: its type name (key 0) picks the concrete type when it is one of expected.</summary>
		private ProtoItem ReadMessage(Type expected)
		{
			Type type = expected;
			int start = position;
			int key;
			// When the first field is not key 0, position is rewound so ReadFields still sees it;
			// a key-0 name that is unknown or not assignable to expected is consumed and expected
			// is used.
			if (ReadTag(out key) && key == 0)
			{
				Type named = FindType(ReadString());
				if (named != null && expected.IsAssignableFrom(named))
				{
					type = named;
				}
			}
			else
			{
				position = start;
			}
			ProtoItem item = Create(type);
			// Set before ReadFields so that nested readers, which copy root when they are created,
			// hand this root to the items under it.
			if (root == null && item is RakshaRoot)
			{
				root = (RakshaRoot)item;
			}
			item.ReadFields(this);
			return item;
		}

		private ProtoItem Create(Type type)
		{
			if (typeof(RakshaRoot).IsAssignableFrom(type))
			{
				return (ProtoItem)Activator.CreateInstance(type);
			}
			// Prefers a constructor taking the root; otherwise a parameterless one, public or not,
			// is used and Root is set afterwards.
			if (root != null && typeof(RakshaItem).IsAssignableFrom(type) && type.GetConstructor(new[] { typeof(RakshaRoot) }) != null)
			{
				return (ProtoItem)Activator.CreateInstance(type, root);
			}
			var item = (ProtoItem)Activator.CreateInstance(type, true);
			if (item is RakshaItem)
			{
				((RakshaItem)item).Root = root;
			}
			return item;
		}

		private static Type FindType(string name)
		{
			lock (typesByName)
			{
				Type type;
				if (!typesByName.TryGetValue(name, out type))
				{
					type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(t => t != null);
					typesByName[name] = type;
				}
				return type;
			}
		}

		/// <summary>Moves to the next field; false at the end of the message.</summary>
		internal bool ReadTag(out int key)
		{
			if (position >= end)
			{
				key = 0;
				return false;
			}
			// The low three bits are the wire type and the rest is the key: byte 0x0A gives key 1,
			// wire type 2.
			ulong tag = ReadVarint();
			wireType = (int)(tag & 7);
			key = (int)(tag >> 3);
			return true;
		}

		private ulong ReadVarint()
		{
			ulong value = 0;
			for (int shift = 0; ; shift += 7)
			{
				if (position >= end)
				{
					throw new EndOfStreamException("raksha: truncated varint");
				}
				byte b = buffer[position++];
				// Seven bits per byte, lowest group first; a byte below 0x80 ends the number: 0xAC
				// 0x02 gives 44 + (2 << 7) = 300.
				value |= (ulong)(b & 0x7f) << shift;
				if (b < 0x80)
				{
					return value;
				}
			}
		}

		private int ReadLength()
		{
			int length = (int)ReadVarint();
			// A length too large for int turns negative in the cast, so both checks keep the read
			// inside the current part.
			if (length < 0 || position + length > end)
			{
				throw new EndOfStreamException("raksha: truncated field");
			}
			return length;
		}

		/// <summary>Skips the current field.</summary>
		public void Skip()
		{
			switch (wireType)
			{
				case ProtoOutput.Varint:
					ReadVarint();
					break;
				case ProtoOutput.Fixed64:
					position += 8;
					break;
				case ProtoOutput.Fixed32:
					position += 4;
					break;
				// Any wire type other than the three fixed ones is taken as length-prefixed.
				default:
					position += ReadLength();
					break;
			}
		}

		public string ReadString()
		{
			int length = ReadLength();
			string value = Encoding.UTF8.GetString(buffer, position, length);
			position += length;
			return value;
		}

		public byte[] ReadBytes()
		{
			int length = ReadLength();
			byte[] value = new byte[length];
			Array.Copy(buffer, position, value, 0, length);
			position += length;
			return value;
		}

		public int ReadInt()
		{
			// ProtoOutput sign-extends an int to 64 bits, so -1 arrives as all ones; going through
			// long and keeping the low 32 bits gives -1 again.
			return (int)(long)ReadVarint();
		}

		public int ReadIntZ()
		{
			uint value = (uint)ReadVarint();
			// Zigzag decoding: 3 becomes 1 ^ -1 = -2, and 4 becomes 2 ^ 0 = 2.
			return (int)(value >> 1) ^ -(int)(value & 1);
		}

		public uint ReadUint()
		{
			return (uint)ReadVarint();
		}

		public long ReadLong()
		{
			return (long)ReadVarint();
		}

		public bool ReadBool()
		{
			return ReadVarint() != 0;
		}

		public float ReadFloat()
		{
			float value = BitConverter.ToSingle(buffer, position);
			position += 4;
			return value;
		}

		public double ReadDouble()
		{
			double value = BitConverter.ToDouble(buffer, position);
			position += 8;
			return value;
		}

		/// <summary>Reads the nested part of the current field with a reader of its own.</summary>
		private T ReadNested<T>(Func<ProtoInput, T> read)
		{
			int length = ReadLength();
			var nested = new ProtoInput(buffer, position, position + length, root);
			// The outer reader jumps past the whole part, however much of it the child reads.
			position += length;
			return read(nested);
		}

		public ProtoItem ReadObject(Type type)
		{
			return ReadNested(n => n.ReadMessage(type));
		}

		/// <summary>Reads an array of messages as a T[] of the element type given.</summary>
		public Array ReadObjects(Type elementType)
		{
			return ReadNested(n => n.ReadElements(elementType));
		}

		public string[] ReadStrings()
		{
			return (string[])ReadNested(n => n.ReadElements(typeof(string)));
		}

		private Array ReadElements(Type elementType)
		{
			// The element count comes first; elements are tagged key 1, and key 2 marks a null
			// whose slot keeps its default. Reading stops at the count or at the end of the part,
			// whichever comes first.
			var items = Array.CreateInstance(elementType, (int)ReadVarint());
			int key;
			for (int i = 0; i < items.Length && ReadTag(out key); i++)
			{
				if (key == 2)
				{
					ReadBool();
				}
				else
				{
					items.SetValue(ReadValue(elementType), i);
				}
			}
			return items;
		}

		/// <summary>Reads a value of any type the format holds (used by the default ReadKey).</summary>
		internal object ReadValue(Type type)
		{
			if (type == typeof(string)) return ReadString();
			if (type == typeof(int)) return ReadInt();
			if (type == typeof(uint)) return ReadUint();
			if (type == typeof(long)) return ReadLong();
			if (type == typeof(bool)) return ReadBool();
			if (type == typeof(float)) return ReadFloat();
			if (type == typeof(double)) return ReadDouble();
			if (type.IsEnum) return Enum.ToObject(type, ReadLong());
			if (type == typeof(byte[])) return ReadBytes();
			if (typeof(ProtoItem).IsAssignableFrom(type)) return ReadObject(type);
			if (type.IsArray) return ReadNested(n => n.ReadElements(type.GetElementType()));
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				Array items = ReadNested(n => n.ReadElements(type.GetGenericArguments()[0]));
				var list = (IList)Activator.CreateInstance(type);
				foreach (object item in items)
				{
					list.Add(item);
				}
				return list;
			}
			throw new ArgumentException("raksha cannot read a " + type);
		}
	}
}
