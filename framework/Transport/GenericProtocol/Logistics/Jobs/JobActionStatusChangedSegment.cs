using MelbeMex.Sys.IO;

namespace MelbeMex.Transport.GenericProtocol.Logistics.Jobs
{
	/// <summary>
	/// Tells the MCC the new status of a job action.
	/// </summary>
	public class JobActionStatusChangedSegment : SegmentLayer
	{
		private int _jobDispatchId;
		private int _actionId;
		private int _actionType;
		private ActionStatus _actionStatus;

		public JobActionStatusChangedSegment() : base((int)Commands.LogisticsSegmentTypes.JobActionStatusChanged)
		{
		}

		public JobActionStatusChangedSegment(SegmentLayer segment) : base(segment)
		{
			DecodeData();
		}

		public int JobDispatchId { get { return _jobDispatchId; } set { _jobDispatchId = value; } }
		public int ActionId { get { return _actionId; } set { _actionId = value; } }
		public int ActionType { get { return _actionType; } set { _actionType = value; } }
		public ActionStatus ActionStatus { get { return _actionStatus; } set { _actionStatus = value; } }

		protected override void Encode(ByteStreamWriter writer)
		{
			writer.Write4ByteInteger(_jobDispatchId);
			writer.Write4ByteInteger(_actionId);
			// Four bytes here, where ActionStatusChangedSegment sends a leg action type as one
			// byte.
			writer.Write4ByteInteger(_actionType);
			writer.WriteByte((byte)_actionStatus);
		}

		protected override void Decode(ByteStreamReader reader)
		{
			_jobDispatchId = reader.Read4ByteInteger();
			_actionId = reader.Read4ByteInteger();
			_actionType = reader.Read4ByteInteger();
			_actionStatus = (ActionStatus)reader.ReadByte();
		}
	}
}
