/*
 * Runs the driver login, logout and unlock screen, where three numeric edit boxes share one
 * position and one on-screen keypad. Configure builds the controls and assigns the screen
 * controller, and Initialise then wires up the login service, GPS, status and phone models, the
 * shared message screen and the optional disclaimer. Ok_Click moves through the steps (login
 * number, pin if configured, odometer if prompted) and then raises OnLoginData or OnLogoutData,
 * leaving the actual login to subscribers. The result comes back through the login service's
 * OnLoginStatusChanged, which resets the form and reveals the parent screen, the initial screen or
 * a failure message. The fields _errorMessage, _forcedLogout, _autoLogoffMessage, _unlockScreen
 * and _disclaimer decide what ShowScreen and MessageAcknowledged do next.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using log4net;
using MelbeMex.Transport.CE.API;
using MelbeMex.Transport.CE.Core.Security;
using MelbeMex.Sys.GPS;
using MelbeMex.Sys.Services;

namespace MelbeMex.Transport.CE.Gui.Security
{
	/// <summary>
	/// Each constructed instance stores itself in the static field, so Instance returns the most
	/// recent one.
	/// </summary>
	public class MccLoginScreen : BaseTitledScreen
	{
		/// <summary>
		/// Singleton reference to the <c>MccLoginScreen</c> class.
		/// </summary>
		private static MccLoginScreen _instance;

		/// <summary>
		/// Only one of the three edit boxes is visible at a time. Ok_Click reads their visibility
		/// to tell which step is active.
		/// </summary>
		private MaskedNumberEdit _driverLogin;
		private MaskedNumberEdit _driverPin;
		private MaskedNumberEdit _odometer;
		/// <summary>
		/// Caption shared by all steps; its text is switched between the login, pin and odometer
		/// labels.
		/// </summary>
		private TextCell _labelText;
		/// <summary>
		/// Empty except during the odometer step; StatusModelDistanceSettingChanged treats a
		/// non-empty text as meaning the odometer is showing.
		/// </summary>
		private TextCell _unitsText;
		private StringNumberPanel _numberPanel;
		private InformationList _loginDetailsList;
		private InformationList _unitsList;
		private InformationList _headerList;
		/// <summary>
		/// Screen revealed after a successful login or a cancelled auto-logoff; set by
		/// ShowLoginScreen, ShowLogoutScreen and AutoLogoff.
		/// </summary>
		private Screen		_parentScreen;
		/// <summary>
		/// While this is non-null, ShowScreen shows it on the message screen instead of showing
		/// this form.
		/// </summary>
		private string _errorMessage;
		private Controls.MessageScreen _messageScreen;
		private readonly string LOGIN_LABEL_TEXT = "Driver Login:";
		private readonly string PIN_LABEL_TEXT = "Driver Pin:";
		private readonly string ODOMETER_LABEL_TEXT = "Odometer:";
		private readonly string KM_LABEL_TEXT = "KM";
		private readonly string MILES_LABEL_TEXT = "Miles";
		/// <summary>
		/// The odometer is asked for at login only when this is set and the status model's odometer
		/// reads zero.
		/// </summary>
		private bool _promptOdometer = false;
		private IStatusModel _statusModel;
		private bool _forcedLogout = false;
		/// <summary>
		/// Set by ShowLogoutScreen; makes the odometer step raise OnLogoutData instead of starting
		/// a login.
		/// </summary>
		private bool _logoutDataRequired;
		private SubMenu _subMenu;
		private IPhoneModel _phoneModel;
		private bool _autoLogoffMessage = false;
		private SubMenu _blankMenu;
		/// <summary>
		/// Records which submenu this screen has added to the controller, so UpdateMenu removes the
		/// right one before adding another.
		/// </summary>
		private CurrentMenuDisplayed _menuDisplayed;
		/// <summary>
		/// In unlock mode the pin is compared with _unlockPassword locally, and no login event is
		/// raised.
		/// </summary>
		private bool _unlockScreen = false;
		private string _unlockPassword;

		private LoginService _loginService;
		private IGPSService _gpsService;
		/// <summary>
		/// Becomes true once the disclaimer is acknowledged or is not needed. While it is false and
		/// a Disclaimer screen exists, ShowScreen redirects to that screen.
		/// </summary>
		private bool _disclaimer = false;

		private bool _showPin = false;

		private static ILog _log = LogManager.GetLogger(typeof(MccLoginScreen));

		// Any class can subscribe to this event
		public event LoginData OnLoginData;
		/// <summary>
		/// The odometer argument is in kilometres after any miles conversion, and is 0 when the
		/// status model was not read and no odometer was entered.
		/// </summary>
		public delegate void LoginData(string username, string password, int odometer);

		// Any class can subscribe to this event
		public event LogoutData OnLogoutData;
		/// <summary>
		/// Odometer in kilometres, converted from miles when the distance setting is miles.
		/// </summary>
		public delegate void LogoutData(int odometer);

		// Any class can subscribe to this event
		public event ScreenVisibleChanged OnScreenVisible;
		/// <summary>
		/// Raised with true from HideScreen and with false from ShowScreen, but only after the
		/// screen has actually been shown.
		/// </summary>
		public delegate void ScreenVisibleChanged(bool hidden);

		// Any class can subscribe to this event
		public event ForcedLogoutAck OnForceLogoutAck;
		public delegate void ForcedLogoutAck();

		// Any class can subscribe to this event
		public event AutoLogoutCancelled OnAutoLogoutCancelled;
		public delegate void AutoLogoutCancelled();

		/// <summary>
		/// Static instance of this class
		/// </summary>
		public static MccLoginScreen Instance 
		{
			get {return _instance;}
		}

		/// <summary>
		/// The screen that was current before this screen was shown
		/// </summary>
		public Screen ParentScreen
		{
			get { return _parentScreen; }
		}

		public bool PromptOdometer
		{
			get {return _promptOdometer;}
			set {_promptOdometer = value;}
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public MccLoginScreen() : base("Driver Login")
		{
			// The layout handler returns early until Configure has created the controls, so a
			// resize during construction does nothing.
			Resize+= new System.EventHandler(Form_Resize);
			_instance = this;
		}
		
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) 
		{
			base.Dispose( disposing );
		}
	
		public override void Initialise()
		{
			base.Initialise ();

			_errorMessage = null;

			_loginService = ServicesList.Instance["LoginService"] as LoginService;
			_loginService.OnLoginStatusChanged += new LoginStatusChanged(OnLoginStatusChanged);
			_gpsService = ServicesList.Instance["GPS"] as IGPSService;

			// setup message screen
			_messageScreen = _screenController.GetScreen("ShowMessage") as Controls.MessageScreen;
			if (_messageScreen != null)
			{
				_messageScreen.OnMessageAcknowledged += new Controls.MessageScreen.MessageAcknowledged(MessageAcknowledged);
				_messageScreen.OnMessageNotAcknowledged += new Controls.MessageScreen.MessageNotAcknowledged(MessageNotAcknowledged);
			}
			_statusModel = _screenController.CEProcess.GetModel("Status") as IStatusModel;
			_statusModel.OnDistanceSettingChanged +=new DistanceSettingChanged(StatusModelDistanceSettingChanged);
			_phoneModel = _screenController.CEProcess.GetModel("Phone") as IPhoneModel;
			// The emergency-call submenu exists only when a phone model is present and uses
			// emergency calls. Otherwise UpdateMenu has no phone menu to add.
			if(_phoneModel != null && _phoneModel.EmergencyCallUsed)
			{
				_subMenu = new SubMenu(this.Name, 6);
				_subMenu.AddMenuItem(_phoneModel.EmergencyButtonText, 5);
				_subMenu.OnMenuClick += new SubMenu.SubMenuEvent(OnMenuClick);
			}
			
			// try and grab disclaimer
			DisclaimerScreen disclaimerScreen = _screenController.GetScreen("Disclaimer") as DisclaimerScreen;
			// With no Disclaimer screen, _disclaimer stays unchanged here and ShowScreen never
			// redirects.
			if (disclaimerScreen != null)
			{
				_disclaimer = false;
				disclaimerScreen.OnDisclaimerAcknowledged +=new DisclaimerScreen.DisclaimerAcknowledged(DisclaimerAcknowledged);
				// check for a user - there is no point displaying the disclaimer if we are already logged in
				IUser[] users = _loginService.UsersLoggedIn("MccLoginProvider");
				// A user already logged in through MccLoginProvider means the disclaimer is
				// treated as already seen.
				if (users.Length > 0)
				{
					// some one already logged in
					_disclaimer = true;
				}
			}
		}

		public override void Configure(ScreenController screenController, MelbeMex.Sys.Config.IConfigSection config)
		{
			_screenController = screenController;
			base.Configure (screenController, config);

			// set the config section
			_config = config;
			// Missing config falls back to true, which gives the two-step login number then pin
			// flow.
			_showPin = _config["ShowPin", true];

			_headerList = new InformationList(1, false, false);
			this.Controls.Add(_headerList);
			_headerList.Visible = true;
			_headerList.SetHeader(new IInformationCell[] {new MelbeMex.Transport.CE.Gui.HorizontalLineCell(5)});

			_loginDetailsList = new InformationList(1, false, false);
			this.Controls.Add(_loginDetailsList);
			_loginDetailsList.Visible = true;

			// Cell height comes from PanelButtonsHeight, while Form_Resize sizes the rows with
			// NumberTextBoxHeight.
			int textHeight = MelbeMex.Transport.CE.Gui.Consts.Ints["PanelButtonsHeight"];

			// add the layout manager to the information lists

			RowLayoutManager loginRowManager = new RowLayoutManager(Alignment.Centre);
			_labelText = new TextCell(LOGIN_LABEL_TEXT,
				MelbeMex.Transport.CE.Gui.Consts.Fonts["CellHeader"],
				MelbeMex.Transport.CE.Gui.Consts.Brushes["CellHeader", "White"], 
				Alignment.Left, new Rectangle(10, 0, 10, 0), 200, textHeight);
			loginRowManager.Add (_labelText);
			_loginDetailsList.SetList (new IInformationCell[] {loginRowManager});


			_unitsList = new InformationList(1, false, false);
			this.Controls.Add(_unitsList);
			RowLayoutManager unitsRowManager = new RowLayoutManager(Alignment.Centre);
			_unitsText = new TextCell(string.Empty,
				MelbeMex.Transport.CE.Gui.Consts.Fonts["CellHeader"],
				MelbeMex.Transport.CE.Gui.Consts.Brushes["CellHeader", "White"], 
				Alignment.Left, new Rectangle(10, 0, 10, 0), 100, textHeight);
			unitsRowManager.Add (_unitsText);
			_unitsList.SetList (new IInformationCell[] {unitsRowManager});

			// setup the edit boxes
			_driverLogin = new MaskedNumberEdit(6, 0);
			_driverLogin.Font = MelbeMex.Transport.CE.Gui.Consts.Fonts["MccLoginFont", "Arial;30"];
			_driverLogin.Width = StringNumberPanel.GetWidthForDigits(6, 0, _driverLogin.Font.Size);
			this.Controls.Add(_driverLogin);

			_driverPin = new MaskedNumberEdit(4, 0);
			_driverPin.Font = MelbeMex.Transport.CE.Gui.Consts.Fonts["MccLoginFont", "Arial;30"];
			_driverPin.Width = StringNumberPanel.GetWidthForDigits(4, 0, _driverPin.Font.Size);
			_driverPin.Visible = false;
			this.Controls.Add(_driverPin);

			_odometer = new MaskedNumberEdit(7, 0);
			_odometer.Font = MelbeMex.Transport.CE.Gui.Consts.Fonts["MccLoginFont", "Arial;30"];
			_odometer.Width = StringNumberPanel.GetWidthForDigits(7,0,_odometer.Font.Size);
			_odometer.Visible = false;
			this.Controls.Add(_odometer);

			// setup the number pad
			_numberPanel = new StringNumberPanel(_driverLogin, " ", 6, 0, _driverLogin.Width, true);
			_numberPanel.OkButton = new PictureButtonColor(KeyCodesASCII.Star, 
				PictureButtonColor.ButtonColor.LargeWhite, 
				"Ok", 
				MelbeMex.Transport.CE.Gui.Consts.Ints["NumberPadSpecialTextSize"]);
			_numberPanel.OkButton.Click += new EventHandler(Ok_Click);
			this.Controls.Add(_numberPanel);
			// A blank submenu replaces the emergency menu in logout and unlock modes.
			_blankMenu = new SubMenu(this.Name, -1);
			_menuDisplayed = CurrentMenuDisplayed.None;
		}

		public override void HideScreen()
		{
			base.HideScreen();
			if (OnScreenVisible != null)
			{
				OnScreenVisible(true);
			}
		}

		/// <summary>
		/// Form has been resized
		/// </summary>
		private void Form_Resize(object sender, System.EventArgs e)
		{
			if (_loginDetailsList == null)
			{
				return;
			}
			int textHeight = MelbeMex.Transport.CE.Gui.Consts.Ints["NumberTextBoxHeight"];
			int panelButtonsHeight = MelbeMex.Transport.CE.Gui.Consts.Ints["PanelButtonsHeight"];
			Rectangle headingRectangle = ClientRectangle;
			// The header strip is 5 pixels high, and every other row is placed below its bottom
			// edge.
			headingRectangle.Height = 5;
			_headerList.Bounds = (headingRectangle);

			Rectangle loginRectange = ClientRectangle;
			loginRectange.Height = textHeight;
			loginRectange.Width = 200;
			// The label spans x 150 to 350, and all three edit boxes start at 350, so they overlay
			// one another.
			loginRectange.X = 150;
			loginRectange.Y = headingRectangle.Bottom;
			_loginDetailsList.Bounds = loginRectange;

			_driverLogin.Left = 350;
			_driverLogin.Top = headingRectangle.Bottom;

			_driverPin.Left = 350;
			_driverPin.Top = headingRectangle.Bottom;

			_odometer.Left = 350;
			_odometer.Top = headingRectangle.Bottom;

			Rectangle unitsRectangle = ClientRectangle;
			unitsRectangle.Height = textHeight;
			unitsRectangle.Width = 100;
			// The units label sits just right of the odometer box, so it must be placed after the
			// odometer box has its position.
			unitsRectangle.X = _odometer.Right;
			unitsRectangle.Y = headingRectangle.Bottom;
			_unitsList.Bounds = unitsRectangle;

			Rectangle keypadRectangle = ClientRectangle;
			// For example, with a 480 high client area and a text height of 50, the login row ends
			// at 55 and the keypad gets Y 55 and height 425.
			keypadRectangle.Y = loginRectange.Bottom;
			// The keypad starts below the entry row and its height is reduced by the same
			// offset, which keeps it inside the client area.
			keypadRectangle.Height -= loginRectange.Bottom;
			_numberPanel.Bounds = keypadRectangle;
		}

		/// <summary>
		/// Handles each OK press. Either it advances to the next input step, or it validates the
		/// entry and raises the login or logout event. Exceptions are logged and not rethrown.
		/// </summary>
		private void Ok_Click(object sender, System.EventArgs e)
		{
			try
			{
				bool doLogin = false;
				int currentOdometer = 0;
				if (_driverLogin.Visible)
				{
					// A login text of "0" counts as no entry.
					if (_driverLogin.Text.Equals("0"))
					{
						_screenController.SetStatusText("Please enter a Driver Login number");
						return;
					}
					if (_showPin)
					{
						_driverLogin.Visible = false;
						_driverPin.Visible = true;
						_labelText.Text = PIN_LABEL_TEXT;
						_numberPanel.SetInputTextBox(_driverPin);
					}
					else
					{
						// with no pin the login is the same as the pin
						_driverPin.Text = _driverLogin.Text;

						/* If the Prompt for Odometer flag is set, display the odometer screen
						 * otherwise, check the current odometer value. If the odometer is zero
						 * then its not been reset so prompt the driver for the current value.
						 * 
						 * If the odometer is reasonable (> 0) DON'T prompt the driver for the
						 * current value. */
						if (_statusModel != null)
						{
							currentOdometer = _statusModel.Odometer;
						}
						// Example: with prompting on and a status odometer of 0, the odometer step
						// follows. With a status odometer of 12345, login starts at once and
						// passes 12345.
						if ((_promptOdometer) && (currentOdometer == 0))
						{
							_driverLogin.Visible = false;
							_odometer.Visible = true;
							_labelText.Text = ODOMETER_LABEL_TEXT;
							if (_statusModel.DistanceSetting == DistanceSpeed.Kilometres)
							{
								_unitsText.Text = KM_LABEL_TEXT;
							}
							else // miles
							{
								_unitsText.Text = MILES_LABEL_TEXT;
							}
							_numberPanel.SetInputTextBox(_odometer);
						}
						else
						{
							doLogin = true;
						}
					}
				}
				else if (_driverPin.Visible)
				{
					// The pin must be exactly 4 characters, so a pin of "123" is rejected.
					if (_driverPin.Text.Length != 4)
					{
						_screenController.SetStatusText("Driver Pin must be 4 numbers");
						return;
					}
					if (_unlockScreen)
					{
						// don't want to goto disclaimer
						_disclaimer = false;
						
						// Both branches call Reset, so the next show starts from the login step.
						if (_unlockPassword.Equals(_driverPin.Text))
						{
							Reset();
							_statusModel.LockScreen = false;
							_screenController.RevealInitialScreen();
						}
						else
						{
							Reset();
							// The message is posted under this screen's name, and _unlockScreen is
							// still true, so acknowledging it returns to the initial screen.
							_messageScreen.SetMessage(Name, "Wrong Pin", "Unlock Failed");
							_messageScreen.Reveal();
						}
						return;
					}
					/* If the Prompt for Odometer flag is set, display the odometer screen
					 * otherwise, check the current odometer value. If the odometer is zero
					 * then its not been reset so prompt the driver for the current value.
					 * 
					 * If the odometer is reasonable (> 0) DON'T prompt the driver for the
					 * current value. */
					if (_statusModel != null)
					{
						currentOdometer = _statusModel.Odometer;
					}
					if ((_promptOdometer) && (currentOdometer == 0))
					{
						_driverPin.Visible = false;
						_odometer.Visible = true;
						_labelText.Text = ODOMETER_LABEL_TEXT;
						if (_statusModel.DistanceSetting == DistanceSpeed.Kilometres)
						{
							_unitsText.Text = KM_LABEL_TEXT;
						}
						else // miles
						{
							_unitsText.Text = MILES_LABEL_TEXT;
						}
						_numberPanel.SetInputTextBox(_odometer);
					}
					else
					{
						doLogin = true;
					}
				}
				else
				{
					// An odometer text of "0" counts as no reading.
					if (_odometer.Text.Equals("0"))
					{
						_screenController.SetStatusText("Please enter a odometer reading");
						return;
					}
					currentOdometer = (int) _odometer.Value;
					if (_statusModel.DistanceSetting == DistanceSpeed.Miles)
					{
						// Converts miles to kilometres and rounds to the nearest whole number. For
						// example, 100 miles gives 160.9344 + 0.5, which truncates to 161.
						currentOdometer = (int) (currentOdometer * 1.609344 + 0.5);
					}
					if (_logoutDataRequired)
					{
						// The keypad stays disabled until Reset or ResetLogout enables it again.
						_numberPanel.EnableKeyPad = false;
						_screenController.SetStatusText("Attempting logout...");
						if (OnLogoutData != null)
						{
							OnLogoutData(currentOdometer);
						}
					}
					else
					{
						doLogin = true;
					}
				}
			
				if (doLogin)
				{
					// throw back to owner of this thing
					if (_loginService.EnforceTimeSyncBeforeLogin("MccLoginProvider"))
					{
						if (MelbeMex.Transport.CE.Gui.Consts.MinValidDateTime.HasValue)
						{
							if (_gpsService == null ||
								_gpsService.Processed == null ||
								_gpsService.Processed.Position == null ||
								_gpsService.Processed.Position.UTCDateTime < MelbeMex.Transport.CE.Gui.Consts.MinValidDateTime.Value)
							{
								_log.DebugFormat("Login for user {0} refused.  Waiting for time sync. Current time: {1}", _driverLogin.Text, DateTime.Now);
								_messageScreen.SetMessage(Name, "Waiting for time synchronisation. Please try again once valid GPS time is acquired.", "Login Refused");
								_messageScreen.Reveal();
								return;
							}
						}
					}
					// Disabling the keypad blocks a second submission while the login is pending.
					// OnLoginStatusChanged calls Reset, which enables it again.
					_numberPanel.EnableKeyPad = false;
					InterfaceCommsService commsChannel = ServicesList.Instance["Mcc"] as InterfaceCommsService;
					// Satellite comms gets a longer-wait message. Any other state, or a missing
					// Mcc service, gets the plain one.
					if (commsChannel != null && commsChannel.CurrentCommsState == CommsState.SLV)
					{
						_screenController.SetStatusText("Attempting login via satellite...This may take several minutes.");
					}
					else
					{
						_screenController.SetStatusText("Attempting login...");
					}
					if (OnLoginData != null)
					{
						OnLoginData(_driverLogin.Text, _driverPin.Text, currentOdometer);
					}
				
				}
			}
			catch (Exception ex)
			{
				_log.Error("MccLoginScreen.Ok_Click(object sender, EventArgs e)", ex);
			}
			
		}

		/// <summary>
		/// Acts only on messages that this screen posted, matched by screen name.
		/// </summary>
		private void MessageAcknowledged(string messageSenderName)
		{
			if (Name.Equals(messageSenderName))
			{
				// An unlock failure message returns to the initial screen without clearing any
				// state.
				if (_unlockScreen)
				{
					_screenController.RevealInitialScreen();
					return;
				}
				/* if forcedLogout DONT reveal
				 * our parent otherwise we are
				 * stuck in a infinite loop
				 */
				_errorMessage = null;
				Reset();
				// After a forced logout the initial screen is shown instead of this one. Revealing
				// this screen again would show the message again.
				if (_forcedLogout)
				{
					
					_forcedLogout = false;
					if (OnForceLogoutAck != null)
					{
						OnForceLogoutAck();
					}
					_screenController.RevealInitialScreen();
				}
				else if(_autoLogoffMessage)
				{
					_autoLogoffMessage = false;
					if (OnAutoLogoutCancelled != null)
					{
						OnAutoLogoutCancelled();
					}
					_parentScreen.Reveal();
				}
				else Reveal();
			}
		}

		/// <summary>
		/// This is not filtered by sender name; only the pending auto-logoff flag decides whether
		/// the cancel event is raised.
		/// </summary>
		private void MessageNotAcknowledged(string messageSenderName)
		{
			if (_autoLogoffMessage)
			{
				_autoLogoffMessage = false;
				if (OnAutoLogoutCancelled != null)
				{
					OnAutoLogoutCancelled();
				}
			}
		}
		public override void ShowScreen()
		{
			// The pending error is not cleared here, so each show displays it again until
			// MessageAcknowledged clears it.
			if (_errorMessage != null && _messageScreen != null)
			{
				_messageScreen.SetMessage(this.Name, _errorMessage, Title);
				_messageScreen.Reveal();
				return;
			}
			// Until the disclaimer has been acknowledged this screen redirects to it, when one is
			// configured; DisclaimerAcknowledged sets the flag and reveals this screen again.
			if (!_disclaimer && _screenController.ContainsScreen("Disclaimer"))
			{
				_screenController.RevealScreen("Disclaimer");
				return;
			}

			base.ShowScreen ();
			if (OnScreenVisible != null)
			{
				OnScreenVisible(false);
			}
		}
		/// <summary>
		/// Returns the form to the first login step with all entries blank and the keypad enabled.
		/// </summary>
		private void Reset()
		{
			_loginDetailsList.Visible = true;
			_driverLogin.Text = "";
			_driverLogin.Visible = true;
			_driverPin.Text = "";
			_driverPin.Visible = false;
			_odometer.Text = "";
			_odometer.Visible = false;
			_labelText.Text = LOGIN_LABEL_TEXT;
			_numberPanel.EnableKeyPad = true;
			_numberPanel.SetInputTextBox(_driverLogin);
			_numberPanel.Visible = true;
			_unitsText.Text = "";			
		}

		/// <summary>
		/// The parent is left unchanged when the Disclaimer screen is current, so after a
		/// disclaimer redirect the screen that was current before it stays the parent.
		/// </summary>
		public void ShowLoginScreen()
		{
			Title = "Driver Login";
			_unlockScreen = false;
			if (!_screenController.CurrentScreen.Name.Equals("Disclaimer"))
			{
				_parentScreen = _screenController.CurrentScreen;
				_log.InfoFormat("setting {0} as parent screen", _parentScreen.Name);
			}
			UpdateMenu(true);
			_logoutDataRequired = false;
			Reveal();
		}

		public void ShowLogoutScreen()
		{
			Title = "Driver Logout";
			_unlockScreen = false;
			// Logout starts straight at the odometer step, and ResetLogout shows the units for the
			// current distance setting.
			_parentScreen = _screenController.CurrentScreen;
			_logoutDataRequired = true;
			ResetLogout();
			UpdateMenu(false);
			Reveal();
		}

		private void ResetLogout()
		{
			_loginDetailsList.Visible = true;
			_driverLogin.Text = "";
			_driverLogin.Visible = false;
			_driverPin.Text = "";
			_driverPin.Visible = false;
			_odometer.Text = "";
			_odometer.Visible = true;
			_labelText.Text = ODOMETER_LABEL_TEXT;
			_numberPanel.EnableKeyPad = true;
			_numberPanel.SetInputTextBox(_odometer);
			_numberPanel.Visible = true;
			_errorMessage = null;
			if (_statusModel.DistanceSetting == DistanceSpeed.Kilometres)
			{
				_unitsText.Text = KM_LABEL_TEXT;
			}
			else // miles
			{
				_unitsText.Text = MILES_LABEL_TEXT;
			}
		}

		/// <summary>
		/// Only stores the message and flag. The message appears the next time ShowScreen runs.
		/// </summary>
		public void ForcedLogout(string message)
		{
			_errorMessage = message;
			_forcedLogout = true;
		}
		/// <summary>
		/// Reveal goes through ShowScreen, which sees the stored message and shows the message
		/// screen instead of the form.
		/// </summary>
		public void AutoLogoff(string message)
		{
			_errorMessage = message;
			_autoLogoffMessage = true;
			Title = "Driver Logout";
			_parentScreen = _screenController.CurrentScreen;
			Reveal();
		}
		/// <summary>
		/// Called when the driver has logged out
		/// Either through a message with timeout
		/// or by pressing OK.
		/// All done, so clean up the message and
		/// the _autoLogoutMessage flag.
		/// </summary>
		public void AutoLogoffFinished()
		{
			// Does nothing unless an auto-logoff message is pending.
			if (_autoLogoffMessage)
			{
				_autoLogoffMessage = false;
				_errorMessage = null;
				_screenController.RevealInitialScreen();
			}
		}
		/// <summary>
		/// Called when a menu item is clicked; starts an emergency phone call.
		/// </summary>
		/// <param name="name">Name of the item that is clicked</param>
		private void OnMenuClick(string name)
		{
			if (_phoneModel != null && name.Equals(_phoneModel.EmergencyButtonText))
			{
				_phoneModel.StartEmergencyCall();
                _screenController.RevealScreen("Phone");
			}
		}

		/// <summary>
		/// Reveals this screen again now that the disclaimer is acknowledged, so ShowScreen no
		/// longer redirects.
		/// </summary>
		private void DisclaimerAcknowledged()
		{
			_disclaimer = true;
			Reveal();
		}

		/// <summary>
		/// Reads the status model's current setting rather than the argument, and only updates the
		/// units label while it is showing.
		/// </summary>
		private void StatusModelDistanceSettingChanged(DistanceSpeed setting)
		{
			if (!_unitsText.Text.Equals(string.Empty))
			{
				if (_statusModel.DistanceSetting == DistanceSpeed.Kilometres)
				{
					_unitsText.Text = KM_LABEL_TEXT;
				}
				else
				{
					_unitsText.Text = MILES_LABEL_TEXT;
				}
			}
		}

		/// <summary>
		/// Setting _disclaimer stops ShowScreen from redirecting. Reset followed by the pin switch
		/// starts unlock directly at the 4-digit pin step.
		/// </summary>
		public void ShowUnlockScreen(string password)
		{
			Title = "Unlock";
			_disclaimer = true;
			UpdateMenu(false);
			Reset();
			_driverLogin.Visible = false;
			_driverPin.Visible = true;
			_labelText.Text = PIN_LABEL_TEXT;
			_numberPanel.SetInputTextBox(_driverPin);
			_unlockScreen = true;
			_unlockPassword = password;
			Reveal();
		}

		/// <summary>
		/// Handles login results for MccLoginProvider only. Every result resets the form, which
		/// also enables the keypad again.
		/// </summary>
		private void OnLoginStatusChanged(string providerName, LoginResult result)
		{

			if (providerName.Equals("MccLoginProvider"))
			{
				Reset();
				if (result.Status == LoginStatus.LoggedIn && result.IsStatusChangeSuccessful)
				{
					_screenController.SetStatusText("Driver login successful");
					if (this.IsRevealed)
					{
						_parentScreen.Reveal();
					}
				}
				else if(result.Status == LoginStatus.LoggedOut && result.IsStatusChangeSuccessful)
				{
					// the mcc provider can return logout here if the driver needs to reset the password
					_disclaimer = false;
					if (this.IsRevealed)
					{
						_screenController.RevealInitialScreen();
					}
				}
				else if (!result.IsStatusChangeSuccessful)
				{
					// login failed
					_errorMessage = "Login Failed: " + result.FailedMessage;
					if (_messageScreen != null)
					{
						_messageScreen.SetMessage(this.Name, _errorMessage, Title);
						_messageScreen.Reveal();
					}
					else
					{
						_screenController.SetStatusText(_errorMessage);
					}
				}
			}
		}

		/// <summary>
		/// Swaps submenus to match the mode. For example, a login request while Blank removes the
		/// blank menu and adds the phone menu if there is one. A logout request while Phone removes
		/// the phone menu and adds the blank one.
		/// </summary>
		private void UpdateMenu(bool login)
		{
			if (login)
			{
				switch (_menuDisplayed)
				{
					case CurrentMenuDisplayed.None:
						if (_subMenu !=null)
						{
							_screenController.AddSubMenu(_subMenu);
							_menuDisplayed = CurrentMenuDisplayed.Phone;
						}
						break;
					case CurrentMenuDisplayed.Blank:
						_screenController.RemoveSubMenu(_blankMenu);
						if(_subMenu != null)
						{
							_screenController.AddSubMenu(_subMenu);
							_menuDisplayed = CurrentMenuDisplayed.Phone;
						}
						else
						{
							_menuDisplayed = CurrentMenuDisplayed.None;
						}
						break;
					case CurrentMenuDisplayed.Phone:
					default:
						break;
				}
			}
			else
			{
				switch(_menuDisplayed)
				{
					case CurrentMenuDisplayed.None:
						_screenController.AddSubMenu(_blankMenu);
						break;
					case CurrentMenuDisplayed.Phone:
						_screenController.RemoveSubMenu(_subMenu);
						_screenController.AddSubMenu(_blankMenu);
						break;
					case CurrentMenuDisplayed.Blank:
					default:
						break;
				}
				// After any logout or unlock request the blank menu is recorded as showing,
				// whichever case ran.
				_menuDisplayed = CurrentMenuDisplayed.Blank;
			}
		}

		// enum to keep track of menu
		private enum CurrentMenuDisplayed
		{
			/// <summary>
			/// None means this screen has added no submenu to the controller.
			/// </summary>
			None,
			Phone,
			Blank
		}
	}
}
