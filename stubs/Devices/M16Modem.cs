// Stand-in for the M16 modem (service "M16"): answers the terminal's polls from its settings and
// takes driver reports from a tester over a loopback port.
using System;
using System.Net;
using System.Threading;

using log4net;

using MelbeMex.Sys.Config;
using MelbeMex.Sys.Services;
using MelbeMex.Transport.CE.Core;
using MelbeMex.Transport.CE.Core.M16;

namespace MelbeMex.Stubs.Devices
{
	/// <summary>
	/// Settings: Port, FleetId, UnitId, MdtServerAddress ("host:port"), WatchList. The fleet and
	/// unit ids are reported when the terminal asks for them, the MDT server address likewise, half
	/// a second after the request (the modem answers over its line, not within the call).
	/// Tester lines: "LOGIN driverId pin" reports a driver logged in on the modem, "REMOVED driverId"
	/// one removed from it. Every request and login report the terminal sends is written to the log.
	/// </summary>
	public class M16Modem : DeviceStandIn, IM16Service, IRunnable
	{
		private static readonly ILog _log = LogManager.GetLogger(typeof(M16Modem));

		private string _name;
		private int _port;
		private IConfigSection _config;
		private int _fleetId;
		private int _unitId;

		public event MDTServerAddress OnMDTServerAddress;
		public event M16LoginStateChanged OnM16LoginStateChanged;

		public string Name
		{
			get { return _name; }
		}

		public int Port
		{
			get { return _listener.Port; }
		}

		public int FleetID
		{
			get { return _fleetId; }
		}

		public int UnitID
		{
			get { return _unitId; }
		}

		public WatchListStatus IsOnWatchList
		{
			get { return _config["WatchList", false] ? WatchListStatus.On : WatchListStatus.Off; }
		}

		public void Initialise(string name, IConfigSection configSection)
		{
			_name = name;
			_config = configSection;
			_port = configSection["Port", 0];
			_listener = new LineListener(name, LineReceived);
		}

		public void Run()
		{
			_listener.Start(_port);
		}

		#region Requests

		public void SendFleetUnitIdRequest()
		{
			_log.Info("M16 request: fleet and unit id");
			_fleetId = _config["FleetId", 0];
			_unitId = _config["UnitId", 0];
		}

		public void SendMdtServerRequest()
		{
			_log.Info("M16 request: MDT server address");
			string address = _config["MdtServerAddress", ""];
			int colon = address.LastIndexOf(':');
			if (colon > 0)
			{
				IPEndPoint endPoint = new IPEndPoint(IPAddress.Parse(address.Substring(0, colon)), int.Parse(address.Substring(colon + 1)));
				Timer timer = null;
				timer = new Timer(delegate(object state)
				{
					timer.Dispose();
					UISafeInvoker.Instance.BeginInvoke(delegate(object[] arguments)
					{
						MDTServerAddress handler = OnMDTServerAddress;
						if (handler != null)
						{
							handler(endPoint);
						}
					});
				}, null, 500, Timeout.Infinite);
			}
		}

		public void SendListenerRequest()
		{
			_log.Info("M16 request: listener");
		}

		public void SendRevisonRequest()
		{
			_log.Info("M16 request: revision");
		}

		public void SendCommsRequest()
		{
			_log.Info("M16 request: comms");
		}

		public void SendSatelliteCheckStatus()
		{
			_log.Info("M16 request: satellite status");
		}

		public void RequestTrackingFlags()
		{
			_log.Info("M16 request: tracking flags");
		}

		public void SendShutDownAfterLogout()
		{
			_log.Info("M16 request: shut down after logout");
		}

		public void MccUserLogin(bool login, int driverUserId, string driverName, bool prompted, m16LoginLogoutType logoutType)
		{
			_log.InfoFormat("M16 MCC user {0}: driver {1} ({2}), prompted {3}, {4}", login ? "login" : "logout", driverUserId, driverName, prompted, logoutType);
		}

		#endregion

		/// <summary>
		/// Raises the driver report on the window's thread, as the modem's own reports come.
		/// </summary>
		public void LineReceived(string line)
		{
			string[] parts = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			int driverId = int.Parse(parts[1]);
			int pin = 0;
			M16LoginType loginType;
			if (parts[0].Equals("LOGIN", StringComparison.OrdinalIgnoreCase))
			{
				loginType = M16LoginType.Unknown;
				pin = int.Parse(parts[2]);
			}
			else if (parts[0].Equals("REMOVED", StringComparison.OrdinalIgnoreCase))
			{
				loginType = M16LoginType.Removed;
			}
			else
			{
				throw new ArgumentException("Unknown M16 command " + parts[0]);
			}

			UISafeInvoker.Instance.BeginInvoke(delegate(object[] arguments)
			{
				M16LoginStateChanged handler = OnM16LoginStateChanged;
				if (handler != null)
				{
					handler(driverId, pin, loginType);
				}
			});
		}
	}
}
