namespace MelbeMex.Transport.GenericProtocol.Logistics.Jobs
{
	/// <summary>
	/// What was done in a job action.
	/// </summary>
	public interface ICompletedJobAction
	{
		int JobActionId { get; }
	}
}
