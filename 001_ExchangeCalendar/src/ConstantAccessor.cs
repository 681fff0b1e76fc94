/*
 * Serves typed numeric constants by index from one table, loaded from an embedded assembly
 * resource the first time any getter runs. The nested table's static constructor takes the
 * resource name from DecodeText and passes the raw stream through ResourceStreamFilter.Apply. It
 * then reads four counted sections of Int32, Int64, Single and Double values. DeserializeArray
 * applies the same filter to a byte array supplied by the caller and reads one typed array from
 * it.
 */
using System;
using System.IO;
using System.Reflection;

internal class ConstantAccessor
{
	private delegate string ResourceNameProvider();

	/// <summary>
	/// An index outside the loaded section throws IndexOutOfRangeException. A section whose stored
	/// count was zero or less stays null, so any lookup in it throws NullReferenceException.
	/// </summary>
	public static int GetInt32(int index)
	{
		return ConstantTable.Instance.Int32Values[index];
	}

	public static long GetInt64(int index)
	{
		return ConstantTable.Instance.Int64Values[index];
	}

	public static float GetSingle(int index)
	{
		return ConstantTable.Instance.SingleValues[index];
	}

	public static double GetDouble(int index)
	{
		return ConstantTable.Instance.DoubleValues[index];
	}

	public static Array DeserializeArray(byte[] data)
	{
		// The filtered stream is disposed once the array has been read.
		using (Stream stream = ResourceStreamFilter.Apply(new MemoryStream(data)))
		{
			return ConstantTable.ReadArray(stream);
		}
	}

	/// <summary>
	/// XORs each character of a fixed literal with one key, walking from the end; the order doesn't
	/// change the result.
	/// </summary>
	public static string DecodeText()
	{
		char[] chars = "\u00dd\u00db\u00f5\u00d4".ToCharArray();
		int index = chars.Length;
		while (--index >= 0)
		{
			chars[index] = (char)(chars[index] ^ 154);
		}
		return new string(chars);
	}

	private sealed class ConstantTable
	{
		private static readonly ResourceNameProvider resourceNameProvider;

		public static readonly ConstantTable Instance;

		internal int[] Int32Values;

		internal long[] Int64Values;

		internal float[] SingleValues;

		internal double[] DoubleValues;

		static ConstantTable()
		{
			resourceNameProvider = new ResourceNameProvider(DecodeText);
			Instance = new ConstantTable();
		}

		private ConstantTable()
		{
			Stream stream = ResourceStreamFilter.Apply(Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceNameProvider()));
			Load(stream);
		}

		private void Load(Stream stream)
		{
			BinaryReader reader = new BinaryReader(stream);

			// Each count and each Int32 or Int64 value is stored XOR-ed with its own fixed mask;
			// Single and Double values are read as stored.
			int count = reader.ReadInt32() ^ 1708257191;
			if (count > 0)
			{
				Int32Values = new int[count];
				// Filling runs from the last index down: with count 3, the first value read goes
				// to index 2 and the last to index 0.
				while (--count >= 0)
				{
					Int32Values[count] = reader.ReadInt32() ^ 1633625069;
				}
			}

			count = reader.ReadInt32() ^ 16599847;
			if (count > 0)
			{
				Int64Values = new long[count];
				while (--count >= 0)
				{
					Int64Values[count] = reader.ReadInt64() ^ 843050893L;
				}
			}

			count = reader.ReadInt32() ^ 1442962870;
			if (count > 0)
			{
				SingleValues = new float[count];
				while (--count >= 0)
				{
					SingleValues[count] = reader.ReadSingle();
				}
			}

			count = reader.ReadInt32() ^ 1722266744;
			if (count > 0)
			{
				DoubleValues = new double[count];
				while (--count >= 0)
				{
					DoubleValues[count] = reader.ReadDouble();
				}
			}
		}

		internal static Array ReadArray(Stream stream)
		{
			BinaryReader reader = new BinaryReader(stream);
			// Codes 1 and 2 return byte and char arrays without resolving typeName; any other code
			// needs typeName to resolve, because GetType is told to throw when it can't.
			int count = reader.ReadInt32() ^ 1530671011;
			string typeName = reader.ReadString();
			byte typeCode = reader.ReadByte();

			if (typeCode == 1)
			{
				byte[] bytes = new byte[count];
				reader.Read(bytes, 0, count);
				return bytes;
			}

			if (typeCode == 2)
			{
				return reader.ReadChars(count);
			}

			Array array = Array.CreateInstance(Type.GetType(typeName, true), count);
			FillArray(typeCode, array, count, reader);
			return array;
		}

		private static void FillArray(byte typeCode, Array array, int count, BinaryReader reader)
		{
			for (int i = 0; i < count; i++)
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
				// An unknown code throws only on the first element, so with count 0 it goes
				// unnoticed and an empty array is returned.
				default:
					throw new InvalidOperationException();
				}

				array.SetValue(value, i);
			}
		}
	}
}
