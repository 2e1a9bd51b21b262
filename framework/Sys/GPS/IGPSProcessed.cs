namespace MelbeMex.Sys.GPS
{
	/// <summary>
	/// The positions a GPS receiver has decoded: the latest one and an event for each new one.
	/// </summary>
	public interface IGPSProcessed
	{
		event GPSValueChanged GPRMCReceived;

		/// <summary>The latest position, null before the first.</summary>
		GPRMCPosition Position { get; }
	}
}
