namespace MelbeMex.Transport.GenericProtocol.Logistics.Jobs
{
	/// <summary>
	/// The status of a leg action or job action.
	/// </summary>
	public enum ActionStatus
	{
		Normal = 0,
		Started = 1,
		Completed = 2,
		Cancelled = 3
	}
}
