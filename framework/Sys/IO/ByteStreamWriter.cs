using System;
using System.IO;
using System.Text;

namespace MelbeMex.Sys.IO
{
	/// <summary>
	/// Writes the values of a packet into a growing byte buffer. Integers are written most
	/// significant byte first (network order); strings are ASCII, cut to their maximum length and
	/// closed by a delimiter byte.
	/// </summary>
	public class ByteStreamWriter
	{
		private MemoryStream _stream = new MemoryStream();

		public ByteStreamWriter()
		{
		}

		public void WriteByte(byte value)
		{
			_stream.WriteByte(value);
		}

		public void WriteChar(char value)
		{
			_stream.WriteByte((byte)value);
		}

		public void WriteByteArray(byte[] value)
		{
			if (value != null)
			{
				_stream.Write(value, 0, value.Length);
			}
		}

		public void Write2ByteInteger(int value)
		{
			_stream.WriteByte((byte)(value >> 8));
			_stream.WriteByte((byte)value);
		}

		public void Write4ByteInteger(int value)
		{
			Write4ByteUnsignedInteger((uint)value);
		}

		public void Write4ByteUnsignedInteger(uint value)
		{
			_stream.WriteByte((byte)(value >> 24));
			_stream.WriteByte((byte)(value >> 16));
			_stream.WriteByte((byte)(value >> 8));
			_stream.WriteByte((byte)value);
		}

		/// <summary>
		/// Writes at most maxLength characters of the value, then the delimiter. A null value is
		/// written as an empty string.
		/// </summary>
		public void WriteASCIIStringDelimited(string value, int maxLength, byte delimiter)
		{
			if (value == null)
			{
				value = "";
			}
			if (maxLength >= 0 && value.Length > maxLength)
			{
				value = value.Substring(0, maxLength);
			}
			WriteByteArray(Encoding.ASCII.GetBytes(value));
			_stream.WriteByte(delimiter);
		}

		public byte[] ToByteArray()
		{
			return _stream.ToArray();
		}
	}
}
