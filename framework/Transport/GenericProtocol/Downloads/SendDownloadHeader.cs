using MelbeMex.Sys.IO;

namespace MelbeMex.Transport.GenericProtocol.Downloads
{
	/// <summary>
	/// MCC to terminal: the version, segment count and checksum of a download that is ready.
	/// </summary>
	public class SendDownloadHeader : SegmentLayer
	{
		private DownloadTypes _downloadType;
		private int _major;
		private int _minor;
		private int _segmentCount;
		/// <summary>
		/// Unsigned, so a checksum above int.MaxValue keeps its value at both ends.
		/// </summary>
		private uint _checksum;

		public SendDownloadHeader()
			: base((int)Logistics.Commands.DownloadSegmentTypes.SendDownloadHeader)
		{
		}

		public SendDownloadHeader(SegmentLayer segment)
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

		public uint Checksum
		{
			get { return _checksum; }
			set { _checksum = value; }
		}

		#endregion

		/// <summary>
		/// 17 bytes: type 1, major 4, minor 4, segment count 4, checksum 4. Decode reads them back
		/// in the same order.
		/// </summary>
		protected override void Encode(ByteStreamWriter writer)
		{
			writer.WriteByte((byte)_downloadType);
			writer.Write4ByteInteger(_major);
			writer.Write4ByteInteger(_minor);
			writer.Write4ByteInteger(_segmentCount);
			writer.Write4ByteUnsignedInteger(_checksum);
		}

		protected override void Decode(ByteStreamReader reader)
		{
			// The type byte is not checked against DownloadTypes.
			_downloadType = (DownloadTypes)reader.ReadByte();
			_major = reader.Read4ByteInteger();
			_minor = reader.Read4ByteInteger();
			_segmentCount = reader.Read4ByteInteger();
			_checksum = reader.Read4ByteUInteger();
		}
	}
}
