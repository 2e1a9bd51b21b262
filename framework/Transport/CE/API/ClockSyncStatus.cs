namespace MelbeMex.Transport.CE.API
{
	/// <summary>
	/// Whether the clock has been synchronised.
	/// </summary>
	public enum ClockSyncStatus
	{
		NotSynced,
		Synced
	}
}
