using MelbeMex.Sys.IO;

namespace MelbeMex.Transport.GenericProtocol.Downloads
{
	/// <summary>
	/// Terminal to MCC: asks for one numbered segment of a download.
	/// </summary>
	public class RequestDownloadSegment : SegmentLayer
	{
		private DownloadTypes _downloadType;
		private int _fleet;
		private int _vehicle;
		private int _segmentNumber;

		public RequestDownloadSegment()
			: base((int)Logistics.Commands.DownloadSegmentTypes.RequestDownloadSegment)
		{
		}

		/// <summary>
		/// Reads the fields from the received segment at once.
		/// </summary>
		public RequestDownloadSegment(SegmentLayer segment)
			: base(segment)
		{
			DecodeData();
		}

		#region Properties

		public DownloadTypes DownloadType
		{
			get { return _downloadType; }
			set { _downloadType = value; }
		}

		public int Fleet
		{
			get { return _fleet; }
			set { _fleet = value; }
		}

		public int Vehicle
		{
			get { return _vehicle; }
			set { _vehicle = value; }
		}

		public int SegmentNumber
		{
			get { return _segmentNumber; }
			set { _segmentNumber = value; }
		}

		#endregion

		/// <summary>
		/// 13 bytes: type 1, fleet 4, vehicle 4, segment number 4. This is the
		/// RequestDownloadHeader layout plus the number, in the same order on both sides.
		/// </summary>
		protected override void Encode(ByteStreamWriter writer)
		{
			writer.WriteByte((byte)_downloadType);
			writer.Write4ByteInteger(_fleet);
			writer.Write4ByteInteger(_vehicle);
			writer.Write4ByteInteger(_segmentNumber);
		}

		protected override void Decode(ByteStreamReader reader)
		{
			// A type byte outside DownloadTypes is kept, not rejected.
			_downloadType = (DownloadTypes)reader.ReadByte();
			_fleet = reader.Read4ByteInteger();
			_vehicle = reader.Read4ByteInteger();
			_segmentNumber = reader.Read4ByteInteger();
		}
	}
}
