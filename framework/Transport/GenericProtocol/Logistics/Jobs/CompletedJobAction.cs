namespace MelbeMex.Transport.GenericProtocol.Logistics.Jobs
{
	/// <summary>
	/// What the terminal reports of a completed job action.
	/// </summary>
	public class CompletedJobAction : ICompletedJobAction
	{
		private int _jobActionId;

		public int JobActionId { get { return _jobActionId; } set { _jobActionId = value; } }
	}
}
