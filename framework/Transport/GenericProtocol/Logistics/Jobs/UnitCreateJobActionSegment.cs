using MelbeMex.Sys.IO;

namespace MelbeMex.Transport.GenericProtocol.Logistics.Jobs
{
	/// <summary>
	/// Sends the MCC a job action the driver created on the terminal, and its completion if it is
	/// completed.
	/// </summary>
	public class UnitCreateJobActionSegment : JobSegmentLayer
	{
		private IJobAction _jobAction;
		private ICompletedJobAction _completedJobAction;
		private int _odometer;
		private int _totalFuel;

		public UnitCreateJobActionSegment() : base((int)Commands.LogisticsSegmentTypes.UnitCreateJobAction)
		{
		}

		/// <summary>
		/// Decodes the received segment at once, so the properties hold its values after
		/// construction.
		/// </summary>
		public UnitCreateJobActionSegment(SegmentLayer segment) : base(segment)
		{
			DecodeData();
		}

		public IJobAction JobAction { get { return _jobAction; } set { _jobAction = value; } }
		public ICompletedJobAction CompletedJobAction { get { return _completedJobAction; } set { _completedJobAction = value; } }
		public int Odometer { get { return _odometer; } set { _odometer = value; } }
		public int TotalFuel { get { return _totalFuel; } set { _totalFuel = value; } }

		/// <summary>
		/// The job action helpers decide how many bytes come first. Odometer and fuel follow them,
		/// so Decode must read in this same order.
		/// </summary>
		protected override void Encode(ByteStreamWriter writer)
		{
			WriteJobAction(writer, _jobAction);
			WriteCompletedJobAction(writer, _completedJobAction);
			writer.Write4ByteInteger(_odometer);
			writer.Write4ByteInteger(_totalFuel);
		}

		protected override void Decode(ByteStreamReader reader)
		{
			_jobAction = ReadJobAction(reader);
			_completedJobAction = ReadCompletedJobAction(reader);
			_odometer = reader.Read4ByteInteger();
			_totalFuel = reader.Read4ByteInteger();
		}
	}
}
