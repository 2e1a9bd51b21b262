using MelbeMex.Sys.IO;

namespace MelbeMex.Transport.GenericProtocol.Logistics.Jobs
{
	/// <summary>
	/// Tells the MCC that a job alert (an e-mail flag of a leg) was raised on the terminal.
	/// </summary>
	public class JobAlertSegment : SegmentLayer
	{
		private EMailFlag _emailFlag;
		private int _jobDispatchId;
		private int _legId;
		private LegTypes _legType;

		public JobAlertSegment() : base((int)Commands.LogisticsSegmentTypes.JobAlert)
		{
		}

		public JobAlertSegment(SegmentLayer segment) : base(segment)
		{
			DecodeData();
		}

		public EMailFlag EmailFlag { get { return _emailFlag; } set { _emailFlag = value; } }
		public int JobDispatchId { get { return _jobDispatchId; } set { _jobDispatchId = value; } }
		public int LegId { get { return _legId; } set { _legId = value; } }
		public LegTypes LegType { get { return _legType; } set { _legType = value; } }

		protected override void Encode(ByteStreamWriter writer)
		{
			// The flag is one byte ahead of the ids. A job alert names a single flag, not a set.
			writer.WriteByte((byte)_emailFlag);
			writer.Write4ByteInteger(_jobDispatchId);
			writer.Write4ByteInteger(_legId);
			writer.WriteByte((byte)_legType);
		}

		protected override void Decode(ByteStreamReader reader)
		{
			_emailFlag = (EMailFlag)reader.ReadByte();
			_jobDispatchId = reader.Read4ByteInteger();
			_legId = reader.Read4ByteInteger();
			_legType = (LegTypes)reader.ReadByte();
		}
	}
}
