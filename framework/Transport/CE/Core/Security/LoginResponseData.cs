namespace MelbeMex.Transport.CE.Core.Security
{
	/// <summary>
	/// What the MCC answered to a successful login (kept in the login cache).
	/// </summary>
	public class LoginResponseData
	{
		private bool _newPreTrip;
		private int _timeOffset;
		private string _driverName;
		private string _vehicleType;
		/// <summary>
		/// Only the reference is kept, so this shares the WebServiceInfo the caller built. That
		/// object is read-only too.
		/// </summary>
		private WebServiceInfo _webService;
		private string _loadType;
		private int _driverId;

		/// <summary>
		/// Every field is set here once and only read afterwards, so a login answer kept in the
		/// cache cannot change. A different answer needs a new instance.
		/// </summary>
		public LoginResponseData(bool newPreTrip, int timeOffset, string driverName, string vehicleType, WebServiceInfo webService, string loadType, int driverId)
		{
			_newPreTrip = newPreTrip;
			_timeOffset = timeOffset;
			_driverName = driverName;
			_vehicleType = vehicleType;
			_webService = webService;
			_loadType = loadType;
			_driverId = driverId;
		}

		public bool NewPreTrip { get { return _newPreTrip; } }
		public int TimeOffset { get { return _timeOffset; } }
		public string DriverName { get { return _driverName; } }
		public string VehicleType { get { return _vehicleType; } }
		public WebServiceInfo WebService { get { return _webService; } }
		public string LoadType { get { return _loadType; } }
		public int DriverId { get { return _driverId; } }
	}
}
