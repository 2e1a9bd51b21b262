namespace MelbeMex.Transport.CE.Core.M16
{
	/// <summary>
	/// A driver's login state changed on the M16.
	/// </summary>
	public delegate void M16LoginStateChanged(int driverUserId, int pin, M16LoginType loginType);
}
