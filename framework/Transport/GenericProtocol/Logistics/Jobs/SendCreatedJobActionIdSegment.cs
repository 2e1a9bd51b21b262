using MelbeMex.Sys.IO;

namespace MelbeMex.Transport.GenericProtocol.Logistics.Jobs
{
	/// <summary>
	/// The MCC answers a job action created on the terminal with the action id it gave the action.
	/// </summary>
	public class SendCreatedJobActionIdSegment : SegmentLayer
	{
		private int _dispatchId;
		private int _unitJobActionId;
		private int _jobActionId;

		/// <summary>
		/// Used when building a segment to send. The segment type is fixed to the create-job-action
		/// reply.
		/// </summary>
		public SendCreatedJobActionIdSegment() : base((int)Commands.LogisticsSegmentTypes.UnitCreateJobActionReply)
		{
		}

		/// <summary>
		/// Decodes the received segment at once, so the properties hold its values after
		/// construction.
		/// </summary>
		public SendCreatedJobActionIdSegment(SegmentLayer segment) : base(segment)
		{
			DecodeData();
		}

		public int DispatchId { get { return _dispatchId; } set { _dispatchId = value; } }
		public int UnitJobActionId { get { return _unitJobActionId; } set { _unitJobActionId = value; } }
		public int JobActionId { get { return _jobActionId; } set { _jobActionId = value; } }

		/// <summary>
		/// Three 4-byte integers, 12 bytes in all. Keep this order the same as in Decode.
		/// </summary>
		protected override void Encode(ByteStreamWriter writer)
		{
			writer.Write4ByteInteger(_dispatchId);
			writer.Write4ByteInteger(_unitJobActionId);
			writer.Write4ByteInteger(_jobActionId);
		}

		protected override void Decode(ByteStreamReader reader)
		{
			_dispatchId = reader.Read4ByteInteger();
			_unitJobActionId = reader.Read4ByteInteger();
			_jobActionId = reader.Read4ByteInteger();
		}
	}
}
