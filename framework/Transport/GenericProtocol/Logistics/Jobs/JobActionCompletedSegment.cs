using MelbeMex.Sys.IO;

namespace MelbeMex.Transport.GenericProtocol.Logistics.Jobs
{
	/// <summary>
	/// Tells the MCC that a job action is completed.
	/// </summary>
	public class JobActionCompletedSegment : JobSegmentLayer
	{
		private int _jobDispatchId;
		private ICompletedJobAction _completedAction;
		private int _odometer;
		private int _totalFuel;

		public JobActionCompletedSegment() : base((int)Commands.LogisticsSegmentTypes.JobActionCompleted)
		{
		}

		public JobActionCompletedSegment(SegmentLayer segment) : base(segment)
		{
			DecodeData();
		}

		public int JobDispatchId { get { return _jobDispatchId; } set { _jobDispatchId = value; } }
		public ICompletedJobAction CompletedAction { get { return _completedAction; } set { _completedAction = value; } }
		public int Odometer { get { return _odometer; } set { _odometer = value; } }
		public int TotalFuel { get { return _totalFuel; } set { _totalFuel = value; } }

		protected override void Encode(ByteStreamWriter writer)
		{
			writer.Write4ByteInteger(_jobDispatchId);
			// Decode reads the action back with ReadCompletedJobAction at the same point in the
			// stream.
			WriteCompletedJobAction(writer, _completedAction);
			// The odometer and fuel total follow the action, as in the other terminal reports.
			writer.Write4ByteInteger(_odometer);
			writer.Write4ByteInteger(_totalFuel);
		}

		protected override void Decode(ByteStreamReader reader)
		{
			_jobDispatchId = reader.Read4ByteInteger();
			_completedAction = ReadCompletedJobAction(reader);
			_odometer = reader.Read4ByteInteger();
			_totalFuel = reader.Read4ByteInteger();
		}
	}
}
