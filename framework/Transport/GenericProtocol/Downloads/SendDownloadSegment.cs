using MelbeMex.Sys.IO;

namespace MelbeMex.Transport.GenericProtocol.Downloads
{
	/// <summary>
	/// MCC to terminal: one numbered segment of a download and its bytes.
	/// </summary>
	public class SendDownloadSegment : SegmentLayer
	{
		private DownloadTypes _downloadType;
		private int _major;
		private int _minor;
		private int _segmentCount;
		private int _segmentNumber;
		private byte[] _segmentData;

		public SendDownloadSegment()
			: base((int)Logistics.Commands.DownloadSegmentTypes.SendDownloadSegment)
		{
		}

		public SendDownloadSegment(SegmentLayer segment)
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

		public int Major
		{
			get { return _major; }
			set { _major = value; }
		}

		public int Minor
		{
			get { return _minor; }
			set { _minor = value; }
		}

		public int SegmentCount
		{
			get { return _segmentCount; }
			set { _segmentCount = value; }
		}

		public int SegmentNumber
		{
			get { return _segmentNumber; }
			set { _segmentNumber = value; }
		}

		public byte[] SegmentData
		{
			get { return _segmentData; }
			set { _segmentData = value; }
		}

		#endregion

		/// <summary>
		/// A fixed 17-byte head (type, major, minor, segment count, segment number) that repeats
		/// the version and count of SendDownloadHeader, then the data.
		/// </summary>
		protected override void Encode(ByteStreamWriter writer)
		{
			writer.WriteByte((byte)_downloadType);
			writer.Write4ByteInteger(_major);
			writer.Write4ByteInteger(_minor);
			writer.Write4ByteInteger(_segmentCount);
			writer.Write4ByteInteger(_segmentNumber);
			// Written with the base's WriteBytes, so Decode must read it with ReadBytes, and it
			// must stay last.
			WriteBytes(writer, _segmentData);
		}

		protected override void Decode(ByteStreamReader reader)
		{
			_downloadType = (DownloadTypes)reader.ReadByte();
			_major = reader.Read4ByteInteger();
			_minor = reader.Read4ByteInteger();
			_segmentCount = reader.Read4ByteInteger();
			_segmentNumber = reader.Read4ByteInteger();
			_segmentData = ReadBytes(reader);
		}
	}
}
