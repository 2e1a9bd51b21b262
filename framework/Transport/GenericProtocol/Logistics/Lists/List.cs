using System;
using System.IO;
using MelbeMex.Sys.IO;

namespace MelbeMex.Transport.GenericProtocol.Logistics.Lists
{
	/// <summary>
	/// A list of items of one kind. Encode writes the list type, id and version, the values of a
	/// derived list, then a 2-byte count and each item as its kind followed by its values; Decode
	/// reads the same layout back, for the wire and for list.dat alike.
	/// </summary>
	public class List : IList
	{
		// The item kind written before each item is its index here.
		private static readonly Type[] _itemKinds = new Type[]
		{
			typeof(ListItem), typeof(PhoneItem), typeof(AddressItem), typeof(TrailerItem),
			typeof(QuestionItem), typeof(FuelStationItem), typeof(CategoryItem), typeof(PoiListItem),
			typeof(PartItem), typeof(TransferStationItem), typeof(JobTemplateItem)
		};

		private ListId _id;
		private ListTypes _listType;
		private System.Collections.Generic.List<IListItem> _listItems = new System.Collections.Generic.List<IListItem>();

		public List()
		{
		}

		public List(ListTypes listType)
		{
			_listType = listType;
		}

		#region Properties

		public ListId Id
		{
			get { return _id; }
			set { _id = value; }
		}

		public ListTypes ListType
		{
			get { return _listType; }
		}

		public System.Collections.Generic.List<IListItem> ListItems
		{
			get { return _listItems; }
		}

		#endregion

		#region Encoding

		public void Encode(Stream stream)
		{
			ByteStreamWriter writer = new ByteStreamWriter();
			writer.Write2ByteInteger((int)_listType);
			WriteNullableListId(writer, _id);
			EncodeValues(writer);
			writer.Write2ByteInteger(_listItems.Count);
			foreach (IListItem item in _listItems)
			{
				writer.WriteByte((byte)Array.IndexOf(_itemKinds, item.GetType()));
				item.Encode(writer);
			}
			byte[] data = writer.ToByteArray();
			stream.Write(data, 0, data.Length);
		}

		/// <summary>
		/// Reads a list from rawData at offset and moves offset past it.
		/// </summary>
		public void Decode(byte[] rawData, ref int offset)
		{
			byte[] data = new byte[rawData.Length - offset];
			Array.Copy(rawData, offset, data, 0, data.Length);
			ByteStreamReader reader = new ByteStreamReader(data);

			_listType = (ListTypes)reader.Read2ByteInteger();
			_id = ReadNullableListId(reader);
			DecodeValues(reader);
			int count = reader.Read2ByteInteger();
			_listItems.Clear();
			for (int i = 0; i < count; i++)
			{
				IListItem item = (IListItem)Activator.CreateInstance(_itemKinds[reader.ReadByte()]);
				item.Decode(reader);
				_listItems.Add(item);
			}
			offset = rawData.Length - reader.Remaining;
		}

		/// <summary>
		/// The list type stored at offset, so a reader can pick the class before decoding.
		/// </summary>
		public static ListTypes PeekListType(byte[] rawData, int offset)
		{
			return (ListTypes)((rawData[offset] << 8) | rawData[offset + 1]);
		}

		/// <summary>
		/// Values of a derived list, written after the id.
		/// </summary>
		protected virtual void EncodeValues(ByteStreamWriter writer)
		{
		}

		protected virtual void DecodeValues(ByteStreamReader reader)
		{
		}

		#endregion

		#region Value helpers for the lists and items

		internal static void WriteString(ByteStreamWriter writer, string value)
		{
			writer.WriteASCIIStringDelimited(value, SegmentLayer.STRING_MAX_LENGTH, SegmentLayer.STRING_DELIMITER);
		}

		internal static string ReadString(ByteStreamReader reader)
		{
			return reader.ReadASCIIStringDelimited(SegmentLayer.STRING_MAX_LENGTH, SegmentLayer.STRING_DELIMITER);
		}

		internal static void WriteBool(ByteStreamWriter writer, bool value)
		{
			writer.WriteByte(value ? (byte)1 : (byte)0);
		}

		internal static bool ReadBool(ByteStreamReader reader)
		{
			return reader.ReadByte() != 0;
		}

		internal static void WriteDouble(ByteStreamWriter writer, double value)
		{
			long bits = BitConverter.DoubleToInt64Bits(value);
			writer.Write4ByteInteger((int)(bits >> 32));
			writer.Write4ByteUnsignedInteger((uint)bits);
		}

		internal static double ReadDouble(ByteStreamReader reader)
		{
			long high = reader.Read4ByteInteger();
			return BitConverter.Int64BitsToDouble((high << 32) | reader.Read4ByteUInteger());
		}

		/// <summary>
		/// A list id an item refers to: null goes as 0 and 0 and comes back as id 0 ("no list"),
		/// as the callers read the Id of such references without a null check.
		/// </summary>
		internal static void WriteListId(ByteStreamWriter writer, ListId value)
		{
			writer.Write4ByteInteger(value == null ? 0 : value.Id);
			writer.Write4ByteInteger(value == null ? 0 : value.Version);
		}

		internal static ListId ReadListId(ByteStreamReader reader)
		{
			int id = reader.Read4ByteInteger();
			return new ListId(id, reader.Read4ByteInteger());
		}

		/// <summary>
		/// A list id that may be missing: null goes as 0 and 0 and comes back as null.
		/// </summary>
		internal static void WriteNullableListId(ByteStreamWriter writer, ListId value)
		{
			WriteListId(writer, value);
		}

		internal static ListId ReadNullableListId(ByteStreamReader reader)
		{
			ListId value = ReadListId(reader);
			return (value.Id == 0 && value.Version == 0) ? null : value;
		}

		internal static void WriteBytes(ByteStreamWriter writer, byte[] value)
		{
			writer.Write4ByteInteger(value == null ? 0 : value.Length);
			writer.WriteByteArray(value);
		}

		internal static byte[] ReadBytes(ByteStreamReader reader)
		{
			return reader.ReadBytes(reader.Read4ByteInteger());
		}

		#endregion
	}
}
