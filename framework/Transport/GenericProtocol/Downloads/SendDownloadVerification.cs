using MelbeMex.Sys.IO;

namespace MelbeMex.Transport.GenericProtocol.Downloads
{
	/// <summary>
	/// MCC to terminal: the checksum and total size a download must match; ForceUpdate logs the
	/// driver out so the update can be installed.
	/// </summary>
	public class SendDownloadVerification : SegmentLayer
	{
		private DownloadTypes _downloadType;
		/// <summary>
		/// Checksum and total size are unsigned and go out as 4-byte unsigned values.
		/// </summary>
		private uint _checksum;
		private uint _totalBytes;
		private int _segmentCount;
		private bool _forceUpdate;

		public SendDownloadVerification()
			: base((int)Logistics.Commands.DownloadSegmentTypes.SendDownloadVerify)
		{
		}

		public SendDownloadVerification(SegmentLayer segment)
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

		public uint Checksum
		{
			get { return _checksum; }
			set { _checksum = value; }
		}

		public uint TotalBytes
		{
			get { return _totalBytes; }
			set { _totalBytes = value; }
		}

		public int SegmentCount
		{
			get { return _segmentCount; }
			set { _segmentCount = value; }
		}

		public bool ForceUpdate
		{
			get { return _forceUpdate; }
			set { _forceUpdate = value; }
		}

		#endregion

		/// <summary>
		/// 13 fixed bytes (type 1, checksum 4, total bytes 4, segment count 4), then the
		/// ForceUpdate flag through WriteBool. Unlike SendDownloadHeader, the checksum comes before
		/// the count.
		/// </summary>
		protected override void Encode(ByteStreamWriter writer)
		{
			writer.WriteByte((byte)_downloadType);
			writer.Write4ByteUnsignedInteger(_checksum);
			writer.Write4ByteUnsignedInteger(_totalBytes);
			writer.Write4ByteInteger(_segmentCount);
			WriteBool(writer, _forceUpdate);
		}

		protected override void Decode(ByteStreamReader reader)
		{
			_downloadType = (DownloadTypes)reader.ReadByte();
			_checksum = reader.Read4ByteUInteger();
			_totalBytes = reader.Read4ByteUInteger();
			_segmentCount = reader.Read4ByteInteger();
			_forceUpdate = ReadBool(reader);
		}
	}
}
