namespace MelbeMex.Transport.GenericProtocol.Logistics.Jobs
{
	/// <summary>
	/// A job action (an action of the job, not of one leg) the terminal creates.
	/// </summary>
	public class JobAction : IJobAction
	{
		private int _dispatchId;
		private int _jobActionId;
		private int _jobActionType;
		private ActionStatus _status;

		public int DispatchId { get { return _dispatchId; } set { _dispatchId = value; } }
		public int JobActionId { get { return _jobActionId; } set { _jobActionId = value; } }
		public int JobActionType { get { return _jobActionType; } set { _jobActionType = value; } }
		public ActionStatus Status { get { return _status; } set { _status = value; } }
	}
}
