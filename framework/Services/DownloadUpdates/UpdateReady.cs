namespace MelbeMex.Services.DownloadUpdates
{
	/// <summary>
	/// A provider has a complete update to install.
	/// </summary>
	public delegate void UpdateReady(string name, bool forceUpdate);
}
