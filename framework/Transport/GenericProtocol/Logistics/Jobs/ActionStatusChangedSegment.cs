using MelbeMex.Sys.IO;

namespace MelbeMex.Transport.GenericProtocol.Logistics.Jobs
{
	/// <summary>
	/// Tells the MCC the new status of a leg action.
	/// </summary>
	public class ActionStatusChangedSegment : SegmentLayer
	{
		private int _jobDispatchId;
		private int _legId;
		private int _actionId;
		/// <summary>
		/// The leg action type and status go on the wire as one byte each, so their enum values
		/// must fit in a byte.
		/// </summary>
		private LegActionTypes _actionType;
		private ActionStatus _actionStatus;

		public ActionStatusChangedSegment() : base((int)Commands.LogisticsSegmentTypes.ActionStatusChanged)
		{
		}

		public ActionStatusChangedSegment(SegmentLayer segment) : base(segment)
		{
			DecodeData();
		}

		public int JobDispatchId { get { return _jobDispatchId; } set { _jobDispatchId = value; } }
		public int LegId { get { return _legId; } set { _legId = value; } }
		public int ActionId { get { return _actionId; } set { _actionId = value; } }
		public LegActionTypes ActionType { get { return _actionType; } set { _actionType = value; } }
		public ActionStatus ActionStatus { get { return _actionStatus; } set { _actionStatus = value; } }

		/// <summary>
		/// The ids name the job, then the leg, then the action. Decode must read them in the same
		/// order.
		/// </summary>
		protected override void Encode(ByteStreamWriter writer)
		{
			writer.Write4ByteInteger(_jobDispatchId);
			writer.Write4ByteInteger(_legId);
			writer.Write4ByteInteger(_actionId);
			writer.WriteByte((byte)_actionType);
			writer.WriteByte((byte)_actionStatus);
		}

		protected override void Decode(ByteStreamReader reader)
		{
			_jobDispatchId = reader.Read4ByteInteger();
			_legId = reader.Read4ByteInteger();
			_actionId = reader.Read4ByteInteger();
			_actionType = (LegActionTypes)reader.ReadByte();
			_actionStatus = (ActionStatus)reader.ReadByte();
		}
	}
}
