using MelbeMex.Sys.IO;

namespace MelbeMex.Transport.GenericProtocol.Logistics.Jobs.History
{
	/// <summary>
	/// The MCC answers a detailed job history request with the job in full: its legs, actions and what was
	/// done in them.
	/// </summary>
	public class SendJobHistoryDetailedSegment : JobSegmentLayer
	{
		private IJob _job;

		public SendJobHistoryDetailedSegment() : base((int)Commands.LogisticsSegmentTypes.SendDetailedJobHistory)
		{
		}

		public SendJobHistoryDetailedSegment(SegmentLayer segment) : base(segment)
		{
			DecodeData();
		}

		public IJob Job { get { return _job; } set { _job = value; } }

		protected override void Encode(ByteStreamWriter writer)
		{
			WriteJob(writer, _job);
		}

		protected override void Decode(ByteStreamReader reader)
		{
			_job = ReadJob(reader);
		}
	}
}
