using MelbeMex.Sys.IO;

namespace MelbeMex.Transport.GenericProtocol.Logistics.Lists
{
	/// <summary>
	/// A transfer station, with the lists of waste types and materials it takes (id 0 for none).
	/// </summary>
	public class TransferStationItem : IListItem
	{
		private int _itemId;
		private string _name;
		private ListId _wasteTypeListId;
		private ListId _materialListId;

		public TransferStationItem()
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

		public ListId WasteTypeListId
		{
			get { return _wasteTypeListId; }
			set { _wasteTypeListId = value; }
		}

		public ListId MaterialListId
		{
			get { return _materialListId; }
			set { _materialListId = value; }
		}

		public void Encode(ByteStreamWriter writer)
		{
			writer.Write4ByteInteger(_itemId);
			List.WriteString(writer, _name);
			// The waste type list comes first, then the material list. A null id goes as 0/0 and
			// comes back as ListId(0,0), not null.
			List.WriteListId(writer, _wasteTypeListId);
			List.WriteListId(writer, _materialListId);
		}

		public void Decode(ByteStreamReader reader)
		{
			_itemId = reader.Read4ByteInteger();
			_name = List.ReadString(reader);
			_wasteTypeListId = List.ReadListId(reader);
			_materialListId = List.ReadListId(reader);
		}
	}
}
