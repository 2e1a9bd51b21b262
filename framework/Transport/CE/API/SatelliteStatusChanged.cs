namespace MelbeMex.Transport.CE.API
{
	/// <summary>
	/// The satellite modem state changed.
	/// </summary>
	public delegate void SatelliteStatusChanged(TriStateStatus satellite);
}
