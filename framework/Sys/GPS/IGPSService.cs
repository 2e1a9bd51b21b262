using MelbeMex.Sys.Services;

namespace MelbeMex.Sys.GPS
{
	/// <summary>
	/// The GPS receiver (service "GPS").
	/// </summary>
	public interface IGPSService : IService
	{
		IGPSProcessed Processed { get; }
	}
}
