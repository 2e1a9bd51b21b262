using MelbeMex.Sys.IO;

namespace MelbeMex.Transport.GenericProtocol.Logistics.Lists
{
	/// <summary>
	/// A fuel station: its position and the radius (metres) around it.
	/// </summary>
	public class FuelStationItem : IListItem
	{
		private int _itemId;
		private string _name;
		private double _latitude;
		private double _longitude;
		private int _radius;

		public FuelStationItem()
		{
		}

		/// <summary>
		/// Values are fixed here; only Decode changes them afterwards.
		/// </summary>
		public FuelStationItem(int itemId, string name, double latitude, double longitude, int radius)
		{
			_itemId = itemId;
			_name = name;
			_latitude = latitude;
			_longitude = longitude;
			_radius = radius;
		}

		public int ItemId
		{
			get { return _itemId; }
		}

		public string Name
		{
			get { return _name; }
		}

		public double Latitude
		{
			get { return _latitude; }
		}

		public double Longitude
		{
			get { return _longitude; }
		}

		public int Radius
		{
			get { return _radius; }
		}

		/// <summary>
		/// Order: id, name, latitude, longitude, radius. Each double takes 8 bytes, high half
		/// first, so an item is 24 bytes plus its delimited name.
		/// </summary>
		public void Encode(ByteStreamWriter writer)
		{
			writer.Write4ByteInteger(_itemId);
			List.WriteString(writer, _name);
			List.WriteDouble(writer, _latitude);
			List.WriteDouble(writer, _longitude);
			writer.Write4ByteInteger(_radius);
		}

		public void Decode(ByteStreamReader reader)
		{
			_itemId = reader.Read4ByteInteger();
			_name = List.ReadString(reader);
			_latitude = List.ReadDouble(reader);
			_longitude = List.ReadDouble(reader);
			_radius = reader.Read4ByteInteger();
		}
	}
}
