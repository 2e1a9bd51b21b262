using MelbeMex.Sys.IO;

namespace MelbeMex.Transport.GenericProtocol.Logistics.Jobs
{
	/// <summary>
	/// Tells the MCC the new status of a job.
	/// </summary>
	public class JobStatusChangedSegment : SegmentLayer
	{
		private int _jobDispatchId;
		private JobStatus _status;

		public JobStatusChangedSegment() : base((int)Commands.LogisticsSegmentTypes.JobStatusChanged)
		{
		}

		public JobStatusChangedSegment(SegmentLayer segment) : base(segment)
		{
			DecodeData();
		}

		public int JobDispatchId { get { return _jobDispatchId; } set { _jobDispatchId = value; } }
		public JobStatus Status { get { return _status; } set { _status = value; } }

		/// <summary>
		/// The body is 5 bytes: the 4-byte dispatch id, then the status as one byte; Decode reads
		/// them in this order.
		/// </summary>
		protected override void Encode(ByteStreamWriter writer)
		{
			writer.Write4ByteInteger(_jobDispatchId);
			writer.WriteByte((byte)_status);
		}

		protected override void Decode(ByteStreamReader reader)
		{
			_jobDispatchId = reader.Read4ByteInteger();
			_status = (JobStatus)reader.ReadByte();
		}
	}
}
