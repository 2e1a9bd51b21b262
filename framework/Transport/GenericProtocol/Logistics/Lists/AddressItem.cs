using MelbeMex.Sys.IO;

namespace MelbeMex.Transport.GenericProtocol.Logistics.Lists
{
	/// <summary>
	/// An address book entry with its position. ItemId -1 marks a new driver address.
	/// </summary>
	public class AddressItem : IListItem
	{
		private int _itemId;
		private string _name;
		private string _address;
		private string _note;
		private double _latitude;
		private double _longitude;

		public AddressItem()
		{
		}

		public int ItemId
		{
			get { return _itemId; }
			set { _itemId = value; }
		}

		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		public string Address
		{
			get { return _address; }
			set { _address = value; }
		}

		public string Note
		{
			get { return _note; }
			set { _note = value; }
		}

		public double Latitude
		{
			get { return _latitude; }
			set { _latitude = value; }
		}

		public double Longitude
		{
			get { return _longitude; }
			set { _longitude = value; }
		}

		/// <summary>
		/// The field order here is the wire layout: a 4-byte id, three strings, then two doubles.
		/// Decode must read in the same order.
		/// </summary>
		public void Encode(ByteStreamWriter writer)
		{
			writer.Write4ByteInteger(_itemId);
			List.WriteString(writer, _name);
			List.WriteString(writer, _address);
			List.WriteString(writer, _note);
			List.WriteDouble(writer, _latitude);
			List.WriteDouble(writer, _longitude);
		}

		public void Decode(ByteStreamReader reader)
		{
			_itemId = reader.Read4ByteInteger();
			_name = List.ReadString(reader);
			_address = List.ReadString(reader);
			_note = List.ReadString(reader);
			_latitude = List.ReadDouble(reader);
			_longitude = List.ReadDouble(reader);
		}
	}
}
