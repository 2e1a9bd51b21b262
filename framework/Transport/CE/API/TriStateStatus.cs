namespace MelbeMex.Transport.CE.API
{
	/// <summary>
	/// Three-state device status (disconnected, connected, active).
	/// </summary>
	public enum TriStateStatus
	{
		Disconnected,
		Connected,
		Active,
		/// <summary>Ignition on is the Active state.</summary>
		IGNITION_ON = Active
	}
}
