using System;
using System.Text;

namespace MelbeMex.Sys.IO
{
	/// <summary>
	/// Reads the values that ByteStreamWriter writes, in the same order and byte order. Reading
	/// past the end of the data throws an IndexOutOfRangeException.
	/// </summary>
	public class ByteStreamReader
	{
		private byte[] _data;
		private int _position = 0;

		public ByteStreamReader(byte[] payloadData)
		{
			_data = payloadData;
		}

		public byte ReadByte()
		{
			if (_position >= _data.Length)
			{
				throw new IndexOutOfRangeException("Read past the end of the data");
			}
			return _data[_position++];
		}

		public byte[] ReadBytes(int count)
		{
			if (count < 0 || _position + count > _data.Length)
			{
				throw new IndexOutOfRangeException("Read past the end of the data");
			}
			byte[] bytes = new byte[count];
			Array.Copy(_data, _position, bytes, 0, count);
			_position += count;
			return bytes;
		}

		public int Read2ByteInteger()
		{
			int high = ReadByte();
			return (high << 8) | ReadByte();
		}

		public int Read4ByteInteger()
		{
			return (int)Read4ByteUInteger();
		}

		public uint Read4ByteUInteger()
		{
			uint value = 0;
			for (int i = 0; i < 4; i++)
			{
				value = (value << 8) | ReadByte();
			}
			return value;
		}

		public uint Read4ByteUnsignedInteger()
		{
			return Read4ByteUInteger();
		}

		/// <summary>
		/// Reads up to the delimiter, which is consumed and not returned. A string longer than
		/// maxLength is cut to it; the end of the data also ends the string.
		/// </summary>
		public string ReadASCIIStringDelimited(int maxLength, byte delimiter)
		{
			int start = _position;
			while (_position < _data.Length && _data[_position] != delimiter)
			{
				_position++;
			}
			int length = _position - start;
			if (_position < _data.Length)
			{
				_position++;
			}
			string value = Encoding.ASCII.GetString(_data, start, length);
			if (maxLength >= 0 && value.Length > maxLength)
			{
				value = value.Substring(0, maxLength);
			}
			return value;
		}

		/// <summary>
		/// Bytes not read yet.
		/// </summary>
		public int Remaining
		{
			get { return _data.Length - _position; }
		}
	}
}
