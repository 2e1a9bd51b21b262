namespace MelbeMex.Services.DownloadUpdates
{
	/// <summary>
	/// One downloaded segment of an update.
	/// </summary>
	public class SegmentData
	{
		private int _segmentNumber;
		private byte[] _data;

		public SegmentData(int segmentNumber, byte[] data)
		{
			_segmentNumber = segmentNumber;
			_data = data;
		}

		public int SegmentNumber
		{
			get { return _segmentNumber; }
		}

		public byte[] Data
		{
			get { return _data; }
		}
	}
}
