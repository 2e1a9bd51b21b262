using MelbeMex.Sys.IO;

namespace MelbeMex.Transport.GenericProtocol.Logistics.Jobs
{
	/// <summary>
	/// The MCC answers a leg action created on the terminal with the action id it gave the action.
	/// </summary>
	public class SendCreatedLegActionIdSegment : SegmentLayer
	{
		private int _dispatchId;
		private int _legId;
		private int _unitLegActionId;
		private int _legActionId;

		/// <summary>
		/// Used when building a segment to send. The segment type is fixed to the create-leg-action
		/// reply.
		/// </summary>
		public SendCreatedLegActionIdSegment() : base((int)Commands.LogisticsSegmentTypes.UnitCreateLegActionReply)
		{
		}

		/// <summary>
		/// Decodes the received segment at once, so the properties hold its values after
		/// construction.
		/// </summary>
		public SendCreatedLegActionIdSegment(SegmentLayer segment) : base(segment)
		{
			DecodeData();
		}

		public int DispatchId { get { return _dispatchId; } set { _dispatchId = value; } }
		public int LegId { get { return _legId; } set { _legId = value; } }
		public int UnitLegActionId { get { return _unitLegActionId; } set { _unitLegActionId = value; } }
		public int LegActionId { get { return _legActionId; } set { _legActionId = value; } }

		/// <summary>
		/// Four 4-byte integers, 16 bytes in all. Keep this order the same as in Decode.
		/// </summary>
		protected override void Encode(ByteStreamWriter writer)
		{
			writer.Write4ByteInteger(_dispatchId);
			writer.Write4ByteInteger(_legId);
			writer.Write4ByteInteger(_unitLegActionId);
			writer.Write4ByteInteger(_legActionId);
		}

		protected override void Decode(ByteStreamReader reader)
		{
			_dispatchId = reader.Read4ByteInteger();
			_legId = reader.Read4ByteInteger();
			_unitLegActionId = reader.Read4ByteInteger();
			_legActionId = reader.Read4ByteInteger();
		}
	}
}
