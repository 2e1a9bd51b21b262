using MelbeMex.Transport.CE.API;

namespace MelbeMex.Services.DownloadUpdates
{
	/// <summary>
	/// Downloads one kind of software update from the back office, segment by segment.
	/// </summary>
	public interface IDownloadUpdateProvider : IProvider
	{
		event DownloadProgress OnDownloadProgress;
		event UpdateReady OnUpdateReady;

		void NewUpdateToDownload(int major, int minor, int segmentCount, uint checksum);
		void RequestNextSegment();
		void RequestSegmentFailed();
		void SegmentsDownloaded(int major, int minor, int segmentCount, params SegmentData[] segments);

		/// <summary>
		/// Called as (checksum, totalBytes, segmentCount) by LogisticsDataHandler and as
		/// (checksum, newChecksum, length) by LogisticsDataHandlerProtocol2.
		/// </summary>
		void VerifyDownload(uint checksum, uint totalBytes, int segmentCount);
	}
}
