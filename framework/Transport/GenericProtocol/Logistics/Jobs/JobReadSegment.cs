using MelbeMex.Sys.IO;

namespace MelbeMex.Transport.GenericProtocol.Logistics.Jobs
{
	/// <summary>
	/// Tells the MCC that the driver has read a job.
	/// </summary>
	public class JobReadSegment : SegmentLayer
	{
		private int _jobDispatchId;

		public JobReadSegment() : base((int)Commands.LogisticsSegmentTypes.JobRead)
		{
		}

		/// <summary>
		/// Decodes the received body at once, so JobDispatchId is set when the constructor returns.
		/// </summary>
		public JobReadSegment(SegmentLayer segment) : base(segment)
		{
			DecodeData();
		}

		public int JobDispatchId { get { return _jobDispatchId; } set { _jobDispatchId = value; } }

		protected override void Encode(ByteStreamWriter writer)
		{
			writer.Write4ByteInteger(_jobDispatchId);
		}

		protected override void Decode(ByteStreamReader reader)
		{
			_jobDispatchId = reader.Read4ByteInteger();
		}
	}
}
