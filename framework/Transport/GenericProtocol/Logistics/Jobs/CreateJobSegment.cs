using MelbeMex.Sys.IO;

namespace MelbeMex.Transport.GenericProtocol.Logistics.Jobs
{
	/// <summary>
	/// A job the MCC sends the terminal, with its legs and actions. OriginalDispatchId is the job it
	/// replaces (0 for none); AllocationId is acknowledged with a JobItemReceivedSegment.
	/// </summary>
	public class CreateJobSegment : JobSegmentLayer
	{
		private int _allocationId;
		private int _originalDispatchId;
		private IJob _job;

		public CreateJobSegment() : base((int)Commands.LogisticsSegmentTypes.CreateJob)
		{
		}

		public CreateJobSegment(SegmentLayer segment) : base(segment)
		{
			DecodeData();
		}

		public int AllocationId { get { return _allocationId; } set { _allocationId = value; } }
		public int OriginalDispatchId { get { return _originalDispatchId; } set { _originalDispatchId = value; } }
		public IJob Job { get { return _job; } set { _job = value; } }

		protected override void Encode(ByteStreamWriter writer)
		{
			writer.Write4ByteInteger(_allocationId);
			writer.Write4ByteInteger(_originalDispatchId);
			WriteJob(writer, _job);
		}

		protected override void Decode(ByteStreamReader reader)
		{
			_allocationId = reader.Read4ByteInteger();
			_originalDispatchId = reader.Read4ByteInteger();
			_job = ReadJob(reader);
		}
	}
}
