using MelbeMex.Sys.IO;

namespace MelbeMex.Transport.GenericProtocol.Logistics.Lists
{
	/// <summary>
	/// A trailer: its id, name and the serial number (ESN) of its tag.
	/// </summary>
	public class TrailerItem : IListItem
	{
		private int _itemId;
		private string _name;
		private byte[] _trailerEsn;

		public TrailerItem()
		{
		}

		/// <summary>
		/// The array is stored as given, not copied.
		/// </summary>
		public TrailerItem(int itemId, string name, byte[] trailerEsn)
		{
			_itemId = itemId;
			_name = name;
			_trailerEsn = trailerEsn;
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

		public byte[] TrailerEsn
		{
			get { return _trailerEsn; }
			set { _trailerEsn = value; }
		}

		public void Encode(ByteStreamWriter writer)
		{
			writer.Write4ByteInteger(_itemId);
			List.WriteString(writer, _name);
			// The ESN goes as a 4-byte length followed by its bytes, so any length fits; null goes
			// as length 0.
			List.WriteBytes(writer, _trailerEsn);
		}

		public void Decode(ByteStreamReader reader)
		{
			_itemId = reader.Read4ByteInteger();
			_name = List.ReadString(reader);
			_trailerEsn = List.ReadBytes(reader);
		}
	}
}
