using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using log4net;
using MelbeMex.Services.DownloadUpdates;
using MelbeMex.Sys;
using MelbeMex.Sys.Config;
using MelbeMex.Sys.GPS;
using MelbeMex.Sys.IO;
using MelbeMex.Sys.Services;
using MelbeMex.Transport.CE.API;
using MelbeMex.Transport.CE.Core.M16;
using MelbeMex.Transport.GenericProtocol.Logistics;
using MelbeMex.Transport.GenericProtocol.Logistics.Jobs;
using MelbeMex.Transport.GenericProtocol.Logistics.Jobs.History;
using MelbeMex.Transport.GenericProtocol.Logistics.Lists;
using MelbeMex.Transport.GenericProtocol.Logistics.PreDefinedFunction;

namespace MelbeMex.Transport.CE.Core.Security
{
	/// <summary>
	/// Base of the MCC data handlers (one per protocol). It is the provider configured as the child
	/// section of the "Mcc" service (InterfaceCommsService), which hands it the MCC's packets and
	/// acks and sends the bytes it builds. It holds the login state, the unit's identity (FleetId,
	/// VehicleId, MobileId: the handler section's keys, else the M16 modem's FleetID/UnitID), the
	/// keep-alive timer and the UI callbacks that raise its events on the window's thread.
	/// Settings: FleetId, VehicleId, MobileId (0 = from the M16), KeepAliveMilliSeconds (60000).
	/// </summary>
	public abstract class BaseMccDataHandler : IMccDataHandler, IProvider
	{
		private static readonly ILog _log = LogManager.GetLogger(typeof(BaseMccDataHandler));

		#region Constants

		public const string FAILED_CACHED_LOGIN = "Cached login failed";
		public const string KEEP_ALIVE_COOKIE = "KeepAlive";
		public const string NO_MCC_CONNECTION = "No connection to the MCC";
		public const string WINCE_DOWNLOAD_PROVIDER_NAME = "WinCE";
		public const string NEC_DOWNLOAD_PROVIDER_NAME = "NEC";
		public const string SHELL_CONFIG_DOWNLOAD_PROVIDER_NAME = "ShellConfig";

		#endregion

		#region Fields

		private string _name;
		private int _fleetId;
		private int _vehicleId;
		private int _mobileId;
		private int _keepAliveMilliSeconds = 60000;

		private LoginStatus _status = LoginStatus.LoggedOut;
		private LoginResponseData _loginData;
		private bool _allowFreeDial;
		private string _userName;
		private MccDataHandlerLoginStatus _awaitingLoginResponse = MccDataHandlerLoginStatus.NotInProgress;
		private bool _isLoginCacheBeingProcessed;
		private int _driverId;
		private DateTime _lastLoginLogoffGpsTime = DateTime.MinValue;
		private int _lastLoginLogoffTime;

		private bool _rebootLogoutPending;
		private int _rebootLogoutOdometer;
		private bool _rebootLogoutStoreValues;
		private bool _rebootLogoutUseStoredValues;
		private readonly object _rebootLogoutLock = new object();

		private InterfaceCommsService _commsService;
		private readonly Dictionary<string, System.Threading.Timer> _timers = new Dictionary<string, System.Threading.Timer>();

		#endregion

		#region Events

		public event MccPredefinedFunctionDelegate OnPredefinedFunction;
		public event MccLoginStatusEvent OnMccLoginStatus;

		public event ListReceivedEvent OnDelayReasonList;
		public event ListReceivedEvent OnDeliveryQuestions;
		public event ListReceivedEvent OnDivisionList;
		public event ListReceivedEvent OnFuelStations;
		public event ListReceivedEvent OnGenericList;
		public event ListReceivedEvent OnJobTemplates;
		public event ListReceivedEvent OnMassSchemeList;
		public event ListReceivedEvent OnMultiList;
		public event ListReceivedEvent OnPalletTypeList;
		public event ListReceivedEvent OnPickupQuestions;
		public event ListReceivedEvent OnPostTrip;
		public event ListReceivedEvent OnPreTrip;
		public event ListReceivedEvent OnPredefinedMessagesList;
		public event ListReceivedEvent OnRejectReasonList;
		public event ListReceivedEvent OnTrailerList;
		public event ListReceivedEvent OnVehicleUsageList;

		public event OwnerListReceivedEvent OnAddressBook;
		public event OwnerListReceivedEvent OnDriverEmailAddress;
		public event OwnerListReceivedEvent OnFleetEmailAddress;
		public event OwnerListReceivedEvent OnPhoneBook;

		public event DriverMessageEvent OnDriverMessage;
		public event TrailerQueryReplyEvent OnTrailerQueryReply;
		public event ErrorMessageEvent OnErrorMessage;
		public event MccPacketReceivedEvent OnPacketReceived;

		public event JobEvent OnJob;
		public event DeleteJobEvent OnDeleteJob;
		public event LegsEvent OnLegs;
		public event DeleteLegEvent OnDeleteLeg;
		public event NewLegIdsEvent OnNewLegIds;
		public event NewJobActionIdsEvent OnNewJobActionIds;
		public event NewLegActionIdsEvent OnNewLegActionIds;
		public event JobHistoryEvent OnJobHistory;
		public event JobHistoryDetailedEvent OnJobHistoryDetailed;

		#endregion

		#region Properties

		public string Name { get { return _name; } }

		public string UserName
		{
			get { return _userName; }
			protected set { _userName = value; }
		}

		/// <summary>
		/// The driver's state on the MCC. Turning to LoggedOut (the logout was acknowledged) tells
		/// the login provider through OnMccLoginStatus; the other changes are reported by the
		/// handlers themselves.
		/// </summary>
		public LoginStatus Status
		{
			get { return _status; }
			protected set
			{
				bool loggedOut = value == LoginStatus.LoggedOut && _status != LoginStatus.LoggedOut;
				_status = value;
				if (loggedOut)
				{
					UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(SafeLoginStatusChanged), true, null);
				}
			}
		}

		public LoginResponseData LoginData
		{
			get { return _loginData; }
			protected set { _loginData = value; }
		}

		public bool AllowFreeDial
		{
			get { return _allowFreeDial; }
			protected set { _allowFreeDial = value; }
		}

		public MccDataHandlerLoginStatus AwaitingLoginResponse
		{
			get { return _awaitingLoginResponse; }
			protected set { _awaitingLoginResponse = value; }
		}

		/// <summary>
		/// True from a cached login until the MCC answers the login sent with it.
		/// </summary>
		public bool IsLoginCacheBeingProcessed
		{
			get { return _isLoginCacheBeingProcessed; }
			set { _isLoginCacheBeingProcessed = value; }
		}

		/// <summary>
		/// True while the parts of a split packet from the MCC are arriving.
		/// </summary>
		public bool IsDownloadingSplitPacket
		{
			get { return _commsService != null && _commsService.IsReceivingSplitPacket; }
		}

		public int KeepAliveMilliSeconds { get { return _keepAliveMilliSeconds; } }

		public int FleetId
		{
			get
			{
				if (_fleetId != 0)
				{
					return _fleetId;
				}
				IM16Service m16 = M16;
				return m16 != null ? m16.FleetID : 0;
			}
		}

		public int VehicleId
		{
			get
			{
				if (_vehicleId != 0)
				{
					return _vehicleId;
				}
				IM16Service m16 = M16;
				return m16 != null ? m16.UnitID : 0;
			}
		}

		public int MobileId
		{
			get
			{
				if (_mobileId != 0)
				{
					return _mobileId;
				}
				IM16Service m16 = M16;
				return m16 != null ? m16.UnitID : 0;
			}
		}

		private IM16Service M16
		{
			get { return ServicesList.Instance["M16"] as IM16Service; }
		}

		/// <summary>
		/// The last position of the "GPS" service, or null.
		/// </summary>
		public GPRMCPosition GpsPosition
		{
			get
			{
				IGPSService gps = ServicesList.Instance["GPS"] as IGPSService;
				if (gps == null || gps.Processed == null)
				{
					return null;
				}
				return gps.Processed.Position;
			}
		}

		/// <summary>
		/// True when the GPS has a position whose data is valid.
		/// </summary>
		public bool HasGps
		{
			get
			{
				GPRMCPosition position = GpsPosition;
				return position != null && position.Latitude != null && position.Longitude != null
					&& position.ModeIndicator != GPRMCPosition.ModeIndicatorTypes.DataNotValid;
			}
		}

		public virtual int DriverID
		{
			get { return _driverId; }
			set { _driverId = value; }
		}

		public virtual DateTime LastLoginLogoffGpsTime
		{
			get { return _lastLoginLogoffGpsTime; }
			set { _lastLoginLogoffGpsTime = value; }
		}

		public virtual int LastLoginLogoffTime
		{
			get { return _lastLoginLogoffTime; }
			set { _lastLoginLogoffTime = value; }
		}

		public abstract InterfaceType InterfaceType { get; }

		public abstract bool ReceiveOldProtocolPacketsOnDefaultChannel { get; }

		/// <summary>
		/// The "Mcc" service that owns this handler (set by its AddProvider).
		/// </summary>
		internal InterfaceCommsService CommsService
		{
			get { return _commsService; }
			set { _commsService = value; }
		}

		#endregion

		#region IProvider Members

		public virtual void Initialise(string name, IConfigSection configSection)
		{
			_name = name;
			_fleetId = configSection["FleetId", 0];
			_vehicleId = configSection["VehicleId", 0];
			_mobileId = configSection["MobileId", 0];
			_keepAliveMilliSeconds = configSection["KeepAliveMilliSeconds", 60000];
		}

		public string VersionNumber { get { return string.Format("{0}.{1}", MajorNumber, MinorNumber); } }

		public int MajorNumber { get { return GetType().Assembly.GetName().Version.Major; } }

		public int MinorNumber { get { return GetType().Assembly.GetName().Version.Minor; } }

		public DateTime Date
		{
			get { return new FileInfo(GetType().Assembly.Location).LastWriteTime; }
		}

		public virtual void Dispose()
		{
			lock (_timers)
			{
				foreach (System.Threading.Timer timer in _timers.Values)
				{
					timer.Dispose();
				}
				_timers.Clear();
			}
		}

		#endregion

		#region Comms service

		/// <summary>
		/// Called by the service when it starts: starts the keep-alives, and sends a logout left
		/// over from a reboot as soon as the M16 answers its polls (the unit's id is known then).
		/// </summary>
		internal void Start()
		{
			SetTimer(_keepAliveMilliSeconds, KEEP_ALIVE_COOKIE);
			IM16Service m16 = M16;
			if (m16 != null)
			{
				m16.OnMDTServerAddress += delegate { SendRebootLogout(); };
			}
		}

		/// <summary>
		/// Called by the service each time it connects: sends a logout left over from a reboot,
		/// then the unit's asset report.
		/// </summary>
		internal void CommsOnline()
		{
			SendRebootLogout();
			try
			{
				SendAssetPacket();
			}
			catch (Exception ex)
			{
				_log.Error(string.Format("{0}: the asset report could not be sent", _name), ex);
			}
		}

		public abstract bool ParseDataPacket(byte[] payloadData);

		/// <summary>
		/// The MCC acknowledged the packet. True: it is done. False: the service keeps it as the
		/// packet awaiting its response (only keep-alives and parts of split packets go on) until
		/// LoginPacketAcked or Resend.
		/// </summary>
		public abstract bool AcknowledgeReceived(IMccPacket packet);

		/// <summary>
		/// The MCC did not acknowledge the packet in time. True: send it again; false: drop it.
		/// </summary>
		public abstract bool PayloadRetryFail(IMccPacket packet);

		public abstract bool IsKeepAlive(IMccPacket packet);

		/// <summary>
		/// Hands the bytes to the "Mcc" service, which queues and sends them.
		/// </summary>
		protected void SendMessageToMcc(byte[] data, MCCPacketType packetType, bool newProtocol)
		{
			if (_commsService == null)
			{
				_log.ErrorFormat("{0}: no Mcc service, {1} not sent", _name, packetType);
				return;
			}
			_commsService.Send(data, packetType);
		}

		#endregion

		#region Timers

		/// <summary>
		/// Starts (or restarts) the timer of the cookie; when it fires the handler acts on the
		/// cookie (KEEP_ALIVE_COOKIE: KeepAlive).
		/// </summary>
		protected void SetTimer(int milliseconds, string cookie)
		{
			lock (_timers)
			{
				System.Threading.Timer timer;
				if (!_timers.TryGetValue(cookie, out timer))
				{
					timer = new System.Threading.Timer(TimerElapsed, cookie, Timeout.Infinite, Timeout.Infinite);
					_timers[cookie] = timer;
				}
				timer.Change(milliseconds, Timeout.Infinite);
			}
		}

		private void TimerElapsed(object state)
		{
			string cookie = (string)state;
			if (cookie != KEEP_ALIVE_COOKIE)
			{
				_log.WarnFormat("{0}: timer {1} has no action", _name, cookie);
				return;
			}
			try
			{
				SendRebootLogout();
				KeepAlive();
			}
			catch (Exception ex)
			{
				_log.Error(string.Format("{0}: keep-alive failed", _name), ex);
				SetTimer(_keepAliveMilliSeconds, KEEP_ALIVE_COOKIE);
			}
		}

		#endregion

		#region Login

		/// <summary>
		/// Sends a login to the MCC, after a logout left over from a reboot; its response arrives
		/// as OnMccLoginStatus.
		/// </summary>
		public void Login(string username, string password, int odometer, bool terminalLogin)
		{
			SendRebootLogout();
			CreateLoginPacket(username, password, odometer, terminalLogin);
		}

		protected abstract void CreateLoginPacket(string username, string password, int odometer, bool terminalLogin);

		/// <summary>
		/// Logs the driver in from the login cache at once and sends the login to the MCC as well;
		/// its answer ends the cached login (a refusal is reported as FAILED_CACHED_LOGIN).
		/// </summary>
		public virtual void SendCachedLoginPacket(string username, string password, int odometer, LoginResponseData cachedLoginData, bool allowFreeDial, bool terminalLogin)
		{
			_isLoginCacheBeingProcessed = true;
			_loginData = cachedLoginData;
			_allowFreeDial = allowFreeDial;
			_userName = username;
			_status = LoginStatus.LoggedIn;
			CreateLoginPacket(username, password, odometer, terminalLogin);
		}

		/// <summary>
		/// Restores a login kept across a reboot.
		/// </summary>
		public virtual void ReUseLoginProperties(LoginResponseData loginData, bool allowFreeDial, string userName)
		{
			_loginData = loginData;
			_allowFreeDial = allowFreeDial;
			_userName = userName;
			_status = LoginStatus.LoggedIn;
		}

		public void ClearCachedLogin()
		{
			_isLoginCacheBeingProcessed = false;
		}

		/// <summary>
		/// The login is finished (answered or given up): the service sends its other packets again.
		/// </summary>
		protected void LoginPacketAcked()
		{
			_awaitingLoginResponse = MccDataHandlerLoginStatus.NotInProgress;
			if (_commsService != null)
			{
				_commsService.ReleaseHeldPacket();
			}
		}

		/// <summary>
		/// Sends the login that awaits its response again.
		/// </summary>
		protected void Resend()
		{
			if (_commsService == null || !_commsService.ResendHeldPacket())
			{
				_log.WarnFormat("{0}: no packet awaiting a response to resend", _name);
			}
		}

		public abstract void Logout(int odometer);

		public virtual void Logout(int odometer, bool storeValues, bool useStoredValues)
		{
			Logout(odometer);
		}

		/// <summary>
		/// Logs out on the MCC as soon as the unit's id is known (at once if it is), and always
		/// before a new login.
		/// </summary>
		public void LogoutOnReboot(int odometer)
		{
			LogoutOnReboot(odometer, true, false);
		}

		public void LogoutOnReboot(int odometer, bool storeValues, bool useStoredValues)
		{
			_rebootLogoutOdometer = odometer;
			_rebootLogoutStoreValues = storeValues;
			_rebootLogoutUseStoredValues = useStoredValues;
			_rebootLogoutPending = true;
			SendRebootLogout();
		}

		/// <summary>
		/// Sends the pending reboot logout once the unit's id is known; a login that calls it
		/// first waits until a logout another thread is sending has been queued.
		/// </summary>
		protected void SendRebootLogout()
		{
			lock (_rebootLogoutLock)
			{
				if (!_rebootLogoutPending || MobileId == 0)
				{
					return;
				}
				_rebootLogoutPending = false;
				_log.InfoFormat("{0}: logging out the driver of before the reboot", _name);
				Logout(_rebootLogoutOdometer, _rebootLogoutStoreValues, _rebootLogoutUseStoredValues);
			}
		}

		#endregion

		#region Packets the handlers send

		protected abstract void KeepAlive();
		protected abstract void SendAssetPacket();

		public abstract void SendTripAnswers(AnsweredQuestions questions, bool preTrip);
		public abstract void SendPhoneCallReport(PhoneCallTypes callType, int callTime, string phoneNumber, string simCardNumber, string smsMessage);
		public abstract void SendFuelReport(int listId, int listVersion, int fuelStationId, float pricePerLitre, float numberOfLitres, float totalCost, int odometer);
		public abstract void MessageRead(int id);
		public abstract void ReplyToMessage(int id, string message);
		public abstract void SendPreDefined(int listId, int version, int id);
		public abstract void SendMessage(string message);
		public abstract void SendEmail(string emailAddress, string message);
		public abstract void SendJobAlertMessage(EMailFlag emailFlag, int dispatchId, int legId, LegTypes legType);
		public abstract void SendArriveSitePacket(int dispatchId, int legId, ArriveTypes arrive, LegTypes legType);
		public abstract void SendLunchBreak(bool started, DateTime breakTime);
		public abstract void SendNonDrivingWork(bool started, DateTime eventTime);
		public abstract void SendJobReadByDriver(int dispatchId);
		public abstract void SendLegCompleted(ILeg leg);
		public abstract void SendListRequest(ListId listId);
		public abstract void SendLegActionCompleted(ICompetedAction completedAction, int dispatchId, int legId);
		public abstract void SendCreateNewLeg(ILeg leg, int customerId, ListId customerListId);
		public abstract void SendLegActionStatusChanged(ILegAction legAction, int dispatchId);
		public abstract void SendTrailerQuery(int trailerId, byte[] esn);
		public abstract void NewDriverAddress(AddressItem entry);
		public abstract void DeleteDriverAddress(int id);
		public abstract void RetrieveVerify(string name);
		public abstract void DownloadNextSegment(string name, int segmentNumber);
		public abstract void RequestDownloadHeader(string name);
		public abstract void SendVehicleUsageReport(bool startUsage, int listVersion, int usageId);
		public abstract void SendPredefinedFunctionResult(PredefinedFunction id, bool complete, byte[] result);

		public virtual void SendCreateNewJobAction(IJobAction jobAction, ICompletedJobAction completedJobAction)
		{
			NotSupported("SendCreateNewJobAction");
		}

		public virtual void SendCreateNewLegAction(int dispatchId, ILegAction legAction, ICompetedAction completedLegAction)
		{
			NotSupported("SendCreateNewLegAction");
		}

		public virtual void SendCreateNewJob(int templateId, ListId templateListId, IJob job, List<UnitCreateJobSegment.NewLegInfo> legInfo, int customerId, ListId customerListId)
		{
			NotSupported("SendCreateNewJob");
		}

		public virtual void SendStartJobTransaction(int dispatchId)
		{
			NotSupported("SendStartJobTransaction");
		}

		public virtual void SendStopJobTransaction(int dispatchId)
		{
			NotSupported("SendStopJobTransaction");
		}

		public virtual void SendJobActionStatusChanged(IJobAction jobAction, int dispatchId)
		{
			NotSupported("SendJobActionStatusChanged");
		}

		public virtual void SendJobActionCompleted(ICompletedJobAction completedAction, int dispatchId)
		{
			NotSupported("SendJobActionCompleted");
		}

		public virtual void SendJobStatusChanged(int dispatchId, JobStatus jobStatus)
		{
			NotSupported("SendJobStatusChanged");
		}

		public virtual void SendLegStatusChanged(ILeg leg)
		{
			NotSupported("SendLegStatusChanged");
		}

		public virtual void SendUpdateLegInfo(ILeg leg)
		{
			NotSupported("SendUpdateLegInfo");
		}

		public virtual void SendUpdateLegAction(int dispatchId, ILegAction legAction, ICompetedAction completedLegAction)
		{
			NotSupported("SendUpdateLegAction");
		}

		public virtual void SendRequestJobHistory(DateTime startTime, DateTime endTime)
		{
			NotSupported("SendRequestJobHistory");
		}

		public virtual void SendRequestDetailedJobHistory(int dispatchId)
		{
			NotSupported("SendRequestDetailedJobHistory");
		}

		public virtual void SendCreateContainerJobRequest(int customerId, ListId customerList, List<string> containers)
		{
			NotSupported("SendCreateContainerJobRequest");
		}

		private void NotSupported(string what)
		{
			_log.WarnFormat("{0}: {1} is not supported by this protocol", _name, what);
		}

		#endregion

		#region Helpers for the handlers

		protected IModel GetModel(string name)
		{
			IModelList models = ServicesList.Instance["Models"] as IModelList;
			return models == null ? null : models.GetModel(name);
		}

		/// <summary>
		/// A latitude or longitude (degrees and decimal minutes) as sent to the MCC: the signed value
		/// times 10000, as an unsigned 4-byte value.
		/// </summary>
		protected uint ConvLatLon(double value)
		{
			return unchecked((uint)(int)Math.Round(value * 10000.0));
		}

		/// <summary>
		/// A latitude or longitude received from the MCC (see ConvLatLon(double)).
		/// </summary>
		protected float ConvLatLon(uint value)
		{
			return (float)(unchecked((int)value) / 10000.0);
		}

		protected int Read2ByteUInterger(ByteStreamReader reader)
		{
			return reader.Read2ByteInteger();
		}

		protected void Write2ByteUInteger(ByteStreamWriter writer, ushort value)
		{
			writer.Write2ByteInteger(value);
		}

		/// <summary>
		/// The assemblies whose versions the asset report carries.
		/// </summary>
		private static readonly string[] ASSET_ASSEMBLIES = new string[]
		{
			"MelbeMex.Transport.CE.API.dll", "MelbeMex.Transport.CE.Core.dll", "MelbeMex.Transport.CE.Core.UI.dll",
			"MelbeMex.Services.DownloadUpdates.dll", "MelbeMex.Transport.CE.Gui.dll", "MelbeMex.Transport.CE.IAP.dll",
			"MelbeMex.Transport.CE.Jobs.dll", "MelbeMex.Transport.CE.Map.dll", "MelbeMex.Transport.Platform.CE.dll",
			"MelbeMex.Services.Phone.dll", "MelbeMex.Transport.CE.PreTrip.dll", "MelbeMex.Transport.CE.Resources.dll",
			"MelbeMex.Transport.CE.Route.dll", "MelbeMex.Transport.CE.Screen.dll", "MelbeMex.Transport.CE.Shell.exe",
			"MelbeMex.Sys.dll", "MelbeMex.Transport.CE.WebService.dll"
		};

		/// <summary>
		/// The asset report of protocol 2, after its header: battery x10 (2), MCC queue (2), "C:\"
		/// capacity and free MB (4 each); then name (ended by 0x12), major (1), minor (1) of the
		/// customer build, map data, shell configuration and WinCE image; map DLL and OS major, minor;
		/// then a count (1) and each assembly as file name, major, minor (0.0 when not found).
		/// </summary>
		protected void BuildAssetPacket(ByteStreamWriter writer)
		{
			IStatusModel status = GetModel("Status") as IStatusModel;
			writer.Write2ByteInteger((int)(status.Battery * 10));
			writer.Write2ByteInteger(0);
			int capacity = 0;
			int freeSpace = 0;
			foreach (DriveInfo drive in DriveInfo.GetDrives())
			{
				if (drive.Name.Equals("C:\\"))
				{
					capacity = (int)(drive.TotalSize / (1024 * 1024));
					freeSpace = (int)(drive.AvailableFreeSpace / (1024 * 1024));
				}
			}
			writer.Write4ByteInteger(capacity);
			writer.Write4ByteInteger(freeSpace);

			WriteAssetVersion(writer, status.CustomerBuild.BuildName, status.CustomerBuild.BuildMajor, status.CustomerBuild.BuildMinor);
			WriteAssetVersion(writer, status.MapDataBuild.BuildName, status.MapDataBuild.BuildMajor, status.MapDataBuild.BuildMinor);
			WriteAssetVersion(writer, status.ShellConfigName, status.ShellConfigVersionMajor, status.ShellConfigVersionMinor);
			string[] image = Utility.WinCeImageVersion.ToString(System.Globalization.CultureInfo.InvariantCulture).Split('.');
			WriteAssetVersion(writer, Utility.WinCeImageProduct, Convert.ToInt32(image[0]), image.Length > 1 ? Convert.ToInt32(image[1]) : 0);
			writer.WriteByte((byte)status.MapDllBuild.BuildMajor);
			writer.WriteByte((byte)status.MapDllBuild.BuildMinor);
			writer.WriteByte((byte)Environment.OSVersion.Version.Major);
			writer.WriteByte((byte)Environment.OSVersion.Version.Minor);

			writer.WriteByte((byte)ASSET_ASSEMBLIES.Length);
			foreach (string assemblyName in ASSET_ASSEMBLIES)
			{
				int major = 0;
				int minor = 0;
				try
				{
					Version version = System.Reflection.AssemblyName.GetAssemblyName(SatelliteFile.ResolveFileName(assemblyName)).Version;
					major = version.Major;
					minor = version.Minor;
				}
				catch (Exception)
				{
					_log.DebugFormat("can't find assembly {0}", assemblyName);
				}
				WriteAssetVersion(writer, assemblyName, major, minor);
			}
		}

		private static void WriteAssetVersion(ByteStreamWriter writer, string name, int major, int minor)
		{
			writer.WriteASCIIStringDelimited(name, -1, 0x12);
			writer.WriteByte((byte)major);
			writer.WriteByte((byte)minor);
		}

		/// <summary>
		/// Versions the MCC has for this unit (generic protocol): the WinCE shell, the NEC firmware
		/// and the shell configuration.
		/// </summary>
		protected void CheckForUpdates(int winCeMajor, int winCeMinor, int necMajor, int necMinor, int shellConfigMajor, int shellConfigMinor)
		{
			try
			{
				IStatusModel status = GetModel("Status") as IStatusModel;
				if (status != null && status.CustomerBuild != null)
				{
					CheckForUpdate(WINCE_DOWNLOAD_PROVIDER_NAME, winCeMajor, winCeMinor, status.CustomerBuild.BuildMajor, status.CustomerBuild.BuildMinor, true);
				}
				else
				{
					CheckForUpdate(WINCE_DOWNLOAD_PROVIDER_NAME, winCeMajor, winCeMinor, 0, 0, false);
				}
				CheckForUpdate(NEC_DOWNLOAD_PROVIDER_NAME, necMajor, necMinor, 0, 0, false);
				if (status != null)
				{
					CheckForUpdate(SHELL_CONFIG_DOWNLOAD_PROVIDER_NAME, shellConfigMajor, shellConfigMinor, status.ShellConfigVersionMajor, status.ShellConfigVersionMinor, true);
				}
				else
				{
					CheckForUpdate(SHELL_CONFIG_DOWNLOAD_PROVIDER_NAME, shellConfigMajor, shellConfigMinor, 0, 0, false);
				}
			}
			catch (Exception ex)
			{
				_log.Error("CheckForUpdates failed", ex);
			}
		}

		/// <summary>
		/// Versions the MCC has for this unit (protocol 2): the fleet configuration (compared with
		/// the shell configuration) and the terminal software (compared with the WinCE shell).
		/// </summary>
		protected void CheckForUpdates(int fleetMobile, int fleetData, int terminalMobile, int terminalData)
		{
			try
			{
				IStatusModel status = GetModel("Status") as IStatusModel;
				if (status != null && status.CustomerBuild != null)
				{
					CheckForUpdate(WINCE_DOWNLOAD_PROVIDER_NAME, terminalMobile, terminalData, status.CustomerBuild.BuildMajor, status.CustomerBuild.BuildMinor, true);
					CheckForUpdate(SHELL_CONFIG_DOWNLOAD_PROVIDER_NAME, fleetMobile, fleetData, status.ShellConfigVersionMajor, status.ShellConfigVersionMinor, true);
				}
				else
				{
					CheckForUpdate(WINCE_DOWNLOAD_PROVIDER_NAME, terminalMobile, terminalData, 0, 0, false);
					CheckForUpdate(SHELL_CONFIG_DOWNLOAD_PROVIDER_NAME, fleetMobile, fleetData, 0, 0, false);
				}
			}
			catch (Exception ex)
			{
				_log.Error("CheckForUpdates failed", ex);
			}
		}

		/// <summary>
		/// A version newer than the running one (or any version when the running one is unknown)
		/// goes to the download provider of that name, which then asks for its header; without a
		/// "DownloadUpdates" service or provider it is only logged. 0.0 means the MCC has none.
		/// </summary>
		private void CheckForUpdate(string providerName, int major, int minor, int runningMajor, int runningMinor, bool runningKnown)
		{
			if (major == 0 && minor == 0)
			{
				return;
			}
			if (runningKnown && (major < runningMajor || (major == runningMajor && minor <= runningMinor)))
			{
				_log.DebugFormat("{0} {1}.{2} is up to date (MCC has {3}.{4})", providerName, runningMajor, runningMinor, major, minor);
				return;
			}

			if (runningKnown)
			{
				_log.InfoFormat("MCC has {0} {1}.{2}, running {3}.{4}", providerName, major, minor, runningMajor, runningMinor);
			}
			else
			{
				_log.InfoFormat("MCC has {0} {1}.{2}, running version unknown", providerName, major, minor);
			}

			IDownloadUpdateService service = ServicesList.Instance["DownloadUpdates"] as IDownloadUpdateService;
			if (service != null && service[providerName] != null)
			{
				RequestDownloadHeader(providerName);
			}
			else
			{
				_log.InfoFormat("No download provider {0} configured, update not downloaded", providerName);
			}
		}

		#endregion

		#region UI thread callbacks (UISafeInvoker)

		protected void SafeLoginStatusChanged(object[] arguments)
		{
			MccLoginStatusEvent handler = OnMccLoginStatus;
			if (handler != null)
			{
				handler((bool)arguments[0], (string)arguments[1]);
			}
		}

		protected void SafePredefinedFunction(object[] arguments)
		{
			MccPredefinedFunctionDelegate handler = OnPredefinedFunction;
			if (handler != null)
			{
				handler((PredefinedFunction)arguments[0], (bool)arguments[1], (byte[])arguments[2]);
			}
		}

		protected void SafeDelayReasonChanged(object[] arguments) { RaiseList(OnDelayReasonList, arguments); }
		protected void SafeDeliveryQuestions(object[] arguments) { RaiseList(OnDeliveryQuestions, arguments); }
		protected void SafeDivisionChanged(object[] arguments) { RaiseList(OnDivisionList, arguments); }
		protected void SafeFuelStations(object[] arguments) { RaiseList(OnFuelStations, arguments); }
		protected void SafeGenericListChanged(object[] arguments) { RaiseList(OnGenericList, arguments); }
		protected void SafeJobTemplateChanged(object[] arguments) { RaiseList(OnJobTemplates, arguments); }
		protected void SafeMassSchemeList(object[] arguments) { RaiseList(OnMassSchemeList, arguments); }
		protected void SafeMultiList(object[] arguments) { RaiseList(OnMultiList, arguments); }
		protected void SafePalletTypeChanged(object[] arguments) { RaiseList(OnPalletTypeList, arguments); }
		protected void SafePickupQuestions(object[] arguments) { RaiseList(OnPickupQuestions, arguments); }
		protected void SafePostTrip(object[] arguments) { RaiseList(OnPostTrip, arguments); }
		protected void SafePreTrip(object[] arguments) { RaiseList(OnPreTrip, arguments); }
		protected void SafePreDefinedMessagesChanged(object[] arguments) { RaiseList(OnPredefinedMessagesList, arguments); }
		protected void SafeRejectReasonChanged(object[] arguments) { RaiseList(OnRejectReasonList, arguments); }
		protected void SafeTrailerChanged(object[] arguments) { RaiseList(OnTrailerList, arguments); }
		protected void SafeVehicleUsageChanged(object[] arguments) { RaiseList(OnVehicleUsageList, arguments); }

		protected void SafeAddressBookChanged(object[] arguments) { RaiseOwnerList(OnAddressBook, arguments); }
		protected void SafeDriverEmailChanged(object[] arguments) { RaiseOwnerList(OnDriverEmailAddress, arguments); }
		protected void SafeFleetEmailChanged(object[] arguments) { RaiseOwnerList(OnFleetEmailAddress, arguments); }
		protected void SafePhoneBookChanged(object[] arguments) { RaiseOwnerList(OnPhoneBook, arguments); }

		private static void RaiseList(ListReceivedEvent handler, object[] arguments)
		{
			if (handler != null)
			{
				handler(arguments[0]);
			}
		}

		private static void RaiseOwnerList(OwnerListReceivedEvent handler, object[] arguments)
		{
			if (handler != null)
			{
				handler(arguments[0], Convert.ToInt32(arguments[1]));
			}
		}

		/// <summary>
		/// Marks a packet received from the MCC (time, MCCPacketType).
		/// </summary>
		protected void SafePacketReceived(object[] arguments)
		{
			_log.DebugFormat("{0}: {1} received at {2}", _name, arguments[1], arguments[0]);
			MccPacketReceivedEvent handler = OnPacketReceived;
			if (handler != null)
			{
				handler((DateTime)arguments[0], (MCCPacketType)arguments[1]);
			}
		}

		/// <summary>
		/// A driver message: id, text, reply wanted, name, address, phone, latitude, longitude, expiry.
		/// </summary>
		protected void SafeDriverMessage(object[] arguments)
		{
			_log.InfoFormat("{0}: driver message {1} received: {2}", _name, arguments[0], arguments[1]);
			DriverMessageEvent handler = OnDriverMessage;
			if (handler != null)
			{
				handler((int)arguments[0], (string)arguments[1], (bool)arguments[2], (string)arguments[3], (string)arguments[4],
					(string)arguments[5], Convert.ToDouble(arguments[6]), Convert.ToDouble(arguments[7]), (DateTime)arguments[8]);
			}
		}

		/// <summary>
		/// An error from the MCC: code, text, associated data.
		/// </summary>
		protected void SafeErrorMessage(object[] arguments)
		{
			_log.InfoFormat("{0}: error message {1} received: {2}", _name, arguments[0], arguments[1]);
			ErrorMessageEvent handler = OnErrorMessage;
			if (handler != null)
			{
				handler((int)arguments[0], (string)arguments[1], (string)arguments[2]);
			}
		}

		protected void SafeTrailerQueryReply(object[] arguments)
		{
			TrailerQueryReplyEvent handler = OnTrailerQueryReply;
			if (handler != null)
			{
				handler((TrailerItem)arguments[0]);
			}
		}

		/// <summary>
		/// A job from the MCC: the job (with its legs and actions), its original dispatch id.
		/// </summary>
		protected void SafeJob(object[] arguments)
		{
			IJob job = (IJob)arguments[0];
			_log.InfoFormat("{0}: job {1} received", _name, job.DispatchId);
			JobEvent handler = OnJob;
			if (handler != null)
			{
				handler(job, Convert.ToInt32(arguments[1]));
			}
		}

		/// <summary>
		/// A job cancelled: dispatch id, message (null when none).
		/// </summary>
		protected void SafeDeleteJob(object[] arguments)
		{
			_log.InfoFormat("{0}: job {1} cancelled", _name, arguments[0]);
			DeleteJobEvent handler = OnDeleteJob;
			if (handler != null)
			{
				handler((int)arguments[0], (string)arguments[1]);
			}
		}

		/// <summary>
		/// Legs added to jobs.
		/// </summary>
		protected void SafeLegs(object[] arguments)
		{
			LegsEvent handler = OnLegs;
			if (handler != null)
			{
				handler((List<ILeg>)arguments[0]);
			}
		}

		/// <summary>
		/// Legs deleted: dispatch id, leg ids, message (null when none).
		/// </summary>
		protected void SafeDeleteLeg(object[] arguments)
		{
			_log.InfoFormat("{0}: legs of job {1} deleted", _name, arguments[0]);
			DeleteLegEvent handler = OnDeleteLeg;
			if (handler != null)
			{
				handler((int)arguments[0], (List<int>)arguments[1], (string)arguments[2]);
			}
		}

		protected void SafeNewLegIds(object[] arguments)
		{
			NewLegIdsEvent handler = OnNewLegIds;
			if (handler != null)
			{
				handler((SendCreatedLegIdSegment)arguments[0]);
			}
		}

		protected void SafeNewJobActionIds(object[] arguments)
		{
			NewJobActionIdsEvent handler = OnNewJobActionIds;
			if (handler != null)
			{
				handler((SendCreatedJobActionIdSegment)arguments[0]);
			}
		}

		protected void SafeNewLegActionIds(object[] arguments)
		{
			NewLegActionIdsEvent handler = OnNewLegActionIds;
			if (handler != null)
			{
				handler((SendCreatedLegActionIdSegment)arguments[0]);
			}
		}

		protected void SafeJobHistory(object[] arguments)
		{
			JobHistoryEvent handler = OnJobHistory;
			if (handler != null)
			{
				handler((SendJobHistorySegment)arguments[0]);
			}
		}

		protected void SafeJobHistoryDetailed(object[] arguments)
		{
			JobHistoryDetailedEvent handler = OnJobHistoryDetailed;
			if (handler != null)
			{
				handler((SendJobHistoryDetailedSegment)arguments[0]);
			}
		}

		#endregion
	}
}
