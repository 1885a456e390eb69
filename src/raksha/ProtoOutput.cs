using System;
using System.Collections;
using System.IO;
using System.Text;

namespace raksha
{
	/// <summary>
	/// Writes messages: each field is a tag (key and wire type) and a value. Numbers are varints
	/// (WriteZ zigzag-encodes them), floats are fixed 32 bits, strings, arrays and nested messages
	/// are length-prefixed. A nested message begins with its type name under key 0, so it reads
	/// back as its concrete type.
	/// </summary>
	public class ProtoOutput
	{
		internal const int Varint = 0;
		internal const int Fixed64 = 1;
		internal const int LengthPrefixed = 2;
		internal const int Fixed32 = 5;

		private readonly MemoryStream stream;

		private ProtoOutput(int initialCapacity)
		{
			stream = new MemoryStream(initialCapacity);
		}

		public static byte[] ToBytes(ProtoItem item, int initialCapacity)
		{
			var output = new ProtoOutput(initialCapacity);
			output.WriteMessage(item);
			return output.stream.ToArray();
		}

		private void WriteMessage(ProtoItem item)
		{
			Write(0u, item.GetType().FullName);
			item.Write(this);
		}

		private void WriteTag(uint key, int wireType)
		{
			WriteVarint(((ulong)key << 3) | (uint)wireType);
		}

		private void WriteVarint(ulong value)
		{
			while (value >= 0x80)
			{
				stream.WriteByte((byte)(value | 0x80));
				value >>= 7;
			}
			stream.WriteByte((byte)value);
		}

		private void WriteBytes(byte[] bytes)
		{
			WriteVarint((ulong)bytes.Length);
			stream.Write(bytes, 0, bytes.Length);
		}

		/// <summary>Writes a nested part (a message or an array) length-prefixed.</summary>
		private void WriteNested(uint key, Action<ProtoOutput> body)
		{
			var nested = new ProtoOutput(64);
			body(nested);
			WriteTag(key, LengthPrefixed);
			WriteBytes(nested.stream.ToArray());
		}

		public void Write(uint key, string value)
		{
			WriteTag(key, LengthPrefixed);
			WriteBytes(Encoding.UTF8.GetBytes(value ?? ""));
		}

		public void Write(uint key, int value)
		{
			WriteTag(key, Varint);
			WriteVarint((ulong)(long)value);
		}

		public void WriteZ(uint key, int value)
		{
			WriteTag(key, Varint);
			WriteVarint((uint)((value << 1) ^ (value >> 31)));
		}

		public void Write(uint key, uint value)
		{
			WriteTag(key, Varint);
			WriteVarint(value);
		}

		public void Write(uint key, long value)
		{
			WriteTag(key, Varint);
			WriteVarint((ulong)value);
		}

		public void Write(uint key, bool value)
		{
			WriteTag(key, Varint);
			WriteVarint(value ? 1UL : 0UL);
		}

		public void Write(uint key, float value)
		{
			WriteTag(key, Fixed32);
			stream.Write(BitConverter.GetBytes(value), 0, 4);
		}

		public void Write(uint key, double value)
		{
			WriteTag(key, Fixed64);
			stream.Write(BitConverter.GetBytes(value), 0, 8);
		}

		public void Write(uint key, byte[] value)
		{
			WriteTag(key, LengthPrefixed);
			WriteBytes(value);
		}

		/// <summary>A nested message; with typed, its concrete type is kept (every message carries it here).</summary>
		public void Write(uint key, ProtoItem value, bool typed)
		{
			WriteNested(key, o => o.WriteMessage(value));
		}

		public void Write(uint key, ProtoItem[] values)
		{
			WriteNested(key, o => o.WriteElements(values));
		}

		public void Write(uint key, string[] values)
		{
			WriteNested(key, o => o.WriteElements(values));
		}

		/// <summary>An array: its count, then each element under key 1 (a missing element under key 2).</summary>
		private void WriteElements(IList values)
		{
			WriteVarint((ulong)values.Count);
			foreach (object value in values)
			{
				if (value == null)
				{
					Write(2u, true);
				}
				else
				{
					WriteValue(1u, value);
				}
			}
		}

		/// <summary>Writes a value of any type the format holds (used by the default Write).</summary>
		internal void WriteValue(uint key, object value)
		{
			if (value is string) Write(key, (string)value);
			else if (value is int) Write(key, (int)value);
			else if (value is uint) Write(key, (uint)value);
			else if (value is long) Write(key, (long)value);
			else if (value is bool) Write(key, (bool)value);
			else if (value is float) Write(key, (float)value);
			else if (value is double) Write(key, (double)value);
			else if (value is Enum) Write(key, Convert.ToInt64(value));
			else if (value is byte[]) Write(key, (byte[])value);
			else if (value is ProtoItem) Write(key, (ProtoItem)value, true);
			else if (value is IList) WriteNested(key, o => o.WriteElements((IList)value));
			else throw new ArgumentException("raksha cannot write a " + value.GetType());
		}
	}
}
