namespace MelbeMex.Transport.GenericProtocol.Logistics.Jobs
{
	/// <summary>
	/// What the driver reports at the site of a leg.
	/// </summary>
	public enum ArriveTypes
	{
		Arrived = 0,
		Departed = 1,
		Delayed = 2,
		Phone = 3
	}
}
