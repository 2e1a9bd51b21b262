using MelbeMex.Sys.IO;

namespace MelbeMex.Transport.GenericProtocol.Logistics.Lists
{
	/// <summary>
	/// Terminal to MCC: adds (ItemId -1) or updates an entry of the driver's address book.
	/// </summary>
	public class AddAddressSegment : SegmentLayer
	{
		private AddressItem _addressItem;

		public AddAddressSegment() : base((int)Commands.LogisticsSegmentTypes.AddAddress)
		{
		}

		public AddAddressSegment(SegmentLayer segment) : base(segment)
		{
			DecodeData();
		}

		public AddressItem AddressItem
		{
			get { return _addressItem; }
			set { _addressItem = value; }
		}

		protected override void Encode(ByteStreamWriter writer)
		{
			_addressItem.Encode(writer);
		}

		protected override void Decode(ByteStreamReader reader)
		{
			_addressItem = new AddressItem();
			_addressItem.Decode(reader);
		}
	}
}
