using MelbeMex.Sys.IO;

namespace MelbeMex.Transport.GenericProtocol.Logistics
{
	/// <summary>
	/// MCC to terminal: the answer to a login. On LoggedIn it carries the driver, the vehicle and
	/// load type, the versions the unit should run and the web service as "user:password@url".
	/// </summary>
	public class SendLoginResponseSegment : SegmentLayer
	{
		private SendLoginResponseSegment.ELoginResult _loginResult;
		private int _driverId;
		private string _driverName;
		private string _vehicleType;
		private string _loadType;
		private int _timeOffset;
		private bool _newPreTripQuestions;
		private bool _allowFreeDial;
		private VersionInfo _firmwareVersion;
		private VersionInfo _necVersion;
		private VersionInfo _shellConfigVersion;
		private string _webServiceUrl;

		public SendLoginResponseSegment()
			: base((int)Commands.LogisticsSegmentTypes.SendLoginResponse)
		{
		}

		public SendLoginResponseSegment(SegmentLayer segment)
			: base(segment)
		{
			DecodeData();
		}

		#region Properties

		public SendLoginResponseSegment.ELoginResult LoginResult
		{
			get { return _loginResult; }
			set { _loginResult = value; }
		}

		public int DriverId
		{
			get { return _driverId; }
			set { _driverId = value; }
		}

		public string DriverName
		{
			get { return _driverName; }
			set { _driverName = value; }
		}

		public string VehicleType
		{
			get { return _vehicleType; }
			set { _vehicleType = value; }
		}

		public string LoadType
		{
			get { return _loadType; }
			set { _loadType = value; }
		}

		public int TimeOffset
		{
			get { return _timeOffset; }
			set { _timeOffset = value; }
		}

		public bool NewPreTripQuestions
		{
			get { return _newPreTripQuestions; }
			set { _newPreTripQuestions = value; }
		}

		public bool AllowFreeDial
		{
			get { return _allowFreeDial; }
			set { _allowFreeDial = value; }
		}

		public VersionInfo FirmwareVersion
		{
			get { return _firmwareVersion; }
			set { _firmwareVersion = value; }
		}

		public VersionInfo NecVersion
		{
			get { return _necVersion; }
			set { _necVersion = value; }
		}

		public VersionInfo ShellConfigVersion
		{
			get { return _shellConfigVersion; }
			set { _shellConfigVersion = value; }
		}

		/// <summary>
		/// The web service as "user:password@url", kept as one string.
		/// </summary>
		public string WebServiceUrl
		{
			get { return _webServiceUrl; }
			set { _webServiceUrl = value; }
		}

		#endregion

		/// <summary>
		/// Every field is written whatever LoginResult is. For a failed login the driver, type and
		/// version fields still go out with their current values, and Decode reads all of them.
		/// </summary>
		protected override void Encode(ByteStreamWriter writer)
		{
			// The result travels as one byte, so ELoginResult values must stay within 0 to 255.
			writer.WriteByte((byte)_loginResult);
			writer.Write4ByteInteger(_driverId);
			WriteString(writer, _driverName);
			WriteString(writer, _vehicleType);
			WriteString(writer, _loadType);
			writer.Write4ByteInteger(_timeOffset);
			WriteBool(writer, _newPreTripQuestions);
			WriteBool(writer, _allowFreeDial);
			// The three versions go in a fixed order: firmware, NEC, then shell config. Decode
			// reads them in that order through ReadVersion.
			WriteVersion(writer, _firmwareVersion);
			WriteVersion(writer, _necVersion);
			WriteVersion(writer, _shellConfigVersion);
			WriteString(writer, _webServiceUrl);
		}

		protected override void Decode(ByteStreamReader reader)
		{
			// There is no range check here. An unknown byte becomes an ELoginResult that names
			// none of the four members.
			_loginResult = (SendLoginResponseSegment.ELoginResult)reader.ReadByte();
			_driverId = reader.Read4ByteInteger();
			_driverName = ReadString(reader);
			_vehicleType = ReadString(reader);
			_loadType = ReadString(reader);
			_timeOffset = reader.Read4ByteInteger();
			_newPreTripQuestions = ReadBool(reader);
			_allowFreeDial = ReadBool(reader);
			_firmwareVersion = ReadVersion(reader);
			_necVersion = ReadVersion(reader);
			_shellConfigVersion = ReadVersion(reader);
			_webServiceUrl = ReadString(reader);
		}

		/// <summary>
		/// The answer to a login.
		/// </summary>
		public enum ELoginResult
		{
			/// <summary>
			/// LoggedIn is 0, so a new segment reports a successful login until LoginResult is set.
			/// </summary>
			LoggedIn = 0,
			InvalidDriverId = 1,
			InvalidPin = 2,
			PasswordExpired = 3
		}
	}
}
