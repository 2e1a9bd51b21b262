using MelbeMex.Sys.IO;

namespace MelbeMex.Transport.GenericProtocol.Logistics.Jobs
{
	/// <summary>
	/// Tells the MCC the new status of a leg.
	/// </summary>
	public class LegStatusChangedSegment : SegmentLayer
	{
		private int _jobDispatchId;
		private int _legId;
		private LegStatus _status;

		public LegStatusChangedSegment() : base((int)Commands.LogisticsSegmentTypes.LegStatusChanged)
		{
		}

		public LegStatusChangedSegment(SegmentLayer segment) : base(segment)
		{
			DecodeData();
		}

		public int JobDispatchId { get { return _jobDispatchId; } set { _jobDispatchId = value; } }
		public int LegId { get { return _legId; } set { _legId = value; } }
		public LegStatus Status { get { return _status; } set { _status = value; } }

		/// <summary>
		/// The body is 9 bytes: dispatch id and leg id, 4 bytes each, then the status as one byte;
		/// Decode must keep this order.
		/// </summary>
		protected override void Encode(ByteStreamWriter writer)
		{
			writer.Write4ByteInteger(_jobDispatchId);
			writer.Write4ByteInteger(_legId);
			writer.WriteByte((byte)_status);
		}

		protected override void Decode(ByteStreamReader reader)
		{
			_jobDispatchId = reader.Read4ByteInteger();
			_legId = reader.Read4ByteInteger();
			_status = (LegStatus)reader.ReadByte();
		}
	}
}
