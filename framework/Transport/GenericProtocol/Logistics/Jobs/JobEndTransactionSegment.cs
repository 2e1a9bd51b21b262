using MelbeMex.Sys.IO;

namespace MelbeMex.Transport.GenericProtocol.Logistics.Jobs
{
	/// <summary>
	/// Ends a group of job changes sent to the MCC for one job.
	/// </summary>
	public class JobEndTransactionSegment : SegmentLayer
	{
		private int _dispatchId;

		public JobEndTransactionSegment() : base((int)Commands.LogisticsSegmentTypes.JobEndTransaction)
		{
		}

		public JobEndTransactionSegment(SegmentLayer segment) : base(segment)
		{
			DecodeData();
		}

		public int DispatchId { get { return _dispatchId; } set { _dispatchId = value; } }

		protected override void Encode(ByteStreamWriter writer)
		{
			writer.Write4ByteInteger(_dispatchId);
		}

		protected override void Decode(ByteStreamReader reader)
		{
			_dispatchId = reader.Read4ByteInteger();
		}
	}
}
