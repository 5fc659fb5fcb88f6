/*
 * Builds two lookup tables, each read once from a manifest resource of the executing assembly by a
 * nested class's static constructor on first use. StringResources keys each length-prefixed string
 * by a value derived from its byte offset and serves it through GetString. DataTables reads four
 * counted blocks of int, long, float and double values, served by index. Deserialize separately
 * rebuilds a typed array from a caller's byte buffer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

internal sealed class StringResources
{
	private delegate string StringDecoder(int key);

	private sealed class StringCache
	{
		private static readonly StringResources.StringDecoder Decoder;
		public static readonly StringResources.StringCache Instance;
		private Dictionary<int, string> strings;

		static StringCache()
		{
			// Decoder must be assigned before Instance, because the instance constructor calls it;
			// swapping these lines would hand the constructor a null delegate.
			Decoder = new StringResources.StringDecoder(StringResources.DecryptString);
			Instance = new StringResources.StringCache();
		}

		private StringCache()
		{
			Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(Decoder(0));
			BinaryReader reader = new BinaryReader(stream);
			this.strings = new Dictionary<int, string>();
			long length = stream.Length;
			while (stream.Position < length)
			{
				// The position is taken before ReadString, so the key comes from the string's
				// start offset: a string at offset 0 gets (0 + 42) ^ 38357 = 38399. Distinct
				// offsets always give distinct keys, so Add never meets a duplicate.
				this.strings.Add(((int)stream.Position + 42) ^ 38357, reader.ReadString());
			}
		}

		public string Get(int id)
		{
			// An id that no offset produces throws KeyNotFoundException.
			return this.strings[id];
		}
	}

	public static string GetString(int id)
	{
		return StringResources.StringCache.Instance.Get(id);
	}

	public static string DecryptString(int key)
	{
		char[] array = "öùÛáù".ToCharArray();
		for (int i = array.Length - 1; i >= 0; i--)
		{
			// Each character is XORed with 149 and with the key.
			array[i] = (char)(array[i] ^ 149 ^ key);
		}
		return new string(array);
	}
}

internal class DataTables
{
	private delegate string TextProvider();

	private sealed class DataLoader
	{
		private static readonly DataTables.TextProvider Provider;
		public static readonly DataTables.DataLoader Instance;
		internal int[] IntValues;
		internal long[] LongValues;
		internal float[] FloatValues;
		internal double[] DoubleValues;

		static DataLoader()
		{
			Provider = new DataTables.TextProvider(DataTables.DecryptText);
			Instance = new DataTables.DataLoader();
		}

		private DataLoader()
		{
			Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(Provider());
			this.Load(stream);
		}

		private void Load(Stream stream)
		{
			BinaryReader reader = new BinaryReader(stream);
			// Each block opens with a count XORed with its own constant. A count of zero or less
			// skips the block and leaves its array null, so the matching getter then throws.
			// Values fill from the last index down, so the first value read lands at count - 1.
			int count = reader.ReadInt32() ^ 0x6DEE1C7C;
			if (count > 0)
			{
				this.IntValues = new int[count];
				while (--count >= 0)
				{
					this.IntValues[count] = reader.ReadInt32() ^ 1576863190;
				}
			}
			count = reader.ReadInt32() ^ 1539351533;
			if (count > 0)
			{
				this.LongValues = new long[count];
				while (--count >= 0)
				{
					this.LongValues[count] = reader.ReadInt64() ^ 443116037L;
				}
			}
			count = reader.ReadInt32() ^ 656294718;
			if (count > 0)
			{
				this.FloatValues = new float[count];
				while (--count >= 0)
				{
					// Unlike ints and longs, floats and doubles are stored without an XOR mask.
					this.FloatValues[count] = reader.ReadSingle();
				}
			}
			count = reader.ReadInt32() ^ 1829901606;
			if (count > 0)
			{
				this.DoubleValues = new double[count];
				while (--count >= 0)
				{
					this.DoubleValues[count] = reader.ReadDouble();
				}
			}
		}

		internal static Array ReadArray(Stream stream)
		{
			BinaryReader reader = new BinaryReader(stream);
			string typeName = reader.ReadString();
			int length = reader.ReadInt32() ^ 1893164689;
			byte typeCode = reader.ReadByte();
			// The type name is resolved, throwing if it cannot be found, even for codes 1 and 2,
			// which never use it.
			Type type = Type.GetType(typeName, true);
			if (typeCode == 1)
			{
				byte[] bytes = new byte[length];
				reader.Read(bytes, 0, length);
				return bytes;
			}
			if (typeCode == 2)
			{
				return reader.ReadChars(length);
			}
			// For a length of zero the code is never checked and an empty array comes back.
			// Otherwise an unknown code throws InvalidOperationException on the first element.
			Array array = Array.CreateInstance(type, length);
			ReadElements(typeCode, array, length, reader);
			return array;
		}

		private static void ReadElements(byte typeCode, Array array, int length, BinaryReader reader)
		{
			for (int index = 0; index < length; index++)
			{
				object value;
				switch (typeCode)
				{
				case 3:
					value = reader.ReadBoolean();
					break;
				case 4:
					value = reader.ReadDouble();
					break;
				case 5:
					value = reader.ReadInt16();
					break;
				case 6:
					value = reader.ReadInt32();
					break;
				case 7:
					value = reader.ReadInt64();
					break;
				case 8:
					value = reader.ReadSByte();
					break;
				case 9:
					value = reader.ReadSingle();
					break;
				case 10:
					value = reader.ReadUInt16();
					break;
				case 11:
					value = reader.ReadUInt32();
					break;
				case 12:
					value = reader.ReadUInt64();
					break;
				case 13:
					value = reader.ReadDecimal();
					break;
				default:
					throw new InvalidOperationException();
				}
				array.SetValue(value, index);
			}
		}
	}

	public static int GetInt32(int index)
	{
		return DataTables.DataLoader.Instance.IntValues[index];
	}

	public static long GetInt64(int index)
	{
		return DataTables.DataLoader.Instance.LongValues[index];
	}

	public static float GetSingle(int index)
	{
		return DataTables.DataLoader.Instance.FloatValues[index];
	}

	public static double GetDouble(int index)
	{
		return DataTables.DataLoader.Instance.DoubleValues[index];
	}

	public static Array Deserialize(byte[] bytes)
	{
		Array result;
		// The stream is disposed as soon as ReadArray returns.
		using (MemoryStream memoryStream = new MemoryStream(bytes))
		{
			result = DataTables.DataLoader.ReadArray(memoryStream);
		}
		return result;
	}

	public static string DecryptText()
	{
		char[] array = "æâóÅ".ToCharArray();
		for (int i = array.Length - 1; i >= 0; i--)
		{
			// Each character is XORed with the same constant.
			array[i] ^= '\u0092';
		}
		return new string(array);
	}
}
