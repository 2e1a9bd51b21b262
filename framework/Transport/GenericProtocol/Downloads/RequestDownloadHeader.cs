using MelbeMex.Sys.IO;

namespace MelbeMex.Transport.GenericProtocol.Downloads
{
	/// <summary>
	/// Terminal to MCC: asks for the header (version, segment count, checksum) of the newest
	/// download of one type.
	/// </summary>
	public class RequestDownloadHeader : SegmentLayer
	{
		private DownloadTypes _downloadType;
		private int _fleet;
		private int _vehicle;

		/// <summary>
		/// Empty request, to be filled in and sent.
		/// </summary>
		public RequestDownloadHeader()
			: base((int)Logistics.Commands.DownloadSegmentTypes.RequestDownloadHeader)
		{
		}

		/// <summary>
		/// Reads the fields from the received segment at once.
		/// </summary>
		public RequestDownloadHeader(SegmentLayer segment)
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

		#endregion

		/// <summary>
		/// The payload is 9 bytes (type 1, fleet 4, vehicle 4), and Decode must read them in this
		/// order.
		/// </summary>
		protected override void Encode(ByteStreamWriter writer)
		{
			writer.WriteByte((byte)_downloadType);
			writer.Write4ByteInteger(_fleet);
			writer.Write4ByteInteger(_vehicle);
		}

		protected override void Decode(ByteStreamReader reader)
		{
			// A byte outside DownloadTypes is kept as it is, not rejected.
			_downloadType = (DownloadTypes)reader.ReadByte();
			_fleet = reader.Read4ByteInteger();
			_vehicle = reader.Read4ByteInteger();
		}
	}
}
