using MelbeMex.Sys.IO;

namespace MelbeMex.Transport.GenericProtocol.Logistics
{
	/// <summary>
	/// MCC to terminal: log the driver out. From Version 2 on it names the driver (DriverUserId);
	/// the terminal ignores it for another driver.
	/// </summary>
	public class SendForceLogoutSegment : SegmentLayer
	{
		private int _version;
		private int _driverUserId;

		public SendForceLogoutSegment()
			: base((int)Commands.LogisticsSegmentTypes.ForceLogout)
		{
		}

		public SendForceLogoutSegment(SegmentLayer segment)
			: base(segment)
		{
			DecodeData();
		}

		#region Properties

		public int Version
		{
			get { return _version; }
			set { _version = value; }
		}

		public int DriverUserId
		{
			get { return _driverUserId; }
			set { _driverUserId = value; }
		}

		#endregion

		protected override void Encode(ByteStreamWriter writer)
		{
			writer.Write4ByteInteger(_version);
			writer.Write4ByteInteger(_driverUserId);
		}

		protected override void Decode(ByteStreamReader reader)
		{
			_version = reader.Read4ByteInteger();
			_driverUserId = reader.Read4ByteInteger();
		}
	}
}
