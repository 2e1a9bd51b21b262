namespace MelbeMex.Transport.CE.Core.Security
{
	/// <summary>
	/// The web service a logged-in driver's unit uses, as the MCC gave it at login.
	/// </summary>
	public class WebServiceInfo
	{
		private string _url;
		private string _username;
		private string _password;
		private int _fleetId;
		private int _vehicleId;

		public WebServiceInfo(string url, string username, string password, int fleetId, int vehicleId)
		{
			_url = url;
			_username = username;
			_password = password;
			_fleetId = fleetId;
			_vehicleId = vehicleId;
		}

		public string Url { get { return _url; } }
		public string Username { get { return _username; } }
		public string Password { get { return _password; } }
		public int FleetId { get { return _fleetId; } }
		public int VehicleId { get { return _vehicleId; } }
	}
}
