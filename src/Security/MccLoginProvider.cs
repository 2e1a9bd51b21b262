using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using log4net;
using MelbeMex.Transport.CE.API;
using MelbeMex.Transport.CE.API.Events;
using MelbeMex.Transport.CE.Core;
using MelbeMex.Transport.CE.Core.M16;
using MelbeMex.Transport.CE.Core.IO;
using MelbeMex.Transport.CE.Core.Security;
using MelbeMex.Transport.GenericProtocol.Downloads;
using MelbeMex.Transport.GenericProtocol.Logistics.PreDefinedFunction;
using MelbeMex.Sys;
using MelbeMex.Sys.Config;
using MelbeMex.Sys.Services;
using MelbeMex.Sys.Threading;

namespace MelbeMex.Transport.CE.Gui.Security
{
	/// <summary>
	/// Summary description for MccLoginProvider.
	/// </summary>
	public class MccLoginProvider : IDriverInfoProvider, ILoginProvider, IProvider, IDisposable, IVersion, ITaskCreator, IAlertCreator, IRunnable
	{
		private string _name;
		private IUser _user;
		private string _lastDriverName;
		private string _lastDriverLoginID;
		private DateTime? _lastLogoffTime;
		private DateTime? _lastLoginTime;
		private bool _lastDriverFatigueRoundDownLogoff;
		private IUser _userProcessing;
		private ProcessStatus _status;
		private IMccDataHandler _dataHandler;
		private Task _task;
		private Task _forcedLogoutTask;
		private bool _forcedLogoutTaskStopped;
		private bool _promptOdometer;
		private int _odometer;
		private Dictionary<string, CachedLogin> _cachedLogins;
		private string _cachedLoginFileName;
		private int _cachedTimeoutDays;
		private CachedLogin _loginProcessing;
		private int _autoLogoffAfterIgnitionTime;
		private System.Threading.Timer _autoLogoffTimer;
		private Alert _autoLogoffAlert;
		private System.Threading.Timer _autoLogoffCancelTimer;
		private IM16Service _m16;
		private bool _saveLoginStateBetweenReboots;
		private string _lastUserName;
		private bool _enforceTimeSyncBeforeLogin;
		private DateTime? _lastLoginAttempt;
		private int _lastLoginDeviceTime;
		private int _lastDriverID;
		private bool _currentlySavingCachedLogin;
		private bool _newCachedLoginToSaveRequest;
		private WinCEProcess _winCEProcess;
		private int _lastDriverFatigueIntType = 15;

		/// <summary>
		/// This lock guards the two save flags shared by callers and the worker. The second lock
		/// serialises the file writes.
		/// </summary>
		private readonly object _syncLockSaveCachedLogin = new object();
		private readonly object _syncLockSaveCachedLoginThread = new object();

		private readonly System.Threading.Timer _powerOffTimer;

		static ILog _log = LogManager.GetLogger(typeof(MccLoginProvider));

		public MccLoginProvider()
		{
			// Created disabled; only RequestPowerOff starts it.
			_powerOffTimer = new System.Threading.Timer(PowerOffTimerCallBack, null, Timeout.Infinite, Timeout.Infinite);
		}

		/// <summary>
		/// Last login time
		/// </summary>
		public DateTime? LastLoginTime => _lastLoginTime;

		#region ILoginProvider Members

		/// <summary>
		/// Provide a user name and password
		/// </summary>
		/// <param name="username"></param>
		/// <param name="password"></param>
		public void Login(string username, string password)
		{
			try 
			{
				// A new login stops any power-off counting down after the previous logout.
				CancelPowerOff();
				AddEventHandlers();

				// A second login is refused only while a user is fully logged in and no step such
				// as pre-trip questions is in progress. The refusal reports LoggedOut for the
				// requested name and leaves the current user logged in.
				if (_user != null && _status == ProcessStatus.None && _dataHandler.Status == LoginStatus.LoggedIn)
				{  // already logged in
                    _log.DebugFormat("User {0} already logged in, can only have one user", _user.UserName);
                    MelbeMex.Transport.CE.API.LoginResult result = new MelbeMex.Transport.CE.API.LoginResult("A User is already logged in, can only have one user at a time", CreateUser(username, password, null), LoginStatus.LoggedOut);
                    FireLoginStatusEvent(result);
				}
                else if(_useScreens)
                {
				    DisplayUserInputScreen();
               }
                else
                {
                    // just try to login
                    OnLoginData(username, password, _odometer);
                }
            }
            catch (Exception ex)
            {
                _log.ErrorFormat("Login threw an exception: {0}", ex.Message);
                FireLoginStatusEvent(new MelbeMex.Transport.CE.API.LoginResult(ex.Message, CreateUser(username, password, null), LoginStatus.LoggedOut));
                return;
            }

        }

		/// <summary>
		/// Checks the login status of the named user
		/// </summary>
		/// <param name="username">The user name to be checked.</param>
		/// <returns></returns>
		public IUser IsLoggedIn(string username)
		{
			if (_user != null && _user.UserName.Equals(username) && _dataHandler.Status == LoginStatus.LoggedIn)
			{
				return _user;
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Returns a list of users currently logged in by this provider
		/// </summary>
		/// <returns></returns>
		public IUser[] UsersLoggedIn()
		{
			if (_user != null)
				return new IUser[] { _user };
			else
				return new IUser[0];
		}

		/// <summary>
		/// Returns the driver info for the current driver.
		/// </summary>
		/// <returns></returns>
		public IDriverInfo GetDriverInfo()
		{
			// Null when nobody is logged in or the user has no cache entry. User name and password
			// must be numeric for the conversion.
			if (_user == null || !_cachedLogins.ContainsKey(_user.UserName))
				return null;
			CachedLogin login = _cachedLogins[_user.UserName];
			return new DriverInfo(login.LoginResponseData.DriverId, Convert.ToInt32(login.UserName), Convert.ToInt32(login.Password), login.LoginTime.ToUniversalTime(), login.LoginResponseData.DriverName);
		}

		/// <summary>
		/// Logs out the named user
		/// </summary>
		/// <param name="username"></param>
		public void Logout(string username)
		{
			AddEventHandlers();
			if (IsLoggedIn(username) != null)
			{  // can't logout if not logged in
				Logout();
			}
			else
			{
				LoginResult result = new LoginResult(string.Format("Can't Logout as {0} is not logged in", username), CreateUser(username, null, null), LoginStatus.LoggedOut);
				FireLoginStatusEvent(result);
			}
		}

		/// <summary>
		/// Logs out all users
		/// </summary>
		public void LogoutAllUsers()
		{
			AddEventHandlers();

			if (_user != null)
			{  // can't logout if not logged in
				Logout();
			}
		}

		/// <summary>
		/// Event fired when the status of a user has changed.
		/// </summary>
		public event LoginStatusChanged OnLoginStatusChanged;

		/// <summary>
		/// Is a login in proccess?
		/// </summary>
		public bool IsLoginInProcess
		{
			// True from the start of a login until it completes or fails, including while pre-trip
			// questions are shown.
			get	
			{
				if (_userProcessing != null)
					return true;
				else
					return false;
			}
		}

		/// <summary>
		/// Sets or gets if the login state is saved after power down
		/// </summary>
		public bool SaveLoginStateBetweenReboots
		{
			get { return _saveLoginStateBetweenReboots; }
			set { _saveLoginStateBetweenReboots = value; }
		}

		/// <summary>
		/// Gets if the system forces the time to sync before login
		/// </summary>
		public bool EnforceTimeSyncBeforeLogin
		{
			get { return _enforceTimeSyncBeforeLogin; }
		}
		#endregion

		public void SetFatigueInfo(int intType, bool roundBackLogoffTime)
		{
			// The file is only rewritten when a value actually changes.
			if(_lastDriverFatigueRoundDownLogoff != roundBackLogoffTime || _lastDriverFatigueIntType != intType)
			{
				_lastDriverFatigueRoundDownLogoff = roundBackLogoffTime;
				_lastDriverFatigueIntType = intType;
				SaveCachedLogins();
			}
		}

		#region IProvider Members

		/// <summary>
		/// Return the name of this object, used to look it up within the serviceslist object
		/// </summary>
		public string Name => _name;

		/// <summary>
		/// Provide a description of this object
		/// </summary>
		public string Description => "logs into the MCC";

		/// <summary>
		/// Initialise the provider
		/// </summary>
		/// <param name="name"></param>
		/// <param name="configSection"></param>
		public void Initialise( string name, IConfigSection  configSection  )
		{
			_name = name;
            _autoLogoffAfterIgnitionTime = configSection["AutoLogoffAfterIgnitionTimeout", 0];
			_saveLoginStateBetweenReboots = configSection["SaveLoginStateBetweenReboots", false];
			_enforceTimeSyncBeforeLogin = configSection["EnforceTimeSyncBeforeLogin", false];
			_useScreens = configSection["UseScreens", true];
			_status = ProcessStatus.None;
			_promptOdometer = configSection["PromptOdometer", false];
			_cachedLogins = new Dictionary<string, CachedLogin>();
			_cachedLoginFileName = configSection["LoginCacheFileName", "login.dat"];
			_cachedTimeoutDays = configSection["LoginCacheTimeoutDays", 7];
			LoadCachedLogins();
		    // The user is restored only if their cache entry survived loading. Run then reuses
		    // that entry's login properties.
		    if (_saveLoginStateBetweenReboots && _lastUserName != null && _cachedLogins.ContainsKey(_lastUserName))
		    {
                CachedLogin data = _cachedLogins[_lastUserName];
                _user = CreateUser(_lastUserName, data.Password, data.LoginResponseData);
                SaveCachedLogins();
		    }
		}

		private bool _firstShow = true;
		private bool _useScreens = true;
		/// <summary>
		/// Cleanup and release any resources
		/// </summary>
		public void Dispose()
		{
			if (MccLoginScreen.Instance != null)
				MccLoginScreen.Instance.Dispose();
		}

		#endregion

		/// <summary>
		/// Login status changed, the result is provided for processing.
		/// </summary>
		/// <param name="success"></param>
		/// <param name="message"></param>
		private void OnMccLoginStatusChanged(bool success, string message )
		{
			try
			{
				LoginResult result=null;
				LoginStatus handlerStatus = _dataHandler.Status;

                _log.DebugFormat("Login Status Changed, success:{0}, message:{1}, handlerStatus:{2}, ProviderStatus:{3}", success, message, handlerStatus, _status);

					// A success while LoggedIn is a completed login. A success while LoggedOut is
					// a completed logout. A success with Error is a logout forced from the MCC
					// side. A failure reports against the pending user if there is one.
					if (success)
				{  // login/logout success
					if (handlerStatus == LoginStatus.LoggedIn)
					{  // logged in
						_lastLoginTime = DateTime.UtcNow; 
						SaveLogin(_dataHandler.LoginData, _dataHandler.AllowFreeDial);
						// A true return means pre-trip questions are showing. The LoggedIn event
						// is then deferred to OnPreTripQuestionsAnswered, so nothing is fired
						// here.
						if (_status == ProcessStatus.AwaitingMccResponse)
						{
							if(SuccessfulLogin())
								return;
						}
					}
					else if (handlerStatus == LoginStatus.LoggedOut && _user != null)
					{   								

					    bool ignitionOff = false;

                        IModelList models = ServicesList.Instance["Models"] as IModelList;
					    if (models != null)
					    {
                            var status = models.GetModel("Status") as IStatusModel;
                            _log.DebugFormat("Ignition {0} ", status.Ignition);
					        if (status.Ignition != TriStateStatus.IGNITION_ON)
					        {
					            ignitionOff = true;   
					        }
					    }

                        _log.DebugFormat("Ignition Off {0} ", ignitionOff);

						// this could have been done via an M16
						var m16 = ServicesList.Instance["M16"] as IM16Service;
					    if (_status == ProcessStatus.MandatoryLogOut)
					    {
					        m16.MccUserLogin(false, Convert.ToInt32(_user.UserName), "", false, m16LoginLogoutType.MCC_MANDATORY_LOG_OUT);
                        }
                        else
                        {
                            m16.MccUserLogin(false, Convert.ToInt32(_user.UserName), "", false, m16LoginLogoutType.MCC);
                        }
					    
					    var postTrip = ServicesList.Instance["PostTrip"] as IPreTripService;
						// Only a logout this provider asked for goes through post-trip questions.
						// The LoggedOut event is then fired from OnPostTripQuestionsAnswered, and
						// result stays null here.
						if (_status == ProcessStatus.AwaitingMccResponse && postTrip != null && postTrip.IsPreTripQuestions && _m16.IsOnWatchList != WatchListStatus.On)
						{  // return success result after the post trip questions have been answered also
							CancelPowerOff();
						    _log.DebugFormat("user {0} Mcclogout success, postTrip questions need to be answered", _user.UserName);
							_status = ProcessStatus.PostTripQuestions;
							_userProcessing = _user;

                            if (_user != null)
                            {
                                if(_dataHandler != null && _dataHandler.LoginData != null)
                                {
                                    _lastDriverName = _dataHandler.LoginData.DriverName;
                                }
                                _lastDriverLoginID = _user.UserName;
                                _lastLogoffTime = DateTime.UtcNow;
                                SetLogoffStatus();
                            }
                            _user = null;
                            SaveCachedLogins();

							postTrip.ShowQuestions(false);
						}
						else
						{
						    IUser loggedOutUser = CreateUser(_user.UserName, _user.Password, null);

                            if (_user != null)
                            {
                                if (_cachedLogins.ContainsKey(_user.UserName))
                                {
                                    _lastDriverName = _cachedLogins[_user.UserName].LoginResponseData.DriverName;
                                }
                                _lastDriverLoginID = _user.UserName;
                                _lastLogoffTime = DateTime.UtcNow;
                                SetLogoffStatus();
                            }
                            _user = null;
						    SaveCachedLogins();

							_log.DebugFormat("user {0} Mcclogout success", loggedOutUser.UserName);                            
							result = new LoginResult(loggedOutUser, handlerStatus);
						    // A mandatory logout after a failed pre-trip answer leaves the power
						    // on.
						    if (_status != ProcessStatus.MandatoryLogOut)
						    {
						        if (_useScreens)
						        {
						            RequestPowerOff();
						        }
						    }
						}
					}
					else if(handlerStatus == LoginStatus.Error )
					{
						if(_winCEProcess != null)
						{
							var fatigueMode  = _winCEProcess.GetModel("Fatigue") as IFatigueModel;
							if(fatigueMode != null && fatigueMode.IsOnBreak == true)
								fatigueMode.ForceEndBreak();
						}
					    var m16 = ServicesList.Instance["M16"] as IM16Service;
						IUser forcedLogout;
						if(_user != null)
						{
							forcedLogout= CreateUser(_user.UserName, _user.Password, null);
							m16.MccUserLogin(false, Convert.ToInt32(_user.UserName), "", false, m16LoginLogoutType.MCC_FORCED_LOG_OUT);
						}
						else
						{
							forcedLogout = CreateUser("Unknown", "", null);
							m16.MccUserLogin(false, -1, "", false, m16LoginLogoutType.MCC_FORCED_LOG_OUT);
						}

						// When the MCC rejected a cached login, that entry is dropped and no
						// logout packet is sent.
						var useCachedDetails = true;
						if (message.Equals(BaseMccDataHandler.FAILED_CACHED_LOGIN))
						{
							RemoveCachedLogin();
							useCachedDetails = false;
						}

						_status = ProcessStatus.None;
						// force logout
					    if (_useScreens)
					    {
					        MccLoginScreen.Instance.ForcedLogout(message);
					        CreateForcedLogoutTask(useCachedDetails);	
					    }
					    else
					    {
                            // Must run before _user is cleared below, because ForceLogout does
                            // nothing without a current user.
                            ForceLogout();
					    }

                        if (_user != null)
                        {
                            if (_dataHandler != null && _dataHandler.LoginData != null)
                            {
                                _lastDriverName = _dataHandler.LoginData.DriverName;
                            }
                            if (_user != null)
                            {
                                _lastDriverLoginID = _user.UserName;
                            }
                            _lastLogoffTime = DateTime.UtcNow;
                            SetLogoffStatus();
                        }
                        _user = null;
                        SaveCachedLogins();

						_log.DebugFormat("user {0} Forced logout", forcedLogout.UserName);                            
						result = new LoginResult(forcedLogout, LoginStatus.LoggedOut);
					}
				}
				else
				{
					IUser userResult;
					// the login has failed, send back result
					if (_userProcessing != null)
					{
						userResult = CreateUser(_userProcessing.UserName, _userProcessing.Password, null);
						_userProcessing = null;
					}
					else
					{
						// With no login pending, a failure is reported for the current user.
						userResult = CreateUser(_user.UserName, _user.Password, null);
					}
					_log.DebugFormat("user {0} Mcclogin error: {1}", userResult.UserName, handlerStatus);
					result = new LoginResult(message, userResult, handlerStatus);
				}

				if (result != null)
				{
					// Every fired result ends the current process. Deferred paths leave result
					// null and keep their status.
					_status = ProcessStatus.None;
					FireLoginStatusEvent(result);
				}
			}
			catch (Exception ex)
			{
				_log.Error(string.Format("Error login status {0} changed success - {1}, message {2}", _dataHandler.Status, success, message), ex);
			}
        }

		private IUser CreateUser(string username, string password, LoginResponseData data)
		{
			return new MccUser(username, password, data);
		}

		/// <summary>
		/// On a cache hit the login completes locally from the cached response, without waiting for
		/// the MCC. On a miss, the status is set before Login is called so the reply is handled as
		/// the answer to this request.
		/// </summary>
		private void MccLogin( string username, string password, int odometer, bool terminalLogin )
		{
			try
			{
				_userProcessing = CreateUser(username, password, null);
				_loginProcessing = new CachedLogin();
				_loginProcessing.UserName = username;
				_loginProcessing.Password = password;
                _log.DebugFormat("start user {0} Mcclogin", _userProcessing.UserName);

				// check to see if cached login can happen
				if (CheckChacheForUser())
				{	
					_dataHandler.SendCachedLoginPacket(username, password, odometer, _cachedLogins[_loginProcessing.UserName].LoginResponseData, _cachedLogins[_loginProcessing.UserName].AllowFreeDial, true);
					SuccessfulLogin();
				}
				else
				{	
					_status = ProcessStatus.AwaitingMccResponse;
					// Kept for a mandatory logout, should a pre-trip answer be wrong.
					_odometer = odometer;
					_dataHandler.Login(username, password, odometer, terminalLogin);
				}
			}
			catch(Exception ex)
			{
                _log.Error("Login threw an exception:", ex);
				FireLoginStatusEvent(new LoginResult(ex.Message, _userProcessing, LoginStatus.LoggedOut));
				_userProcessing = null;
                return;
			}
		}

		private void DisplayUserInputScreen()
		{
            _log.DebugFormat("display Mcclogin screen, status {0}", _status);

			// check this to see if it was a forced login
			if (_status == ProcessStatus.PreTripQuestions)
			{
				var preTrip = ServicesList.Instance["PreTrip"] as IPreTripService;
				preTrip.ShowQuestions(false);
			}
			else
			{
				CreateLoginTask();
				MccLoginScreen.Instance.ShowLoginScreen();
			}
		}

		private void AddEventHandlers()
		{
			// Subscriptions are made once, and only when screens are used. Ignition changes, and
			// so auto logoff, are only seen in that case.
			if (_firstShow && _useScreens)
			{  // register for the events
				MccLoginScreen.Instance.OnLoginData += OnLoginData;
				MccLoginScreen.Instance.OnLogoutData += OnLogoutData;
				MccLoginScreen.Instance.OnScreenVisible += OnLoginScreenVisible;
				MccLoginScreen.Instance.PromptOdometer = _promptOdometer;
				MccLoginScreen.Instance.OnForceLogoutAck += OnForceLogoutAck;
				MccLoginScreen.Instance.OnAutoLogoutCancelled += OnAutoLogoutCancelled;
				var preTrip = ServicesList.Instance["PreTrip"] as IPreTripService;
				if (preTrip != null)
				{
					preTrip.OnQuestionsAnswered += OnPreTripQuestionsAnswered;
					preTrip.OnQuestionAnsweredIncorrectly += OnPreTripQuestionAnsweredIncorrectly;
				}
				var postTrip = ServicesList.Instance["PostTrip"] as IPreTripService;
				if (postTrip != null)
				{
					postTrip.OnQuestionsAnswered += OnPostTripQuestionsAnswered;
				}

				var models = ServicesList.Instance["Models"] as IModelList;
				var status = models.GetModel("Status") as IStatusModel;
				if (status != null)
				{
					status.OnIgnitionChanged += OnIgnitionChanged;
				}
				_firstShow = false;
			}
		}

		private void OnLoginScreenVisible(bool hidden)
		{
			if (hidden)
				StopLoginTask();
			else
				CreateLoginTask();
		}

		private void OnLoginData( string username, string password, int odometer )
		{
			MccLogin(username, password, odometer, true);
		}

		private void OnLogoutData( int odometer)
		{
			// odometer updated in status model after the odometer screen hides
			_status = ProcessStatus.AwaitingMccResponse; 
			_dataHandler.Logout(odometer);
		}

		private void FireLoginStatusEvent(LoginResult result)
		{
			OnLoginStatusChanged?.Invoke(_name, result);
		}

		/// <summary>
		/// TaskStopped is unsubscribed first, so it does not run for a task finished here.
		/// </summary>
		private void StopLoginTask()
		{
			if (_task != null)
			{
				_task.TaskStopped -= TaskStopped;
				_task.FinishTask();
				_task = null;
			}
		}

		/// <summary>
		/// Completes the login deferred by SuccessfulLogin. Clearing the last-logoff details, then
		/// saving, replaces the pending pre-trip line with the user line.
		/// </summary>
		private void OnPreTripQuestionsAnswered()
		{
			_user = CreateUser(_userProcessing.UserName, _userProcessing.Password, _dataHandler.LoginData);
			_lastDriverName = null;
			_lastDriverLoginID = null;
			_lastLogoffTime = null;
			_userProcessing = null;
			SaveCachedLogins();

			_log.DebugFormat("PreTrip Questions answered, complete login for user {0}", _user.UserName);

			_status = ProcessStatus.None;
			LoginResult result = new LoginResult(_user, LoginStatus.LoggedIn);
			FireLoginStatusEvent(result);
		}

		/// <summary>
		/// MandatoryLogOut makes the LoggedOut reply send MCC_MANDATORY_LOG_OUT and skip the
		/// power-off request.
		/// </summary>
		private void OnPreTripQuestionAnsweredIncorrectly()
		{
			_user = CreateUser(_userProcessing.UserName, _userProcessing.Password, _dataHandler.LoginData);
			_log.DebugFormat("PreTrip Question answered incorrectly, force logout for user {0}", _user.UserName);

			_status = ProcessStatus.MandatoryLogOut;
			_dataHandler.Logout(_odometer);
			_userProcessing = null;

			// If we are sending cache login packets then no response will ever be received so pass back a failure
			if (_dataHandler.IsLoginCacheBeingProcessed)
			{
				_status = ProcessStatus.None;
				FireLoginStatusEvent(new LoginResult(_user, LoginStatus.LoggedOut));
                if (_user != null)
                {
                    _lastDriverName = _dataHandler.LoginData.DriverName;
                    _lastDriverLoginID = _user.UserName;
                    _lastLogoffTime = DateTime.UtcNow;
                    SetLogoffStatus();
                }
                _user = null;
                SaveCachedLogins();
				_dataHandler.ClearCachedLogin();
			}
		}

		/// <summary>
		/// Completes the logout deferred in OnMccLoginStatusChanged. Power-off is requested here
		/// even when screens are off.
		/// </summary>
		private void OnPostTripQuestionsAnswered()
		{
			_user = null;
			SaveCachedLogins();
			if (_userProcessing != null)
			{
				_log.DebugFormat("PostTrip Questions answered, complete logout for user {0}", _userProcessing.UserName);
			}
			else
			{
				_log.Debug("PostTrip Questions answered, complete logout for user NULL ");
			}


			_status = ProcessStatus.None;
			LoginResult result = new LoginResult(_userProcessing, LoginStatus.LoggedOut);
			_userProcessing = null;
			FireLoginStatusEvent(result);

			RequestPowerOff();

		}				

		private void CreateLoginTask()
		{
			if (_task == null)
			{
				// The login task runs for 120 s.
				_task = new Task(TaskPriority.Priority0, 120 * 1000, "LoginTask", false);

				_task.TaskStopped += TaskStopped;

				NewTaskCreated?.Invoke(_task);
			}
		}

		private void TaskStopped(Task task)
		{
			_task.TaskStopped -= TaskStopped;
			_task = null;
		}

		private void CreateForcedLogoutTask(bool sendLogout)
		{
			if (_forcedLogoutTask == null)
			{
                // The forced-logout task runs for 240 s.
                _forcedLogoutTask = new Task(TaskPriority.Priority1, 240 * 1000, "ForcedLogoutTask", true);
				// Reset before the task is announced and the logout sent. If either stops the
				// task, the login screen is not shown.
				_forcedLogoutTaskStopped = false;
				_forcedLogoutTask.TaskRestarted += ForcedLogoutTaskRestarted;
				_forcedLogoutTask.TaskStopped += ForcedLogoutTaskStopped;

				NewTaskCreated?.Invoke(_forcedLogoutTask);
				if (sendLogout)
				{  // send the logout packet to the server
					ForceLogout();
				}
				if (!_forcedLogoutTaskStopped)
				{
					MccLoginScreen.Instance.ShowLoginScreen();
				}
			}
		}

		private bool ForcedLogoutTaskRestarted(Task task)
		{
			MccLoginScreen.Instance.ShowLoginScreen();
			return true;
		}

		private void ForcedLogoutTaskStopped(Task task)
		{
			_forcedLogoutTaskStopped = true;
		}

		private void OnForceLogoutAck()
		{
			if (_forcedLogoutTask != null)
			{
				_forcedLogoutTask.FinishTask();
				_forcedLogoutTask.TaskRestarted -= ForcedLogoutTaskRestarted;
				_forcedLogoutTask.TaskStopped -= ForcedLogoutTaskStopped;
				_forcedLogoutTask = null;
			}
		}

		private void Logout()
		{
			var models = ServicesList.Instance["Models"] as IModelList;
			var status = models.GetModel("Status") as IStatusModel;
            
			var odometer = 0;
			if (status != null)
			{
				odometer = status.Odometer;
			}
			
			// The logout waits for an odometer only if one is required, none is known yet and the
			// unit is not on the watch list. OnLogoutData then finishes it.
			if (_m16.IsOnWatchList != WatchListStatus.On && _promptOdometer && odometer == 0)
			{  // pop odometer screen to prompt for odometer
				MccLoginScreen.Instance.ShowLogoutScreen();
				return;
			}
			
			_status = ProcessStatus.AwaitingMccResponse;
			_dataHandler.Logout(odometer);
			
		}

		private void ForceLogout()
		{
			if (_user != null)
			{
				var models = ServicesList.Instance["Models"] as IModelList;
				var status = models.GetModel("Status") as IStatusModel;
				var odometer = 0;
				if (status != null)
				{
					odometer = status.Odometer;
				}
				_status = ProcessStatus.AwaitingMccResponse;	
				_dataHandler.Logout(odometer);
			}
		}

		/// <summary>
		/// Fired when a predefined function is starting. Handlers must check
		/// the is a pre-defined function they know and handle it.
		/// </summary>
		/// <param name="function"></param>
		/// <param name="start"></param>
		/// <param name="parameters"></param>
		private void PredefinedFunctionStart(PredefinedFunction function, bool start, byte[] parameters)
		{
			if(function == PredefinedFunction.ClearCachedLogin)
			{
				// Cleared under the same lock the save worker takes to copy the entries, so a
				// write never sees a half-cleared cache.
				lock (_cachedLogins)
				{
					_cachedLogins.Clear();
				}
				SaveCachedLogins();
				// A single byte 1 is the reply payload for this function.
				_dataHandler.SendPredefinedFunctionResult(function, true, new byte[] { 1 });
			}
		}

		/// <summary>
		/// Reply with their login details
		/// </summary>
		/// <returns>True if a pre trip was found for the user and is being displayed</returns>
		private bool SuccessfulLogin()
		{
			// The user name and password are converted with Convert.ToInt32, so non-numeric values
			// throw.
			var m16 = ServicesList.Instance["M16"] as IM16Service;
			m16.MccUserLogin(true, Convert.ToInt32(_userProcessing.UserName), _dataHandler.LoginData.DriverName, false, m16LoginLogoutType.MCC_PROMPTED);

			StopLoginTask();

			_lastDriverName = null;
			_lastLogoffTime = null;
			var preTrip = ServicesList.Instance["PreTrip"] as IPreTripService;
			if (preTrip != null && (preTrip.IsPreTripQuestions || _dataHandler.LoginData.NewPreTrip))
			{
				_log.DebugFormat("user {0} Mcclogin Timed out using cached login, pretrip questions need to be answered", _userProcessing.UserName);
				// return success result after the post trip questions have been answered also
				_status = ProcessStatus.PreTripQuestions;
				_lastLoginAttempt = _dataHandler.LastLoginLogoffGpsTime;
				_lastLoginDeviceTime = _dataHandler.LastLoginLogoffTime;
				_lastDriverID = _dataHandler.LoginData.DriverId;

				SaveCachedLogins();
				preTrip.ShowQuestions(false);
				return true;
			}
			else
			{
				_user = CreateUser(_userProcessing.UserName, _userProcessing.Password, _dataHandler.LoginData);
				_userProcessing = null;
				SaveCachedLogins();

				_log.DebugFormat("user {0} successfully logged in and cache updated", _user.UserName);
				FireLoginStatusEvent(new LoginResult( _user, LoginStatus.LoggedIn));
			}
			return false;

		}

		/// <summary>
		/// Unknown means a driver logged in through the M16. The same user is ignored. A different
		/// user forces the current one out, then logs the new one in with the driver id as user
		/// name and the pin as password. Removed logs out a current user who logged into another
		/// vehicle.
		/// </summary>
		private void OnM16LoginStateChanged(int driverUserId, int pin, M16LoginType loginType)
		{
			switch(loginType)
			{
				case M16LoginType.Unknown:
					if (_user != null)
					{
						if (_user.UserName.Equals(driverUserId.ToString()))
						{
							return;
						}
						else
						{
							ForceLogout();
						}
					}
					var models = ServicesList.Instance["Models"] as IModelList;
					var status = models.GetModel("Status") as IStatusModel;
					var odometer = 0;
					if (status != null)
					{
						odometer = status.Odometer;
					}
					MccLogin(driverUserId.ToString(), pin.ToString(), odometer, false); // start login process
					break;
				case M16LoginType.Removed:
					if (_user != null && _user.UserName.Equals(driverUserId.ToString()))
					{
						ForceLogout();
						MccLoginScreen.Instance.ForcedLogout("You have been logged out as you have logged into another vehicle");
						CreateForcedLogoutTask(false);							
					}
					break;
	
			}
		}

		#region IVersion Members

		/// <summary>
		/// Return version number as a string
		/// </summary>
		public string VersionNumber => $"{MajorNumber}.{MinorNumber}";

		/// <summary>
		/// Returns the major version number of this object
		/// </summary>
		public int MajorNumber => GetType().Assembly.GetName().Version.Major;

		/// <summary>
		/// Returns the minor version number of this object
		/// </summary>
		public int MinorNumber => GetType().Assembly.GetName().Version.Minor;

		/// <summary>
		/// Return the date this version was built on
		/// </summary>
		public DateTime Date
		{
			// This is the creation time of the assembly file, not a stamp inside it.
			get
			{
				var exeFile = GetType().Assembly.ManifestModule.FullyQualifiedName;
				var fileInfo = new FileInfo(exeFile);
				return fileInfo.CreationTime;

			}
		}

		#endregion

		#region ITaskCreator Members

		/// <summary>
		/// Creates two new tasks once for login, and once for driver attention required
		/// </summary>
		public event TaskCreated NewTaskCreated;

		/// <summary>
		/// Return the most important task from this provider
		/// </summary>
		public Task CurrentTask => _task ?? _forcedLogoutTask;

		#endregion

		#region Cache logins

		/// <summary>
		/// Loads the cached logins file.  
		/// </summary>
		private void LoadCachedLogins()
		{
			if (ReadDatFile.FileExists(_cachedLoginFileName))
			{
				ReadDatFile reader = null;
				try
				{
					try
					{
						reader = new ReadDatFile(_cachedLoginFileName, true);
						// If this read throws, the file is read again with the other constructor
						// flag. It is then saved at once, so it is rewritten in the format the
						// writer produces.
						ReadCachedLogins(reader);
					}
					catch
					{
						// could have failed because a new field was added with a different encoding the old one.
						reader?.Close();
						reader = new ReadDatFile(_cachedLoginFileName, false);
						ReadCachedLogins(reader);
						reader.Close();
						reader = null;
						// The reader is closed and nulled first so the finally block does not
						// close it twice.
						SaveCachedLogins();
					}
				}
				catch (Exception ex)
				{
					_log.ErrorFormat("unable to load {0}. {1}", _cachedLoginFileName, ex.Message);
				}
				finally
				{
					if (reader != null)
						reader.Close();
				}
			}
		}

		private void ReadCachedLogins(ReadDatFile reader)
		{
			{
				var count = reader.ReadNextLineAsInt();
				for (var i = 0; i < count; i++)
				{
					try
					{
						var cachedLogin = new CachedLogin();
						reader.SplitNextLine('|');
						cachedLogin.UserName = reader.ReadNextSplitAsString();
						cachedLogin.Password = reader.ReadNextSplitAsString();
						cachedLogin.LoginTime = reader.ReadNextSplitAsDateTime();
						var driverName = reader.ReadNextSplitAsString();
						var loadType = reader.ReadNextSplitAsString();
						var mccUrl = reader.ReadNextSplitAsString();
						var mccService = reader.ReadNextSplitAsString();
						var mccPassword = reader.ReadNextSplitAsString();
						var fleetId = reader.ReadNextSplitAsInt();
						var vehicleId = reader.ReadNextSplitAsInt();
						var driverId = reader.ReadNextSplitAsInt();
						cachedLogin.AllowFreeDial = false;
						// Older entries end after the driver id. AllowFreeDial stays false for
						// them.
						if (reader.HasAnotherSplit())
						{
							cachedLogin.AllowFreeDial = reader.ReadNextSplitAsBool();
						}

						var webServiceInfo = new WebServiceInfo(mccUrl, mccService, mccPassword, fleetId, vehicleId);
						cachedLogin.LoginResponseData = new LoginResponseData(false, 0, driverName, string.Empty, webServiceInfo, loadType, driverId);

						_cachedLogins.Add(cachedLogin.UserName, cachedLogin);
					}
					catch (Exception ex)
					{
						var line = 0;
						switch (reader.VersionNumber)
						{
							case -1:
								line = 2 + i;
								break;
							case 1:
								line = 3 + i;
								break;
							case 0:
							default:
								line = i;
								break;
						}
						_log.Error("Failed to read line " + line + " from cache - " + reader.Line, ex);
					}
				}
			}
			try
			{
				reader.SplitNextLine('|');
				if (reader.HasAnotherSplit())
				{
					var user = reader.ReadNextSplitAsString();
					if (reader.HasAnotherSplit())
					{
						_lastLoginAttempt = reader.ReadNextSplitAsDateTime().AddSeconds(1);          // Add one second in case the last login/logoff was true and the unit is waiting for the pretrip questions to be answered
						if (reader.HasAnotherSplit())
						{
							_lastLoginDeviceTime = reader.ReadNextSplitAsInt();
						}
						if (reader.HasAnotherSplit())
						{
							_lastDriverID = reader.ReadNextSplitAsInt();
						}
					}
					else
					{
						_lastUserName = user;
						if (_cachedLogins.ContainsKey(user))
						{
							_lastLoginTime = _cachedLogins[user].LoginTime.ToUniversalTime();
						}
					}

				}
				else
				{
					reader.SplitNextLine('|');
					if (reader.HasAnotherSplit())
					{
						_lastDriverName = reader.ReadNextSplitAsString();
						_lastLogoffTime = reader.ReadNextSplitAsDateTime();
						if (reader.HasAnotherSplit())
						{
							_lastDriverLoginID = reader.ReadNextSplitAsString();
							if (_cachedLogins != null && _lastDriverLoginID != null && _cachedLogins.ContainsKey(_lastDriverLoginID))
							{
								_lastLoginTime = _cachedLogins[_lastDriverLoginID].LoginTime.ToUniversalTime();
							}
						}
						_log.DebugFormat("Driver Logged Out.  Last Driver: {0}, ID: {2}, Login Time {3}, Logoff Time: {1} ", _lastDriverName, _lastLogoffTime, _lastDriverLoginID, _lastLoginTime);
					}
				}

				if (reader.VersionNumber >= 2)
				{
					reader.SplitNextLine('|');
					if (reader.HasAnotherSplit())
					{
						_lastDriverFatigueRoundDownLogoff = reader.ReadNextSplitAsBool();
					}
					if (reader.HasAnotherSplit())
					{
						_lastDriverFatigueIntType = reader.ReadNextSplitAsInt();
						// RoundLogoff divides by this interval, so a stored value of zero or less
						// falls back to 15.
						if (_lastDriverFatigueIntType <= 0)
							_lastDriverFatigueIntType = 15;
					}
				}
			}
			catch
			{
				//  most likely not found version 2
				_lastUserName = null;
			}

		}

		/// <summary>
		/// Saves are coalesced: at most one worker writes the file at a time. A request made while
		/// it is busy only sets _newCachedLoginToSaveRequest, and the running worker writes again.
		/// The file is written on a thread-pool thread, so fields are read when the write happens,
		/// not when this is called.
		/// </summary>
		private void SaveCachedLogins()
		{
			try
			{
                bool lockTaken = false;
                try
                {

                    Monitor.Enter(_syncLockSaveCachedLogin, ref lockTaken);
    				if (_currentlySavingCachedLogin)
    				{
                        _newCachedLoginToSaveRequest = true;
					}
					else
					{
					    _currentlySavingCachedLogin = true;
					    ThreadPool.QueueUserWorkItem(SaveCachedLoginToFileThread);
					}
    			}
    			finally
                {
                    if (lockTaken)
                        Monitor.Exit(_syncLockSaveCachedLogin);
                }
			}
			catch (Exception ex)
			{
				_log.Error("SaveCachedLoginsToFile() " + ex.Message, ex);
			}
		}

		private void SaveCachedLoginToFileThread(object state)
		{
			try
			{
				do
				{
					_currentlySavingCachedLogin = true;
					_newCachedLoginToSaveRequest = false;
					bool lockTaken = false;
					try
					{
						Monitor.Enter(_syncLockSaveCachedLoginThread, ref lockTaken);
						// Written as version 2. ReadCachedLogins reads the trailing fatigue line
						// only when VersionNumber is 2 or more. The field order below must match
						// the reads there.
						using (var writer = new WriteDatFile(_cachedLoginFileName, 2))
						{
							List<CachedLogin> list;
							// the window's thread changes the cache while this copy is taken
							lock (_cachedLogins)
							{
								list = new List<CachedLogin>(_cachedLogins.Values);
							}

							// The count comes first, and the reader reads exactly this many entry
							// lines before the state line.
							writer.Write(list.Count);
							writer.WriteNewLine();
							foreach (var login in list)
							{
								writer.Write(login.UserName);
								writer.WriteSplitChar('|');
								writer.Write(login.Password);
								writer.WriteSplitChar('|');
								writer.Write(login.LoginTime.ToString());
								writer.WriteSplitChar('|');
								writer.Write(login.LoginResponseData.DriverName);
								writer.WriteSplitChar('|');
								writer.Write(login.LoginResponseData.LoadType);
								writer.WriteSplitChar('|');
								writer.Write(login.LoginResponseData.WebService.Url);
								writer.WriteSplitChar('|');
								writer.Write(login.LoginResponseData.WebService.Username);
								writer.WriteSplitChar('|');
								writer.Write(login.LoginResponseData.WebService.Password);
								writer.WriteSplitChar('|');
								writer.Write(login.LoginResponseData.WebService.FleetId);
								writer.WriteSplitChar('|');
								writer.Write(login.LoginResponseData.WebService.VehicleId);
								writer.WriteSplitChar('|');
								writer.Write(login.LoginResponseData.DriverId);
								writer.WriteSplitChar('|');
								writer.Write(login.AllowFreeDial);
								writer.WriteNewLine();
							}
							// The state line has three shapes, and ReadCachedLogins tells them
							// apart. A single user name means that user was logged in.
							// User|attempt time|device time|driver id means pre-trip questions
							// were pending. An empty line, then driver name|logoff time|login id,
							// means nobody was logged in.
							if (_user != null)
							{
								writer.Write(_user.UserName);
							}
							else if (_status == ProcessStatus.PreTripQuestions)
							{
								// _status must be PreTripQuestions with _userProcessing still set
								// when the worker runs. SuccessfulLogin sets both before it asks
								// for a save.
								writer.Write(_userProcessing.UserName);
								writer.WriteSplitChar('|');
								writer.Write(_lastLoginAttempt.ToString());
								writer.WriteSplitChar('|');
								writer.Write(_lastLoginDeviceTime.ToString());
								writer.WriteSplitChar('|');
								writer.Write(_lastDriverID.ToString());
							}
							else
							{
								// This leading empty line is what makes the reader take its else
								// branch and read the last-driver details from the following line.
								writer.WriteNewLine();
								if (_lastDriverName != null && _lastLogoffTime != null)
								{
									writer.Write(_lastDriverName);
									writer.WriteSplitChar('|');
									writer.Write(_lastLogoffTime.ToString());
									writer.WriteSplitChar('|');
									writer.Write(_lastDriverLoginID);
								}
							}

							writer.WriteNewLine();
							writer.Write(_lastDriverFatigueRoundDownLogoff.ToString());
							writer.WriteSplitChar('|');
							writer.Write(_lastDriverFatigueIntType.ToString());
						}
						// Keeps the worker busy for 3 s after each write. Requests arriving in
						// that window are folded into one more pass of the loop instead of each
						// starting a write.
						Thread.Sleep(3000);
					}
					finally
					{
						if (lockTaken)
							Monitor.Exit(_syncLockSaveCachedLoginThread);
					}
				} while (_newCachedLoginToSaveRequest == true); // new data to save

			}
			catch (Exception ex)
			{
				_log.ErrorFormat("unable to save {0}. {1}", _cachedLoginFileName, ex.Message);
			}
			finally
			{
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(_syncLockSaveCachedLogin,ref lockTaken);
					_currentlySavingCachedLogin = false;
					// a request made after the loop's last check would otherwise never be written
					if (_newCachedLoginToSaveRequest)
					{
						// Monitor is reentrant, so calling SaveCachedLogins while this thread
						// still holds _syncLockSaveCachedLogin does not deadlock.
						SaveCachedLogins();
					}
				}
				finally
                {
                    if (lockTaken)
                        Monitor.Exit(_syncLockSaveCachedLogin);
                }
			}
		}

		/// <summary>
		/// Caches the current users login details
		/// </summary>
		private void SaveLogin(LoginResponseData loginResponseData, bool allowFreeDial)
		{  
			_loginProcessing.LoginTime = DateTime.Now;
			_loginProcessing.LoginResponseData = loginResponseData;
			_loginProcessing.AllowFreeDial = allowFreeDial;
			if (_loginProcessing.UserName != null)
			{
				lock (_cachedLogins)
				{
					_cachedLogins[_loginProcessing.UserName] = _loginProcessing;
				}
			}
			SaveCachedLogins();
		}

		/// <summary>
		/// Is this user ok to login from cache?
		/// </summary>
		/// <returns></returns>
		private bool CheckChacheForUser()
		{
		    _log.DebugFormat("Checking cache for user {0}", _loginProcessing.UserName);
            if (_cachedLogins.ContainsKey(_loginProcessing.UserName))
			{
				var cachedLogin = _cachedLogins[_loginProcessing.UserName];
				// login time + timeout days
				DateTime loginTimeout = cachedLogin.LoginTime.AddDays(_cachedTimeoutDays);
				_log.DebugFormat("cache contains user {0}, checking pwd and date {1}", cachedLogin.UserName, loginTimeout.ToString());
				if (cachedLogin.Password.Equals(_loginProcessing.Password) && loginTimeout.CompareTo(DateTime.Now) > 0)
				{
					_log.DebugFormat("cache ok user {0}", _loginProcessing.UserName);
					return true;
				}
			}

            _log.DebugFormat("No cache for user {0}", _loginProcessing.UserName);
			return false;
		}

		private void RemoveCachedLogin()
		{
			lock (_cachedLogins)
			{
				// Removes the entry for the user of the latest login attempt, not necessarily the
				// current user.
				_cachedLogins.Remove(_loginProcessing.UserName);
			}
			SaveCachedLogins();
		}

		#endregion

		#region IAlertCreator Members

		/// <summary>
		/// Create a new alert for GUI to display and send back when user has acknowledged it.
		/// </summary>
		public event AlertCreatorEvent AddAlert;

		/// <summary>
		/// Remove this alert from the GUI view
		/// </summary>
		public event AlertCreatorEvent RemoveAlert;

		#endregion

        #region Auto Logout

        /// <summary>
        /// Occurs when ingition state changes
        /// </summary>
        /// <param name="ignition"></param>
        private void OnIgnitionChanged(TriStateStatus ignition)
        {
            // Any state other than IGNITION_ON counts as off. Each off event restarts a one-shot
            // timer whose due time is _autoLogoffAfterIgnitionTime in milliseconds; 300000 is 5
            // minutes. Zero disables auto logoff.
            if (ignition != TriStateStatus.IGNITION_ON && _user != null && _autoLogoffAfterIgnitionTime > 0)
            {
                // ignition off, start auto logout timer
                if (_autoLogoffTimer != null)
                {
                    _autoLogoffTimer.Dispose();
                }
                _autoLogoffTimer = new System.Threading.Timer(AutoLogoutTimerFinished, null, _autoLogoffAfterIgnitionTime, -1);
            }
            else if (ignition == TriStateStatus.IGNITION_ON)
            {
                if (_autoLogoffTimer != null)
                {
                    _autoLogoffTimer.Dispose();
                    _autoLogoffTimer = null;
                }
                else if (_autoLogoffAlert != null && _autoLogoffAlert.Status != AlertStatus.Stopped)
                {
                    if (_autoLogoffAlert.Status == AlertStatus.Start)
                    {
                        // alert not displayed yet, remove it from the GUI
                        RemoveAlert?.Invoke(_autoLogoffAlert);
                    }
                    else if (_autoLogoffAlert.Status == AlertStatus.AcknowledgedStart)
                    {  // alert was displayed, but we now turned the ignition back on, send back removable alert
                        _autoLogoffAlert.FinishAlert();
                        if (_autoLogoffCancelTimer != null)
                        {
                            _autoLogoffCancelTimer.Dispose();
                        }

                        // update the GUI to tell the user
                        MccLoginScreen.Instance.AutoLogoffFinished();
                    }
                    _autoLogoffAlert = null;
                }
            }
        }

        /// <summary>
        /// Occurs when the auto logoff timer finished its count
        /// </summary>
        /// <param name="state"></param>
        private void AutoLogoutTimerFinished(object state)
        {
            if (_autoLogoffTimer != null)
            {
                _autoLogoffTimer.Dispose();
                _autoLogoffTimer = null;
            }

            if (_user != null && _autoLogoffAlert == null)
            {
                // create alert item try to get GUI to display it
                _autoLogoffAlert = new Alert(AlertPriority.Priority1, "AutoLogoff", false);

                _autoLogoffAlert.AlertStarted += AutoLogoutAlertStarted;

                AddAlert?.Invoke(_autoLogoffAlert);
            }
        }

        /// <summary>
        /// Occurs when the auto logout alert was displayed by GUI
        /// </summary>
        /// <param name="alert"></param>
        private void AutoLogoutAlertStarted(Alert alert)
        {
            if (_user != null)
            {
                _autoLogoffAlert.Status = AlertStatus.AcknowledgedStart;

                // start timeout 
                if (_autoLogoffCancelTimer != null)
                {
                    _autoLogoffCancelTimer.Dispose();
                }
                // Gives the driver 10 s to press Ok before the logout goes ahead.
                _autoLogoffCancelTimer = new System.Threading.Timer(AutoLogoffNotCancelled, null, 10000, -1);

                // tell the GUI
                MccLoginScreen.Instance.AutoLogoff("You are about to be logged out, Press Ok to cancel");
            }
            else
            {
                _autoLogoffAlert.FinishAlert();
                _autoLogoffAlert = null;
            }
        }

        /// <summary>
        /// Occurs when the user has cancelled the auto logout on the screen
        /// </summary>
        private void OnAutoLogoutCancelled()
        {
            if (_autoLogoffCancelTimer != null)
            {
                _autoLogoffCancelTimer.Dispose();
            }
            if (_autoLogoffAlert != null && _autoLogoffAlert.Status == AlertStatus.AcknowledgedStart)
            {
                // send back a removable alert
                _autoLogoffAlert.FinishAlert();
            }
            _autoLogoffAlert = null;
        }

        /// <summary>
        /// Occurs when the timer has finish counting for autologout does not happen when cancelled on screen
        /// </summary>
        /// <param name="state"></param>
        private void AutoLogoffNotCancelled(object state)
        {
            if (_autoLogoffAlert != null && _autoLogoffAlert.Status == AlertStatus.AcknowledgedStart)
            {

                MccLoginScreen.Instance.AutoLogoffFinished();

                ForceLogout();

                _autoLogoffAlert.FinishAlert();
            }

            // release reference to alert
            _autoLogoffAlert = null;
        }

        #endregion

        #region PowerOff

        private void RequestPowerOff()
        {
			_log.Debug("Start power off timer");
			// One-shot, 30 s after a logout.
			_powerOffTimer.Change(30 * 1000, -1);
        }

        private void CancelPowerOff()
        {
			_log.Debug("Cancel power off timer");
			_powerOffTimer.Change(-1, -1);
        }

        private void PowerOffTimerCallBack(object state)
        {
            // _m16 is set in Run, so nothing shuts down before the provider has started. Only the
            // listed hardware types are powered down.
            if (_m16 != null)
            {
                if (Utility.HardwareType == Utility.HardwareTypes.Symbol || Utility.HardwareType == Utility.HardwareTypes.Honeywell)
                {
					_log.Debug("SendShutDownAfterLogout");

					_m16.SendShutDownAfterLogout();

                    if (_winCEProcess != null)
                    {
                        _winCEProcess.SetStatusText("Power Down...");
                    }
                    System.Windows.Forms.Application.Exit();
                }
            }
        }

        #endregion

        #region Enachment

        /// <summary>
        /// Start the provider
        /// </summary>
        public void Run()
        {
            InterfaceCommsService comms = ServicesList.Instance["Mcc"] as InterfaceCommsService;
            _dataHandler = comms.DataHandler;
            _dataHandler.OnPredefinedFunction += PredefinedFunctionStart;
			_dataHandler.OnMccLoginStatus += OnMccLoginStatusChanged;
			_m16 = ServicesList.Instance["M16"] as IM16Service;
			_m16.OnM16LoginStateChanged += OnM16LoginStateChanged;

            var models = ServicesList.Instance["Models"] as ModelList;
            if (models != null)
                _winCEProcess = models.WinCEProcess;


		    // _user is only restored in Initialise when its cache entry exists, so this lookup
		    // does not miss.
		    if (_user != null)
		    {
				CachedLogin login = _cachedLogins[_user.UserName];
		        _dataHandler.ReUseLoginProperties(login.LoginResponseData, login.AllowFreeDial, _user.UserName);
            }
		    else if (_lastUserName != null && _cachedLogins.ContainsKey(_lastUserName))
		    {
                // send back these settings
                CachedLogin login = _cachedLogins[_lastUserName];
                _dataHandler.ReUseLoginProperties(login.LoginResponseData, login.AllowFreeDial, _lastUserName);

                var lastOdometer = 0;
                if (models != null)
				{
                    var status = models.GetModel("Status") as IStatusModel;
                    if (status != null)
                    {
                        lastOdometer = status.Odometer;
                    }
                }
                // The last user was not restored, so a logout is sent for them. The save then sets
                // the state line to the no-user form because _user is null, and the user is not
                // logged out again on the next start.
                _dataHandler.LogoutOnReboot(lastOdometer);
                SaveCachedLogins();
            }

            // A pre-trip login was pending when the unit went down. The saved times and driver id
            // are handed back so the logout refers to that attempt. _status is None after
            // start-up, so the save below no longer writes the pending line.
            if(_lastLoginAttempt != null)
            {
                var lastOdometer = 0;
                if (models != null)
                {
                    var status = models.GetModel("Status") as IStatusModel;
                    if (status != null)
                    {
                        lastOdometer = status.Odometer;
                    }
                }

                _log.DebugFormat("Logout After Pretrip Reboot GpsTime: {0}, DeviceTime: {1}, DriverID: {2}", _lastLoginAttempt.Value, _lastLoginDeviceTime, _lastDriverID);
                _dataHandler.LastLoginLogoffGpsTime = _lastLoginAttempt.Value;
                _dataHandler.LastLoginLogoffTime = _lastLoginDeviceTime;
                _dataHandler.DriverID = _lastDriverID;
                _dataHandler.LogoutOnReboot(lastOdometer, false, true);
                SaveCachedLogins();
            }

			// Run must follow Initialise: it uses _cachedLogins and the state that
			// LoadCachedLogins restored.
			_winCEProcess.Timer.ResponseTimedOut += Timer_ResponseTimedOut;
			// Uses the same 2015 cutoff as SetLogoffStatus, so the delayed display is only
			// scheduled when it would show something.
			if (_user == null && _lastDriverName != null && _lastDriverName != String.Empty && _lastLogoffTime != null)
			{
				if (_lastLogoffTime.Value.Year >= 2015)
				{
					_winCEProcess.Timer.SetTimer("DelayDisplayLastLogoffUser", null, 5000);
				}
			}
        }

		private void Timer_ResponseTimedOut(object cookie, object data)
		{
			if (cookie.Equals("DelayDisplayLastLogoffUser"))
			{
				SetLogoffStatus();
				// Unsubscribes after the first match, so the last-logoff text is shown once after
				// start-up.
				_winCEProcess.Timer.ResponseTimedOut -= Timer_ResponseTimedOut;
			}
		}

		private void SetLogoffStatus()
	    {
	        if (_winCEProcess != null && _lastDriverName != null && _lastLogoffTime != null)
	        {
		        if (_lastLogoffTime.Value.Year >= 2015)
		        {
					// Rounding from the login needs a login time that is plausible and earlier
					// than the logoff; otherwise only the logoff is rounded.
					bool roundLogoff = _lastDriverFatigueRoundDownLogoff && _lastLoginTime != null && _lastLoginTime.Value.Year >= 2015 && _lastLoginTime.Value < _lastLogoffTime.Value;
					DateTime roundedLogoff = RoundLogoff(_lastLoginTime, _lastLogoffTime.Value, _lastDriverFatigueIntType, roundLogoff);
			        if (_lastLogoffTime.Value.Date == DateTime.Today)
			        {
                        _winCEProcess.SetStatusText(string.Format("{0} Logged off at {1:HH:mm:ss} [{2:HH:mm}]", _lastDriverName, _lastLogoffTime.Value.ToLocalTime(), roundedLogoff.ToLocalTime()), false);
			        }
			        else
			        {
                        _winCEProcess.SetStatusText(string.Format("{0} Logged off at {1:HH:mm:ss dd/MM} [{2:HH:mm}]", _lastDriverName, _lastLogoffTime.Value.ToLocalTime(), roundedLogoff.ToLocalTime()), false);
			        }
		        }
			}
	    }

		/// <summary>
		/// Rounds the logoff to intType-minute steps. With rounding, the login is rounded down and
		/// the worked period up. For example, intType 15, login 08:07, logoff 16:52: login becomes
		/// 08:00, the period of 525 min is exactly 35 steps, so the result is 16:45. Without
		/// rounding, the logoff alone is rounded up: 16:52 (1012 min) becomes 68 steps, which is
		/// 17:00.
		/// </summary>
		private DateTime RoundLogoff(DateTime? login, DateTime logoff, int intType, bool roundLogoff)
	    {
			DateTime roundedLogoff;
			if (roundLogoff && login != null)
			{
				DateTime roundedlogin = login.Value.Date.AddMinutes(Math.Floor(login.Value.TimeOfDay.TotalMinutes / intType) * intType);
				TimeSpan period = logoff - login.Value;
				roundedLogoff = roundedlogin.AddMinutes(Math.Ceiling(period.TotalMinutes / intType) * intType);
			}
			else
			{
				roundedLogoff = logoff.Date.AddMinutes(Math.Ceiling(logoff.TimeOfDay.TotalMinutes / intType) * intType);
			}
			return roundedLogoff;
        }
#endregion

		/// <summary>
		/// A value type, so reading a dictionary entry gives a copy.
		/// </summary>
		private struct CachedLogin
		{
			public string UserName;
			public string Password;
			public DateTime LoginTime;
			public LoginResponseData LoginResponseData;
			public bool AllowFreeDial;
		}

		/// <summary>
		/// AwaitingMccResponse means a request was sent and its reply is pending. The question
		/// states defer the login or logout event until the questions are answered. MandatoryLogOut
		/// marks a logout forced by a wrong pre-trip answer.
		/// </summary>
		private enum ProcessStatus
		{
			None = 0,
			AwaitingMccResponse = 1,
			PreTripQuestions = 2,
			PostTripQuestions = 3,
			MandatoryLogOut = 4,
		}
    }
}
