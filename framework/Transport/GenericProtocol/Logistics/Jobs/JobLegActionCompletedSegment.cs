using MelbeMex.Sys.IO;

namespace MelbeMex.Transport.GenericProtocol.Logistics.Jobs
{
	/// <summary>
	/// Tells the MCC that one action of a leg is completed, with what was done.
	/// </summary>
	public class JobLegActionCompletedSegment : JobSegmentLayer
	{
		private int _jobDispatchId;
		private int _legId;
		private ICompetedAction _completedAction;
		private int _odometer;
		private int _totalFuel;

		public JobLegActionCompletedSegment() : base((int)Commands.LogisticsSegmentTypes.JobLegActionCompleted)
		{
		}

		public JobLegActionCompletedSegment(SegmentLayer segment) : base(segment)
		{
			DecodeData();
		}

		public int JobDispatchId { get { return _jobDispatchId; } set { _jobDispatchId = value; } }
		public int LegId { get { return _legId; } set { _legId = value; } }
		/// <summary>
		/// May be null for an action not completed; it then goes as a single false flag byte.
		/// </summary>
		public ICompetedAction CompletedAction { get { return _completedAction; } set { _completedAction = value; } }
		public int Odometer { get { return _odometer; } set { _odometer = value; } }
		public int TotalFuel { get { return _totalFuel; } set { _totalFuel = value; } }

		protected override void Encode(ByteStreamWriter writer)
		{
			writer.Write4ByteInteger(_jobDispatchId);
			writer.Write4ByteInteger(_legId);
			// The completed action has a variable length (a flag byte, then type-dependent
			// fields), so odometer and fuel land after it and Decode must read the action fully
			// first.
			WriteCompletedAction(writer, _completedAction);
			writer.Write4ByteInteger(_odometer);
			writer.Write4ByteInteger(_totalFuel);
		}

		protected override void Decode(ByteStreamReader reader)
		{
			_jobDispatchId = reader.Read4ByteInteger();
			_legId = reader.Read4ByteInteger();
			_completedAction = ReadCompletedAction(reader);
			_odometer = reader.Read4ByteInteger();
			_totalFuel = reader.Read4ByteInteger();
		}
	}
}
