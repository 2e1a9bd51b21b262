namespace MelbeMex.Sys.GPS
{
	/// <summary>
	/// Raised with each new position.
	/// </summary>
	public delegate void GPSValueChanged(IGPSProcessed sender, GPRMCPosition position);
}
