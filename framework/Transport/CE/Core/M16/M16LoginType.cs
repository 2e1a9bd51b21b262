namespace MelbeMex.Transport.CE.Core.M16
{
	/// <summary>
	/// Login state the M16 reports: Unknown (a driver logged in on the modem, log in on the MCC),
	/// Removed (the driver logged in to another vehicle).
	/// </summary>
	public enum M16LoginType
	{
		Unknown,
		Removed
	}
}
