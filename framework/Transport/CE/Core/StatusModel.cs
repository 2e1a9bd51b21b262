using System;
using System.Globalization;
using log4net;
using MelbeMex.Sys.Config;
using MelbeMex.Sys.GPS;
using MelbeMex.Sys.IO.Nec;
using MelbeMex.Sys.Services;
using MelbeMex.Transport.CE.API;
using MelbeMex.Transport.CE.Gui;

namespace MelbeMex.Transport.CE.Core
{
	/// <summary>
	/// The "Status" model: unit facts (serial, builds, hardware version, distance setting,
	/// odometer, fuel, battery) from its configuration section, the ignition from the NEC link, the
	/// GPS state and clock synchronisation from the GPS service, and the shell configuration's name
	/// and version. Other device states keep plain defaults.
	/// </summary>
	/// <remarks>
	/// The NEC link reports the ignition as a CommandRecord packet whose first payload byte is 1
	/// (on: IGNITION_ON) or 0 (off: Disconnected, as before the first report).
	/// </remarks>
	public class StatusModel : BaseModel, IStatusModel, IRunnable
	{
		private static readonly ILog _log = LogManager.GetLogger(typeof(StatusModel));

		public delegate void StatusModelEvent(StatusModel model);

		#region Events
		public event IgnitionStatusChanged OnIgnitionChanged;
		public event DistanceSettingChanged OnDistanceSettingChanged;
		public event MuteChanged OnMuteChanged;
		public event SatelliteStatusChanged OnSatelliteChanged;
		public event StatusModelEvent OnBatteryLevelChanged;
		public event StatusModelEvent OnClockSyncChanged;
		public event StatusModelEvent OnGpsActiveChanged;
		public event StatusModelEvent OnGpsAntennaStatusChanged;
		public event StatusModelEvent OnGpsModeIndicatorChanged;
		public event StatusModelEvent OnIapQueueSizeChanged;
		public event StatusModelEvent OnMotionSensorStatusChanged;
		public event StatusModelEvent OnSimCardStatusChanged;
		#endregion

		#region Data
		/// <summary>
		/// This serial is kept when the section has no SerialNumber key.
		/// </summary>
		private string _serialNumber = "TCS000000";
		/// <summary>
		/// The builds start as an empty name at 0.0, so they are never null, even before
		/// Initialise.
		/// </summary>
		private BuildInfo _customerBuild = new BuildInfo(string.Empty, 0, 0);
		private BuildInfo _mapDataBuild = new BuildInfo(string.Empty, 0, 0);
		private BuildInfo _mapDllBuild = new BuildInfo(string.Empty, 0, 0);
		private int _hardwareVersionMajor;
		private int _hardwareVersionMinor;
		private DistanceSpeed _distanceSetting = DistanceSpeed.Kilometres;
		private int _odometer;
		private int _totalFuel;
		private double _battery;
		private MuteModes _muteMode;

		private TriStateStatus _ignition = TriStateStatus.Disconnected;
		private TriStateStatus _motionSensor = TriStateStatus.Disconnected;
		private TriStateStatus _simCard = TriStateStatus.Disconnected;
		private ClockSyncStatus _clockSync = ClockSyncStatus.NotSynced;
		private System.Threading.Timer _clockCheck;
		private bool _clockSyncReported;
		private GPRMCPosition.ModeIndicatorTypes _gpsModeIndicator = GPRMCPosition.ModeIndicatorTypes.DataNotValid;
		private bool _gpsActive;
		private bool _gpsAntennaConnected;
		private DateTime _gpsTime = DateTime.MinValue;
		private bool _mute;
		private int _iapQueue;
		private bool _isScreenDisabled;
		private bool _lockScreen;

		private string _shellConfigName = string.Empty;
		/// <summary>
		/// -1 means no shell configuration version has been set yet.
		/// </summary>
		private int _shellConfigVersionMajor = -1;
		private int _shellConfigVersionMinor = -1;
		#endregion

		#region Initialisation
		/// <summary>
		/// Section keys: SerialNumber, CustomerBuildName/Major/Minor, MapDataBuildName/Major/Minor,
		/// MapDllBuildName/Major/Minor, HardwareVersionMajor/Minor, DistanceSetting
		/// (Kilometres|Miles), Odometer, TotalFuel, Battery, MuteMode.
		/// </summary>
		public override void Initialise(string name, IConfigSection configSection)
		{
			base.Initialise(name, configSection);

			_serialNumber = configSection["SerialNumber", _serialNumber];
			_customerBuild = ReadBuild(configSection, "CustomerBuild");
			_mapDataBuild = ReadBuild(configSection, "MapDataBuild");
			_mapDllBuild = ReadBuild(configSection, "MapDllBuild");
			_hardwareVersionMajor = configSection["HardwareVersionMajor", 0];
			_hardwareVersionMinor = configSection["HardwareVersionMinor", 0];
			// Kilometres is passed as the fallback for a missing or unrecognised DistanceSetting.
			_distanceSetting = (DistanceSpeed)EnumHelper.Parse(typeof(DistanceSpeed), configSection["DistanceSetting", null], true, DistanceSpeed.Kilometres);
			_odometer = configSection["Odometer", 0];
			_totalFuel = configSection["TotalFuel", 0];
			// Parsing with the invariant culture means "12.5" reads as 12.5 whatever the device's
			// locale. A malformed value throws FormatException and stops Initialise partway.
			_battery = double.Parse(configSection["Battery", "0"], CultureInfo.InvariantCulture);
			_muteMode = (MuteModes)EnumHelper.Parse(typeof(MuteModes), configSection["MuteMode", null], true, default(MuteModes));
		}

		private static BuildInfo ReadBuild(IConfigSection configSection, string prefix)
		{
			// The keys are built from the prefix: "CustomerBuild" reads CustomerBuildName,
			// CustomerBuildMajor and CustomerBuildMinor.
			return new BuildInfo(configSection[prefix + "Name", string.Empty],
				configSection[prefix + "Major", 0], configSection[prefix + "Minor", 0]);
		}

		/// <summary>
		/// Listens to the NEC link for ignition reports and to the GPS for fixes, and checks the
		/// clock's synchronisation every 5 s from the first second on.
		/// </summary>
		public void Run()
		{
			IGPSService gps = ServicesList.Instance["GPS"] as IGPSService;
			if (gps != null)
			{
				// The antenna counts as connected whenever a GPS service exists. Nothing in this
				// class changes it later.
				_gpsAntennaConnected = true;
				gps.Processed.GPRMCReceived += new GPSValueChanged(GPS_GPRMCReceived);
			}
			// The timer is held in a field so it is not garbage collected. It starts even without
			// GPS, and then the clock is always reported NotSynced.
			_clockCheck = new System.Threading.Timer(CheckClockSync, null, 1000, 5000);

			INECComs nec = ServicesList.Instance["NEC"] as INECComs;
			if (nec == null)
			{
				_log.Warn("No NEC service: ignition stays unknown");
				// Returning here skips only the ignition listener. The GPS handler and the clock
				// checks are already running.
				return;
			}
			nec.PacketReceived += new PacketHandler(NEC_PacketReceived);
		}

		private void GPS_GPRMCReceived(IGPSProcessed sender, GPRMCPosition position)
		{
			// Any mode other than DataNotValid counts as an active fix.
			bool active = position.ModeIndicator != GPRMCPosition.ModeIndicatorTypes.DataNotValid;
			// The time is taken from every sentence, including ones whose fix is not valid.
			_gpsTime = position.UTCDateTime.ToLocalTime();
			// The mode event is raised before the active event, so OnGpsActiveChanged handlers
			// already see the new mode. Both run on the thread that delivers the sentence.
			if (position.ModeIndicator != _gpsModeIndicator)
			{
				_gpsModeIndicator = position.ModeIndicator;
				Raise(OnGpsModeIndicatorChanged);
			}
			if (active != _gpsActive)
			{
				_gpsActive = active;
				Raise(OnGpsActiveChanged);
			}
		}

		/// <summary>
		/// The terminal's clock starts unsynchronised: the first check always reports NotSynced.
		/// From the next check on the clock counts as synchronised while the GPS gives valid fixes,
		/// and only a change is reported.
		/// </summary>
		private void CheckClockSync(object state)
		{
			// _clockSyncReported is false on the first tick, so the first result is NotSynced
			// whatever the GPS says. For example, the 1 s tick reports NotSynced, and with valid
			// fixes the 6 s tick reports Synced.
			ClockSyncStatus clockSync = _gpsActive && _clockSyncReported ? ClockSyncStatus.Synced : ClockSyncStatus.NotSynced;
			if (clockSync != _clockSync || !_clockSyncReported)
			{
				_clockSync = clockSync;
				_clockSyncReported = true;
				// Timer callbacks run on a thread-pool thread, so the event is raised through the
				// UI invoker. The fields themselves are updated on the timer thread.
				UISafeInvoker.Instance.BeginInvoke(delegate(object[] arguments) { Raise(OnClockSyncChanged); });
			}
		}

		private void Raise(StatusModelEvent statusEvent)
		{
			if (statusEvent != null)
			{
				statusEvent(this);
			}
		}

		private void NEC_PacketReceived(NECPacket necPacket, ref bool handled)
		{
			// Only non-empty CommandRecord packets carry the ignition. The handled flag is never
			// set here.
			if (necPacket.MessageType != MessageType.CommandRecord || necPacket.Payload == null || necPacket.Payload.Length == 0)
			{
				return;
			}
			// Any first byte other than 1, such as 0, 2 or 255, reads as off (Disconnected).
			TriStateStatus ignition = necPacket.Payload[0] == 1 ? TriStateStatus.IGNITION_ON : TriStateStatus.Disconnected;
			if (ignition != _ignition)
			{
				_ignition = ignition;
				_log.InfoFormat("Ignition {0}", ignition == TriStateStatus.IGNITION_ON ? "on" : "off");
				// Raised on the thread that delivers the NEC packet, not on the UI thread.
				if (OnIgnitionChanged != null)
				{
					OnIgnitionChanged(ignition);
				}
			}
		}
		#endregion

		#region IStatusModel Members
		public string SerialNumber
		{
			get { return _serialNumber; }
		}

		public BuildInfo CustomerBuild
		{
			get { return _customerBuild; }
		}

		public BuildInfo MapDataBuild
		{
			get { return _mapDataBuild; }
		}

		public BuildInfo MapDllBuild
		{
			get { return _mapDllBuild; }
		}

		public bool IAPBuild
		{
			get { return false; }
		}

		public int HardwareVersionMajor
		{
			get { return _hardwareVersionMajor; }
		}

		public int HardwareVersionMinor
		{
			get { return _hardwareVersionMinor; }
		}

		public DistanceSpeed DistanceSetting
		{
			get { return _distanceSetting; }
		}

		public int Odometer
		{
			get { return _odometer; }
		}

		public int TotalFuel
		{
			get { return _totalFuel; }
		}

		public double Battery
		{
			get { return _battery; }
		}

		public TriStateStatus Ignition
		{
			get { return _ignition; }
		}

		public bool IsScreenDisabled
		{
			get { return _isScreenDisabled; }
		}

		public bool LockScreen
		{
			get { return _lockScreen; }
			set { _lockScreen = value; }
		}

		public string ShellConfigName
		{
			get { return _shellConfigName; }
			set { _shellConfigName = value; }
		}

		public int ShellConfigVersionMajor
		{
			get { return _shellConfigVersionMajor; }
			set { _shellConfigVersionMajor = value; }
		}

		public int ShellConfigVersionMinor
		{
			get { return _shellConfigVersionMinor; }
			set { _shellConfigVersionMinor = value; }
		}
		#endregion

		#region Device status
		public MuteModes MuteMode
		{
			get { return _muteMode; }
		}

		public bool Mute
		{
			get { return _mute; }
		}

		public TriStateStatus MotionSensor
		{
			get { return _motionSensor; }
		}

		public TriStateStatus SimCard
		{
			get { return _simCard; }
		}

		public ClockSyncStatus ClockSync
		{
			get { return _clockSync; }
		}

		public bool GpsActive
		{
			get { return _gpsActive; }
		}

		public bool GpsAntennaConnected
		{
			get { return _gpsAntennaConnected; }
		}

		public DateTime GpsTime
		{
			get { return _gpsTime; }
		}

		public GPRMCPosition.ModeIndicatorTypes GpsModeIndicator
		{
			get { return _gpsModeIndicator; }
		}

		public int IapQueue
		{
			get { return _iapQueue; }
		}
		#endregion
	}
}
