using System;
using System.IO;
using System.Reflection;

internal class EmbeddedData
{
	public static int GetInt(int index)
	{
		return DataTables.Instance.IntValues[index];
	}

	public static long GetLong(int index)
	{
		return DataTables.Instance.LongValues[index];
	}

	public static float GetFloat(int index)
	{
		return DataTables.Instance.FloatValues[index];
	}

	public static double GetDouble(int index)
	{
		return DataTables.Instance.DoubleValues[index];
	}

	public static Array Deserialize(byte[] bytes)
	{
		MemoryStream memoryStream = new MemoryStream(bytes);
		Array result;
		try
		{
			result = DataTables.ReadArray(memoryStream);
		}
		finally
		{
			if (memoryStream != null)
			{
				memoryStream.Dispose();
			}
		}
		return result;
	}

	public static string DecodeString()
	{
		char[] chars = "ÊÚÎÜ".ToCharArray();
		for (int index = chars.Length - 1; index >= 0; index--)
		{
			chars[index] = (char)(chars[index] ^ 137);
		}
		return new string(chars);
	}

	private delegate string StringSource();

	private sealed class DataTables
	{
		private static readonly StringSource resourceNameSource;

		internal int[] IntValues;

		internal long[] LongValues;

		internal float[] FloatValues;

		internal double[] DoubleValues;

		public static readonly DataTables Instance;

		static DataTables()
		{
			// Assigned before Instance because the constructor calls this delegate; swapping the
			// two would invoke a null delegate.
			resourceNameSource = new StringSource(DecodeString);
			Instance = new DataTables();
		}

		private DataTables()
		{
			Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceNameSource());
			Load(stream);
		}

		private void Load(Stream stream)
		{
			BinaryReader binaryReader = new BinaryReader(stream);
			// The four tables must be read in this order, int, long, float, double, to match the
			// resource layout. A count of zero or less leaves that table null, so its getter then
			// throws.
			int count = binaryReader.ReadInt32() ^ 0x3FD53510;
			if (count > 0)
			{
				IntValues = new int[count];
				// Fills from the last index down, so the first stored value lands at the highest
				// index: count 3 writes 2, 1, 0.
				while (--count >= 0)
				{
					IntValues[count] = binaryReader.ReadInt32() ^ 0x1CD88FF2;
				}
			}
			count = binaryReader.ReadInt32() ^ 0x5633A195;
			if (count > 0)
			{
				LongValues = new long[count];
				while (--count >= 0)
				{
					// The mask is positive, so only the low 32 bits of each long are flipped.
					LongValues[count] = binaryReader.ReadInt64() ^ 0x60C6024BL;
				}
			}
			count = binaryReader.ReadInt32() ^ 0x50CEBF4C;
			if (count > 0)
			{
				FloatValues = new float[count];
				while (--count >= 0)
				{
					FloatValues[count] = binaryReader.ReadSingle();
				}
			}
			count = binaryReader.ReadInt32() ^ 0x05928A2B;
			if (count > 0)
			{
				DoubleValues = new double[count];
				while (--count >= 0)
				{
					DoubleValues[count] = binaryReader.ReadDouble();
				}
			}
		}

		internal static Array ReadArray(Stream stream)
		{
			BinaryReader binaryReader = new BinaryReader(stream);
			string typeName = binaryReader.ReadString();
			int count = binaryReader.ReadInt32() ^ 0x7416E0CB;
			byte kind = binaryReader.ReadByte();
			// Throws if the name does not resolve, even for kinds 1 and 2, which never use the
			// type.
			Type type = Type.GetType(typeName, true);
			if (kind == 1)
			{
				byte[] bytes = new byte[count];
				binaryReader.Read(bytes, 0, count);
				return bytes;
			}
			if (kind == 2)
			{
				return binaryReader.ReadChars(count);
			}
			Array array = Array.CreateInstance(type, count);
			// With count 0, an unknown kind still returns an empty array, since FillArray only
			// throws inside its loop.
			FillArray(kind, array, count, binaryReader);
			return array;
		}

		private static void FillArray(byte kind, Array array, int count, BinaryReader reader)
		{
			for (int index = 0; index < count; index++)
			{
				object value;
				switch (kind)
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
				// The element type named in the stream must accept the value read for this kind,
				// or SetValue throws.
				array.SetValue(value, index);
			}
		}
	}
}
