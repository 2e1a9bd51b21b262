namespace MelbeMex.Services.DownloadUpdates
{
	/// <summary>
	/// A provider downloaded a segment.
	/// </summary>
	public delegate void DownloadProgress(string name, int segmentNumber, int totalSegments);
}
