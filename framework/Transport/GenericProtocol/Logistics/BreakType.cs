namespace MelbeMex.Transport.GenericProtocol.Logistics
{
	/// <summary>
	/// The kind of a driver break.
	/// </summary>
	public enum BreakType
	{
		Lunch = 0,
		NonDrivingWork = 1
	}
}
