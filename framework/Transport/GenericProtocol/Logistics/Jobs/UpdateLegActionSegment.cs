using MelbeMex.Sys.IO;

namespace MelbeMex.Transport.GenericProtocol.Logistics.Jobs
{
	/// <summary>
	/// Sends the MCC a leg action the driver changed, and what was done in it if it is completed.
	/// </summary>
	public class UpdateLegActionSegment : JobSegmentLayer
	{
		private int _dispatchId;
		private ILegAction _legAction;
		private ICompetedAction _completedLegAction;
		private int _odometer;
		private int _totalFuel;

		public UpdateLegActionSegment() : base((int)Commands.LogisticsSegmentTypes.UpdateLegAction)
		{
		}

		/// <summary>
		/// Decodes the received segment at once, so the properties hold its values after
		/// construction.
		/// </summary>
		public UpdateLegActionSegment(SegmentLayer segment) : base(segment)
		{
			DecodeData();
		}

		public int DispatchId { get { return _dispatchId; } set { _dispatchId = value; } }
		public ILegAction LegAction { get { return _legAction; } set { _legAction = value; } }
		public ICompetedAction CompletedLegAction { get { return _completedLegAction; } set { _completedLegAction = value; } }
		public int Odometer { get { return _odometer; } set { _odometer = value; } }
		public int TotalFuel { get { return _totalFuel; } set { _totalFuel = value; } }

		/// <summary>
		/// The layout is the same as UnitCreateLegActionSegment's: dispatch id, action, completed
		/// action, odometer, fuel. Decode must keep this order.
		/// </summary>
		protected override void Encode(ByteStreamWriter writer)
		{
			writer.Write4ByteInteger(_dispatchId);
			WriteLegAction(writer, _legAction);
			WriteCompletedAction(writer, _completedLegAction);
			writer.Write4ByteInteger(_odometer);
			writer.Write4ByteInteger(_totalFuel);
		}

		protected override void Decode(ByteStreamReader reader)
		{
			_dispatchId = reader.Read4ByteInteger();
			_legAction = ReadLegAction(reader);
			_completedLegAction = ReadCompletedAction(reader);
			_odometer = reader.Read4ByteInteger();
			_totalFuel = reader.Read4ByteInteger();
		}
	}
}
