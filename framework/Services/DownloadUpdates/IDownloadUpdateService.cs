using MelbeMex.Sys.Services;

namespace MelbeMex.Services.DownloadUpdates
{
	/// <summary>
	/// Service holding the software update download providers ("WinCE", "NEC", "ShellConfig").
	/// </summary>
	public interface IDownloadUpdateService : IService
	{
		IDownloadUpdateProvider this[string providerName] { get; }
	}
}
