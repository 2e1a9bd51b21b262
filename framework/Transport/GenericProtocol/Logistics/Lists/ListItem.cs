using MelbeMex.Sys.IO;

namespace MelbeMex.Transport.GenericProtocol.Logistics.Lists
{
	/// <summary>
	/// A plain list entry: an id and a name (divisions, reasons, messages, email addresses, ...).
	/// </summary>
	public class ListItem : IListItem
	{
		private int _itemId;
		private string _name;

		public ListItem()
		{
		}

		public ListItem(int itemId, string name)
		{
			_itemId = itemId;
			_name = name;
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

		public void Encode(ByteStreamWriter writer)
		{
			writer.Write4ByteInteger(_itemId);
			List.WriteString(writer, _name);
		}

		public void Decode(ByteStreamReader reader)
		{
			_itemId = reader.Read4ByteInteger();
			_name = List.ReadString(reader);
		}
	}
}
