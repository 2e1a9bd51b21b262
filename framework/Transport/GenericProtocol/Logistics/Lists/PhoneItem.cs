using MelbeMex.Sys.IO;

namespace MelbeMex.Transport.GenericProtocol.Logistics.Lists
{
	/// <summary>
	/// A phone book entry.
	/// </summary>
	public class PhoneItem : IListItem
	{
		private int _itemId;
		private string _name;
		private string _phoneNumber;

		public PhoneItem()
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

		public string PhoneNumber
		{
			get { return _phoneNumber; }
			set { _phoneNumber = value; }
		}

		/// <summary>
		/// The number follows the name as a second delimited string, and Decode reads them in that
		/// order.
		/// </summary>
		public void Encode(ByteStreamWriter writer)
		{
			writer.Write4ByteInteger(_itemId);
			List.WriteString(writer, _name);
			List.WriteString(writer, _phoneNumber);
		}

		public void Decode(ByteStreamReader reader)
		{
			_itemId = reader.Read4ByteInteger();
			_name = List.ReadString(reader);
			_phoneNumber = List.ReadString(reader);
		}
	}
}
