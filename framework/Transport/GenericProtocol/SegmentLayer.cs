using System;

using MelbeMex.Sys.IO;
using MelbeMex.Transport.GenericProtocol.Logistics.Lists;

namespace MelbeMex.Transport.GenericProtocol
{
	/// <summary>
	/// One segment of a device layer: a type and the bytes of its values. A segment built to be
	/// sent writes its values in Encode; a segment built from a received one (the constructor that
	/// takes a SegmentLayer) reads them back in Decode. On the wire a segment is
	/// [type 2][length 4][data].
	/// </summary>
	public class SegmentLayer
	{
		public const byte STRING_DELIMITER = 0x00;
		public const int STRING_MAX_LENGTH = 1024;

		private int _type;
		private byte[] _data;

		public SegmentLayer(int type)
		{
			_type = type;
		}

		public SegmentLayer(int type, byte[] data)
		{
			_type = type;
			_data = data;
		}

		/// <summary>
		/// Takes the type and bytes of a received segment; the derived class then calls DecodeData.
		/// </summary>
		public SegmentLayer(SegmentLayer segment)
		{
			_type = segment.Type;
			_data = segment.Data;
		}

		public int Type
		{
			get { return _type; }
		}

		/// <summary>
		/// The received bytes, or the values encoded now for a segment that is being sent.
		/// </summary>
		public byte[] Data
		{
			get
			{
				if (_data != null)
				{
					return _data;
				}
				ByteStreamWriter writer = new ByteStreamWriter();
				Encode(writer);
				return writer.ToByteArray();
			}
		}

		protected virtual void Encode(ByteStreamWriter writer)
		{
		}

		protected virtual void Decode(ByteStreamReader reader)
		{
		}

		protected void DecodeData()
		{
			Decode(new ByteStreamReader(_data));
		}

		public byte[] GetBytes()
		{
			byte[] data = Data;
			ByteStreamWriter writer = new ByteStreamWriter();
			writer.Write2ByteInteger(_type);
			writer.Write4ByteInteger(data.Length);
			writer.WriteByteArray(data);
			return writer.ToByteArray();
		}

		public static SegmentLayer Read(ByteStreamReader reader)
		{
			int type = reader.Read2ByteInteger();
			int length = reader.Read4ByteInteger();
			return new SegmentLayer(type, reader.ReadBytes(length));
		}

		#region Value helpers for the derived segments

		protected static void WriteString(ByteStreamWriter writer, string value)
		{
			writer.WriteASCIIStringDelimited(value, STRING_MAX_LENGTH, STRING_DELIMITER);
		}

		protected static string ReadString(ByteStreamReader reader)
		{
			return reader.ReadASCIIStringDelimited(STRING_MAX_LENGTH, STRING_DELIMITER);
		}

		protected static void WriteBool(ByteStreamWriter writer, bool value)
		{
			writer.WriteByte(value ? (byte)1 : (byte)0);
		}

		protected static bool ReadBool(ByteStreamReader reader)
		{
			return reader.ReadByte() != 0;
		}

		/// <summary>
		/// A date goes as its ticks, high 4 bytes then low 4 bytes; its Kind is not kept.
		/// </summary>
		protected static void WriteDateTime(ByteStreamWriter writer, DateTime value)
		{
			WriteLong(writer, value.Ticks);
		}

		protected static DateTime ReadDateTime(ByteStreamReader reader)
		{
			return new DateTime(ReadLong(reader));
		}

		protected static void WriteDouble(ByteStreamWriter writer, double value)
		{
			WriteLong(writer, BitConverter.DoubleToInt64Bits(value));
		}

		protected static double ReadDouble(ByteStreamReader reader)
		{
			return BitConverter.Int64BitsToDouble(ReadLong(reader));
		}

		protected static void WriteFloat(ByteStreamWriter writer, float value)
		{
			writer.WriteByteArray(Reverse(BitConverter.GetBytes(value)));
		}

		protected static float ReadFloat(ByteStreamReader reader)
		{
			return BitConverter.ToSingle(Reverse(reader.ReadBytes(4)), 0);
		}

		/// <summary>
		/// A list id goes as id then version; null goes as 0 and 0 and comes back as null.
		/// </summary>
		protected static void WriteListId(ByteStreamWriter writer, ListId value)
		{
			writer.Write4ByteInteger(value == null ? 0 : value.Id);
			writer.Write4ByteInteger(value == null ? 0 : value.Version);
		}

		protected static ListId ReadListId(ByteStreamReader reader)
		{
			int id = reader.Read4ByteInteger();
			int version = reader.Read4ByteInteger();
			return (id == 0 && version == 0) ? null : new ListId(id, version);
		}

		protected static void WriteVersion(ByteStreamWriter writer, VersionInfo value)
		{
			writer.Write2ByteInteger(value == null ? 0 : value.Major);
			writer.Write2ByteInteger(value == null ? 0 : value.Minor);
		}

		protected static VersionInfo ReadVersion(ByteStreamReader reader)
		{
			int major = reader.Read2ByteInteger();
			return new VersionInfo(major, reader.Read2ByteInteger());
		}

		protected static void WriteBytes(ByteStreamWriter writer, byte[] value)
		{
			writer.Write4ByteInteger(value == null ? 0 : value.Length);
			writer.WriteByteArray(value);
		}

		protected static byte[] ReadBytes(ByteStreamReader reader)
		{
			return reader.ReadBytes(reader.Read4ByteInteger());
		}

		private static void WriteLong(ByteStreamWriter writer, long value)
		{
			writer.Write4ByteInteger((int)(value >> 32));
			writer.Write4ByteUnsignedInteger((uint)value);
		}

		private static long ReadLong(ByteStreamReader reader)
		{
			long high = reader.Read4ByteInteger();
			return (high << 32) | reader.Read4ByteUInteger();
		}

		private static byte[] Reverse(byte[] bytes)
		{
			if (BitConverter.IsLittleEndian)
			{
				Array.Reverse(bytes);
			}
			return bytes;
		}

		#endregion
	}
}
