namespace MelbeMex.Transport.GenericProtocol.Logistics.Jobs
{
	/// <summary>
	/// The status of a leg.
	/// </summary>
	public enum LegStatus
	{
		Normal = 0,
		Arrived = 1,
		Completed = 2,
		Cancelled = 3
	}
}
