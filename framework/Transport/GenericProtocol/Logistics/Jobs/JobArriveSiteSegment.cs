using MelbeMex.Sys.IO;

namespace MelbeMex.Transport.GenericProtocol.Logistics.Jobs
{
	/// <summary>
	/// Tells the MCC that the vehicle arrived at, departed from, was delayed at or phoned from the site of
	/// a leg.
	/// </summary>
	public class JobArriveSiteSegment : SegmentLayer
	{
		private ArriveTypes _arriveType;
		private int _jobDispatchId;
		private int _legId;
		private LegTypes _legType;
		private int _odometer;
		private int _totalFuel;

		public JobArriveSiteSegment() : base((int)Commands.LogisticsSegmentTypes.JobArriveSite)
		{
		}

		public JobArriveSiteSegment(SegmentLayer segment) : base(segment)
		{
			DecodeData();
		}

		public ArriveTypes ArriveType { get { return _arriveType; } set { _arriveType = value; } }
		public int JobDispatchId { get { return _jobDispatchId; } set { _jobDispatchId = value; } }
		public int LegId { get { return _legId; } set { _legId = value; } }
		public LegTypes LegType { get { return _legType; } set { _legType = value; } }
		public int Odometer { get { return _odometer; } set { _odometer = value; } }
		public int TotalFuel { get { return _totalFuel; } set { _totalFuel = value; } }

		protected override void Encode(ByteStreamWriter writer)
		{
			// The arrive type and leg type take one byte each, and the other four fields four
			// bytes each: 18 bytes in all.
			writer.WriteByte((byte)_arriveType);
			writer.Write4ByteInteger(_jobDispatchId);
			writer.Write4ByteInteger(_legId);
			writer.WriteByte((byte)_legType);
			writer.Write4ByteInteger(_odometer);
			writer.Write4ByteInteger(_totalFuel);
		}

		/// <summary>
		/// Must read in the Encode order. A mismatch shifts every later field.
		/// </summary>
		protected override void Decode(ByteStreamReader reader)
		{
			_arriveType = (ArriveTypes)reader.ReadByte();
			_jobDispatchId = reader.Read4ByteInteger();
			_legId = reader.Read4ByteInteger();
			_legType = (LegTypes)reader.ReadByte();
			_odometer = reader.Read4ByteInteger();
			_totalFuel = reader.Read4ByteInteger();
		}
	}
}
