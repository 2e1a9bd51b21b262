namespace MelbeMex.Transport.CE.Core.M16
{
	/// <summary>
	/// Whether the unit is on the back office's watch list.
	/// </summary>
	public enum WatchListStatus
	{
		Off,
		On
	}
}
