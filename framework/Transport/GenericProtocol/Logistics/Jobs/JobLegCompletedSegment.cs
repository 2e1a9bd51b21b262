using System.Collections.Generic;
using MelbeMex.Sys.IO;

namespace MelbeMex.Transport.GenericProtocol.Logistics.Jobs
{
	/// <summary>
	/// Tells the MCC that a leg is completed, with what was done in each of its actions.
	/// </summary>
	public class JobLegCompletedSegment : JobSegmentLayer
	{
		private int _jobDispatchId;
		private int _legId;
		private LegTypes _legType;
		private List<ICompetedAction> _completedActions;
		private int _odometer;
		private int _totalFuel;

		public JobLegCompletedSegment() : base((int)Commands.LogisticsSegmentTypes.JobLegCompleted)
		{
		}

		/// <summary>
		/// Decodes at once; the completed actions come back as a new list, and its entries may be
		/// null.
		/// </summary>
		public JobLegCompletedSegment(SegmentLayer segment) : base(segment)
		{
			DecodeData();
		}

		public int JobDispatchId { get { return _jobDispatchId; } set { _jobDispatchId = value; } }
		public int LegId { get { return _legId; } set { _legId = value; } }
		public LegTypes LegType { get { return _legType; } set { _legType = value; } }
		/// <summary>
		/// Set this before encoding: the default constructor leaves the list null, and
		/// WriteCompletedActions reads its Count. Null entries are allowed.
		/// </summary>
		public List<ICompetedAction> CompletedActions { get { return _completedActions; } set { _completedActions = value; } }
		public int Odometer { get { return _odometer; } set { _odometer = value; } }
		public int TotalFuel { get { return _totalFuel; } set { _totalFuel = value; } }

		protected override void Encode(ByteStreamWriter writer)
		{
			writer.Write4ByteInteger(_jobDispatchId);
			writer.Write4ByteInteger(_legId);
			// LegType goes as a single byte, so its value must stay within 0..255.
			writer.WriteByte((byte)_legType);
			WriteCompletedActions(writer, _completedActions);
			writer.Write4ByteInteger(_odometer);
			writer.Write4ByteInteger(_totalFuel);
		}

		protected override void Decode(ByteStreamReader reader)
		{
			_jobDispatchId = reader.Read4ByteInteger();
			_legId = reader.Read4ByteInteger();
			_legType = (LegTypes)reader.ReadByte();
			_completedActions = ReadCompletedActions(reader);
			_odometer = reader.Read4ByteInteger();
			_totalFuel = reader.Read4ByteInteger();
		}
	}
}
