using MelbeMex.Sys.IO;

namespace MelbeMex.Transport.GenericProtocol.Logistics.Jobs
{
	/// <summary>
	/// The MCC answers a leg created on the terminal with the leg id it gave the leg.
	/// </summary>
	public class SendCreatedLegIdSegment : SegmentLayer
	{
		private int _dispatchId;
		private int _unitLegId;
		private int _legId;

		public SendCreatedLegIdSegment() : base((int)Commands.LogisticsSegmentTypes.UnitCreateLegReply)
		{
		}

		/// <summary>
		/// Decodes the received segment at once, so the properties hold its values after
		/// construction.
		/// </summary>
		public SendCreatedLegIdSegment(SegmentLayer segment) : base(segment)
		{
			DecodeData();
		}

		public int DispatchId { get { return _dispatchId; } set { _dispatchId = value; } }
		public int UnitLegId { get { return _unitLegId; } set { _unitLegId = value; } }
		public int LegId { get { return _legId; } set { _legId = value; } }

		/// <summary>
		/// Three 4-byte integers, 12 bytes in all. Keep this order the same as in Decode.
		/// </summary>
		protected override void Encode(ByteStreamWriter writer)
		{
			writer.Write4ByteInteger(_dispatchId);
			writer.Write4ByteInteger(_unitLegId);
			writer.Write4ByteInteger(_legId);
		}

		protected override void Decode(ByteStreamReader reader)
		{
			_dispatchId = reader.Read4ByteInteger();
			_unitLegId = reader.Read4ByteInteger();
			_legId = reader.Read4ByteInteger();
		}
	}
}
