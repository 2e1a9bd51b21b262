using MelbeMex.Sys.Services;

namespace MelbeMex.Transport.CE.Core.M16
{
	/// <summary>
	/// The M16 modem: identity polls, driver login/logout notices and the modem's own login events.
	/// </summary>
	public interface IM16Service : IService
	{
		event MDTServerAddress OnMDTServerAddress;
		event M16LoginStateChanged OnM16LoginStateChanged;

		/// <summary>
		/// Tells the modem a driver logged in (driverName given) or out (how, in logoutType).
		/// </summary>
		void MccUserLogin(bool login, int driverUserId, string driverName, bool prompted, m16LoginLogoutType logoutType);

		void RequestTrackingFlags();
		void SendCommsRequest();
		void SendFleetUnitIdRequest();
		void SendListenerRequest();
		void SendMdtServerRequest();
		void SendRevisonRequest();
		void SendSatelliteCheckStatus();
		void SendShutDownAfterLogout();

		WatchListStatus IsOnWatchList { get; }
		int FleetID { get; }
		int UnitID { get; }
	}
}
