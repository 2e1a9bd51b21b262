using MelbeMex.Sys.IO;

namespace MelbeMex.Transport.GenericProtocol.Logistics.Lists
{
	/// <summary>
	/// A point of interest: its name, a description and the area (centre and radius) that counts
	/// as arriving. Its category is the one its PoiList names.
	/// </summary>
	public class PoiListItem : IListItem
	{
		private int _itemId;
		private string _name;
		private string _description;
		private Location _location;

		public PoiListItem()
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

		public string Description
		{
			get { return _description; }
			set { _description = value; }
		}

		public Location Location
		{
			get { return _location; }
			set { _location = value; }
		}

		public void Encode(ByteStreamWriter writer)
		{
			writer.Write4ByteInteger(_itemId);
			List.WriteString(writer, _name);
			List.WriteString(writer, _description);
			_location.Encode(writer);
		}

		public void Decode(ByteStreamReader reader)
		{
			_itemId = reader.Read4ByteInteger();
			_name = List.ReadString(reader);
			_description = List.ReadString(reader);
			_location = Location.Decode(reader);
		}
	}
}
