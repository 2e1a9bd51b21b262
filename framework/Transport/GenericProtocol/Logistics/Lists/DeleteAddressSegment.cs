using MelbeMex.Sys.IO;

namespace MelbeMex.Transport.GenericProtocol.Logistics.Lists
{
	/// <summary>
	/// Terminal to MCC: deletes an entry of the driver's address book.
	/// </summary>
	public class DeleteAddressSegment : SegmentLayer
	{
		private int _addressId;

		public DeleteAddressSegment() : base((int)Commands.LogisticsSegmentTypes.DeleteAddress)
		{
		}

		public DeleteAddressSegment(SegmentLayer segment) : base(segment)
		{
			// Decoding runs in the constructor, so the segment's data must already hold the id.
			DecodeData();
		}

		public int AddressId
		{
			get { return _addressId; }
			set { _addressId = value; }
		}

		/// <summary>
		/// The body is the entry's 4-byte id alone, and Decode reads just that.
		/// </summary>
		protected override void Encode(ByteStreamWriter writer)
		{
			writer.Write4ByteInteger(_addressId);
		}

		protected override void Decode(ByteStreamReader reader)
		{
			_addressId = reader.Read4ByteInteger();
		}
	}
}
