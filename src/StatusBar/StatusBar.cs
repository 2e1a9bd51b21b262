/*
 * Builds a status strip and keeps it current. Configure creates text and image cells inside
 * several InformationList controls, reads the initial values, and subscribes to events from the
 * status, phone, jobs, fatigue, driver points, job state, download and Mcc queue sources.
 * StatusBar_Resize then lays the lists out from right to left across the client area. Most
 * handlers either recolour an icon cell with one of four brushes (disconnected, connected, active,
 * active light) or rewrite a cell's text. The status cell is shared between SetStatus messages and
 * the fatigue next-break text: the _isStatusTextSet flag and a named response-timer cookie decide
 * which one shows. The same timer, keyed by cookie strings, also drives the repeating clock
 * refresh.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using log4net;

using MelbeMex.Sys;
using MelbeMex.Sys.GPS;
using MelbeMex.Sys.Services;
using MelbeMex.Sys.Threading;
using MelbeMex.Sys.Config;

using MelbeMex.Transport.CE.API;
using MelbeMex.Transport.CE.Core;
using MelbeMex.Transport.CE.Gui;
using MelbeMex.Transport.CE.Core.Security;
using MelbeMex.Services.DownloadUpdates;

namespace MelbeMex.Transport.CE.Gui.StatusBar
{
	public class StatusBar : BaseControl
	{
		private static ILog _log = LogManager.GetLogger(typeof(StatusBar));

		/// <summary>
		/// Label shown on the GPRS cell when SIM slot 1 is in use; the constructor assigns it
		/// according to the OS major version.
		/// </summary>
		private string SIM_CARD_1_TEXT;
		private string SIM_CARD_2_TEXT;
        /// <summary>
        /// Timer cookies: TimerTimedOut compares the incoming cookie with these strings to choose
        /// its action, so the two must stay distinct.
        /// </summary>
        private readonly string CLEAR_STATUS_BAR_TEXT = "ClearStatusBarText";
        private readonly string UPDATE_TIME_DISPLAY = "UpdateTimeDisplay";
        private ScreenController _screenController = null;
		
		private StatusModel _statusModel = null;

        private TextCell _statusCell = null;
        private ImageCell _smsMessageCell = null;
        private TextCell _gprsStatusCell = null;
        private TextCell _gpsStatusCell = null;
        private TextCell _satelliteStatusCell = null;
		private TextCell _driverMessageCell = null;
        private TextCell _jobsCell = null;

        /// <summary>
        /// Cached phone values; UpdateGprsCell shows the active colour only when the SIM is active
        /// and both this and _phoneHasSignal are true.
        /// </summary>
        private bool _gprsStatus = false;
        private bool _phoneHasSignal;

        /// <summary>
        /// Both set in Configure. The satellite flag follows the Mcc service's modem setting. The
        /// motion flag comes from config and can later be switched on by EnableMotionIcon.
        /// </summary>
        private bool _iconsVisible_Satellite;
        private bool _iconsVisible_Motion;

		private TextCell _timeCell = null;
	    private TextCell _versionCell = null;

        private TextCell	_ignitionCell = null;
        private TextCell	_motionSensorCell = null;
        private TextCell    _batteryCell = null;
        private TextCell    _iapQueueCell = null;
		private TextCell	_driverPointsCell = null;
        private TextCell    _jobStateCell = null;
        private TextCell _mccQueueCell = null;
		
		private InformationList		_statusList = null;
		private InformationList		_iconsList = null;
		private InformationList		_timeList = null;
		private InformationList _driverPointsList = null;
		private InformationList     _driverMessageList = null;
        private InformationList _jobsList = null;

		private InformationList		_versionList = null;
		private InformationList		_batteryList = null;
		private InformationList		_iapQList = null;
        private InformationList _mccQList = null;

        /// <summary>
        /// Icon background colours, in increasing order of status: disconnected, connected, active,
        /// plus active light for a GPS fix whose data is not valid.
        /// </summary>
        private Brush _iconStatusActive;
        private Brush _iconStatusConnected;
        private Brush _iconStatusDisconnected;
        private Brush _iconStatusActiveLight;

		/// <summary>
		/// Delay handed to the response timer before a temporary status message is replaced by the
		/// next-break text; Configure reads it from config with a default of 2000.
		/// </summary>
		private int		_clearStatusBarTime;
		/// <summary>
		/// Latest fatigue text and flags, always stored so ClearStatusText can put them back after
		/// a temporary message expires.
		/// </summary>
		private string	_nextBreakText;
		private bool	_isNextBreakOverDue;
        private bool    _isFatigueOutOfCoverage = false;
        /// <summary>
        /// True while a SetStatus message owns the status cell. Fatigue updates then only store
        /// their values and leave the cell alone, until ClearStatusText resets the flag.
        /// </summary>
        private bool _isStatusTextSet = false;
		private Brush		_statusBrush;
		private Brush		_overDueBrush;
        private Brush _fatigueOutOfCoverageBrush;
		private ImageCell	_muteCell;
        private Image _muteOn;
        private Image _muteOff;

		public StatusBar()
		{
			this.Resize += new EventHandler(StatusBar_Resize);

            // Major version 6 gets one pair of SIM labels and every other version gets the other
            // pair.
            if (Environment.OSVersion.Version.Major == 6)
            {
                SIM_CARD_1_TEXT = "N1";
                SIM_CARD_2_TEXT = "N2";
            }
            else
            {
                SIM_CARD_1_TEXT = "ND";
                SIM_CARD_2_TEXT = "NV";
            }
		}

		/// <summary>
		/// Must run before the control is first resized, because StatusBar_Resize reads lists
		/// created here. The Resize handler is attached in the constructor, so a resize before
		/// Configure finds those lists still null.
		/// </summary>
		public void Configure(ScreenController screenController, IConfigSection config)
		{
			_screenController = screenController;

            // The service is cast with 'as' and dereferenced at once, so the "Mcc" entry must be
            // an InterfaceCommsService.
            InterfaceCommsService mcc = ServicesList.Instance["Mcc"] as InterfaceCommsService;
            mcc.OnQueueSizeChanged += new InterfaceCommsService.MccQueueSizeDelegate(DataHandlerQueueChanged);

            _iconsVisible_Satellite = mcc.IsSatelliteModemUsed;
            _iconsVisible_Motion = config["ICONS_Visible_Motion", false];
			
			_isNextBreakOverDue = false;
			_isStatusTextSet = false;
			_nextBreakText = string.Empty; 
			_isFatigueOutOfCoverage = false;
			// One height shared by every icon cell, and reused by StatusBar_Resize for the icon
			// row.
			int iconHeight = Consts.Ints["StatusBarIconsHeight"];

			_statusList = new InformationList(1, false, false);
			Controls.Add(_statusList); 
			_statusList.Visible = true;

			_statusBrush = Consts.Brushes["StatusBar.Status", "Yellow"];
			_overDueBrush = Consts.Brushes["StatusBar.OverDue", "Red"];
            _fatigueOutOfCoverageBrush = Consts.Brushes["StatusBar.OutOfCoverage", "Orange"];
			
			_statusCell = new TextCell(string.Empty, Consts.Fonts["StatusBar.Status"], _statusBrush, Alignment.Left);
			// Lets the status cell shrink its font so longer messages fit its bounds.
			_statusCell.ResizeFontToFit = true;

			_statusList.SetList(new IInformationCell[] {_statusCell}); 

			_timeList = new InformationList(1, false, false);
			Controls.Add(_timeList);
			_timeList.Visible = true;

			_timeCell = new TextCell((object) string.Empty,
				Consts.Fonts["StatusBar.Time"],
				Consts.Brushes["StatusBar.Time", "White"],
				Alignment.Left, Rectangle.Empty, 209, -1);
			_timeList.SetList(new IInformationCell[] {_timeCell});

			_iconsList = new InformationList(1, false, false);
			Controls.Add(_iconsList);
			_iconsList.Visible = true;

			// Each icon cell is added in turn to this flow layout, which sits inside a single row
			// layout and becomes the icon list's only cell.
			RowLayoutManager rowLayoutManager = new RowLayoutManager(Alignment.TopLeft);

			FlowLayoutManager flowLayoutManager = new FlowLayoutManager(Alignment.TopLeft);
			rowLayoutManager.Add(flowLayoutManager);

			_iconStatusDisconnected = Consts.Brushes["StatusBar.IconStatusDisconnected", "Red"];
			_iconStatusConnected = Consts.Brushes["StatusBar.IconStatusConnected", "Orange"];
			_iconStatusActive = Consts.Brushes["StatusBar.IconStatusActive", "Green"];
            _iconStatusActiveLight = Consts.Brushes["StatusBar.IconStatusActiveLight", "LightGreen"]; 

			Font iconStatusFont = Consts.Fonts["StatusBar.IconStatus"];
			Brush iconStatusTextBrush = Consts.Brushes["StatusBar.IconStatusText", "Black"];

			// May be null. Each later use of phoneModel checks for null first, and the else branch
			// below supplies defaults instead.
			IPhoneModel phoneModel = (IPhoneModel)screenController.CEProcess.GetModel("Phone");
			
			_gprsStatusCell = new TextCell(SIM_CARD_1_TEXT, iconStatusFont, iconStatusTextBrush, Alignment.TopLeft, Rectangle.Empty, 25, iconHeight);
			// Starting in slot 2 shows the second label; OnGprsActiveChanged keeps the label in
			// step after that.
			if(phoneModel != null && phoneModel.SimCardSlot == 2)
			{
				_gprsStatusCell.Text = SIM_CARD_2_TEXT;
			}
			_gprsStatusCell.BackgroundBrush = _iconStatusDisconnected;
			flowLayoutManager.Add(_gprsStatusCell);

            _gpsStatusCell = new TextCell("G", iconStatusFont, iconStatusTextBrush,
				Alignment.TopLeft, Rectangle.Empty, 14, iconHeight);
			_gpsStatusCell.BackgroundBrush = _iconStatusDisconnected;
            flowLayoutManager.Add(_gpsStatusCell);

            _ignitionCell = new TextCell("I", iconStatusFont, iconStatusTextBrush,
                Alignment.TopLeft, Rectangle.Empty, 14, iconHeight);
			_ignitionCell.BackgroundBrush = _iconStatusDisconnected;
			flowLayoutManager.Add(_ignitionCell);

            _motionSensorCell = new TextCell("M", iconStatusFont, iconStatusTextBrush,
                Alignment.TopLeft, Rectangle.Empty, 14, iconHeight);
			_motionSensorCell.BackgroundBrush = _iconStatusDisconnected;
			flowLayoutManager.Add(_motionSensorCell);
            // The motion cell is always created and added but starts hidden unless config enables
            // it, so EnableMotionIcon only has to make it visible.
            _motionSensorCell.Visible = _iconsVisible_Motion;

            // The satellite cell exists only in this case, and OnSatelliteChanged is subscribed
            // only under the same flag, so that handler never sees a null cell.
            if (_iconsVisible_Satellite)
            {
                _satelliteStatusCell = new TextCell("S", iconStatusFont, iconStatusTextBrush,
                    Alignment.TopLeft, Rectangle.Empty, 14, iconHeight);
                _satelliteStatusCell.BackgroundBrush = _iconStatusDisconnected;
                flowLayoutManager.Add(_satelliteStatusCell);
            }

            IJobStateModel jobStateModel = (IJobStateModel)screenController.CEProcess.GetModel("JobState");

            if (jobStateModel != null)
            {
                _jobStateCell = new TextCell("□", iconStatusFont, iconStatusTextBrush,
                Alignment.TopLeft, Rectangle.Empty, 14, iconHeight);
                // This SolidBrush is created and owned here; jobStateModel_OnJobStateChanged
                // disposes it when the state changes.
                _jobStateCell.BackgroundBrush = new SolidBrush(jobStateModel.CurrentState.Colour);

                flowLayoutManager.Add(_jobStateCell);
            }

            _smsMessageCell = new ImageCell(Consts.Images["New.Message"], Alignment.Top,
                new Rectangle(2, 0, 2, 0), -1, iconHeight);

            flowLayoutManager.Add(_smsMessageCell);

            // Taken with 'as' and used on the next line, so the "Status" model must be a
            // StatusModel.
            _statusModel = screenController.CEProcess.GetModel("Status") as StatusModel;
            // The mute icon exists only in the two iMute modes. Elsewhere _muteCell stays null and
            // MuteHasChanged is never subscribed.
            if (_statusModel.MuteMode == MuteModes.iMute || _statusModel.MuteMode == MuteModes.iMuteWithUISocket)
            {
                _statusModel.OnMuteChanged += new MuteChanged(MuteHasChanged);

                _muteOn = Consts.Images["MuteOn"];
                _muteOff = Consts.Images["MuteOff"];

                if (_statusModel.Mute == true)
                    _muteCell = new ImageCell(_muteOn, Alignment.Top, new Rectangle(2, 0, 2, 0), -1, iconHeight);
                else
                    _muteCell = new ImageCell(_muteOff, Alignment.Top, new Rectangle(2, 0, 2, 0), -1, iconHeight);

                flowLayoutManager.Add(_muteCell);
            }

            _iconsList.SetList(new IInformationCell[] { rowLayoutManager });

			// The driver message and jobs flags sit in lists of their own, so their visibility is
			// switched for the whole list and not for a cell.
			_driverMessageList = new InformationList(1, false, false);
			Controls.Add(_driverMessageList); 
			
			_driverMessageCell = new TextCell("M", iconStatusFont, Consts.Brushes["StatusBar.Status", "Yellow"],
				Alignment.TopLeft, Rectangle.Empty, 14, iconHeight);
			_driverMessageList.SetList(new IInformationCell[] {_driverMessageCell}); 

            _jobsList = new InformationList(1, false, false);
            Controls.Add(_jobsList);

            _jobsCell = new TextCell("J", iconStatusFont, Consts.Brushes["StatusBar.Status", "Yellow"],
                Alignment.TopLeft, Rectangle.Empty, 14, iconHeight);
            _jobsList.SetList(new IInformationCell[] { _jobsCell }); 


            _batteryList = new InformationList(1, false, false);
            Controls.Add(_batteryList); 
			// Placeholder texts "0V" and "0Q" show until the first battery or queue event arrives.
			_batteryCell = new TextCell("0V",
				Consts.Fonts["StatusBar.Version"],
				Consts.Brushes["StatusBar.Version", "White"],
				Alignment.BottomLeft, Rectangle.Empty, -1, -1);
			_batteryList.SetList(new IInformationCell[] {_batteryCell}); 

            _iapQList = new InformationList(1, false, false);
            Controls.Add(_iapQList);
			_iapQueueCell = new TextCell("0Q",
				Consts.Fonts["StatusBar.Version"],
				Consts.Brushes["StatusBar.Version", "White"],
				Alignment.Bottom, Rectangle.Empty, -1, -1);
			_iapQList.SetList(new IInformationCell[] {_iapQueueCell}); 

            _mccQList = new InformationList(1, false, false);
            Controls.Add(_mccQList);
            _mccQueueCell = new TextCell("0Q",
                Consts.Fonts["StatusBar.Version"],
                Consts.Brushes["StatusBar.Version", "White"],
                Alignment.Bottom, Rectangle.Empty, -1, -1);
            _mccQList.SetList(new IInformationCell[] { _mccQueueCell });  

            _versionList = new InformationList(1, false, false);
			Controls.Add(_versionList); 
			_versionCell = new TextCell(string.Empty,
				Consts.Fonts["StatusBar.Version"],
				Consts.Brushes["StatusBar.Version", "White"],
				Alignment.BottomRight, Rectangle.Empty, -1, -1);
			_versionList.SetList(new IInformationCell[] {_versionCell}); 


			// OnGpsActiveChanged is subscribed to both the GPS active and the mode indicator
			// events, because UpdateGpsCell reads the antenna, active and mode values together.
			_statusModel.OnBatteryLevelChanged +=
				new StatusModel.StatusModelEvent(OnBatteryLevelChanged);
			_statusModel.OnGpsAntennaStatusChanged +=
				new StatusModel.StatusModelEvent(OnGpsAntennaStatusChanged);
			_statusModel.OnIapQueueSizeChanged +=
				new StatusModel.StatusModelEvent(OnIapQueueSizeChanged);
			_statusModel.OnIgnitionChanged +=
				new IgnitionStatusChanged(OnIgnitionChanged);
			_statusModel.OnSimCardStatusChanged +=
				new StatusModel.StatusModelEvent(OnSimCardStatusChanged);
			_statusModel.OnClockSyncChanged +=
				new StatusModel.StatusModelEvent(OnClockSyncChanged);
			_statusModel.OnGpsActiveChanged +=
				new StatusModel.StatusModelEvent(OnGpsActiveChanged);
			_statusModel.OnGpsModeIndicatorChanged +=
				new StatusModel.StatusModelEvent(OnGpsActiveChanged);

			// Only subscribed when the icon is visible from the start; EnableMotionIcon subscribes
			// later otherwise, and its guard prevents a second subscription.
			if(_iconsVisible_Motion)
			{
				_statusModel.OnMotionSensorStatusChanged +=
					new StatusModel.StatusModelEvent(OnMotionSensorStatusChanged);
			}
            
			if(phoneModel != null)
			{
                // Voicemail reuses the SMS handler, which shows the envelope for either unread SMS
                // or voicemail. A SIM change reuses the GPRS handler, which also swaps the slot
                // label.
                phoneModel.OnSmsReadChanged += new IPhoneModelEvent(OnSmsReadChanged);
                phoneModel.OnGprsActiveChanged += new IPhoneModelEvent(OnGprsActiveChanged);
                phoneModel.OnVoiceMailReceived += new IPhoneModelEvent(OnSmsReadChanged);
                phoneModel.OnSimCardChanged += new IPhoneModelEvent(OnGprsActiveChanged);
                phoneModel.OnSignalStrengthChanged += new IPhoneModelEvent(OnSignalStrengthChanged);

                _gprsStatus = phoneModel.GprsStatus;
                _smsMessageCell.Visible = phoneModel.UnreadSmsMessages;
                _phoneHasSignal = phoneModel.HasSignal;
			}
			else
			{
				// Without a phone model both flags are true, so the GPRS cell colour depends on
				// the SIM status alone.
				_gprsStatus = true;  
				_smsMessageCell.Visible = false;
				_phoneHasSignal = true;
			}

			if(_iconsVisible_Satellite == true)
			{
				_statusModel.OnSatelliteChanged += new SatelliteStatusChanged(OnSatelliteChanged);
			}			

			IJobsModel jobsModel = (IJobsModel)screenController.CEProcess.GetModel("Jobs");
			if(jobsModel != null)
			{
				jobsModel.OnDriverMessageReadChanged +=
					new IJobsModelEvent(OnDriverMessageReadChanged);
				if (jobsModel.UnreadMessages == false)
				{
					_driverMessageList.Visible = false;
				}
                jobsModel.OnJobReadChanged +=
                    new IJobsModelEvent(OnJobReadChanged);
                if (jobsModel.UnreadJobs == false)
                {
                    _jobsList.Visible = false;
                }
			}
			else
			{
				// Without a jobs model nothing can be unread, so both flags are hidden.
				_driverMessageList.Visible = false;	// no job model available 
				_jobsList.Visible = false;
			}

			// The version cell follows whichever screen is revealed, blank when that screen has no
			// version.
			Screen.OnRevealed += new Screen.ScreenEvent(ScreenRevealed);
			
			_screenController.CEProcess.Timer.ResponseTimedOut +=
				new ResponseTimer.ResponseTimerEvent(TimerTimedOut);

			_clearStatusBarTime = config["ClearStatusBarTime", 2000];

			IDownloadUpdateService svc = 
				ServicesList.Instance["DownloadUpdates"] as IDownloadUpdateService;
			
			if(svc != null)
			{
				// Only providers that implement IDownloadUpdateProvider are hooked. Their progress
				// and completion messages go through SetStatus, so each message clears itself
				// after the delay.
				foreach(IProvider provider in svc)
				{
					IDownloadUpdateProvider prov = provider as IDownloadUpdateProvider;
					if(prov != null)
					{
						prov.OnDownloadProgress +=
							new DownloadProgress(DownloadProviderDownloadProgress);
						prov.OnUpdateReady +=
							new UpdateReady(DownloadProviderUpdateReady);
					}
				}
			}

			// The points list is created only when the model exists; StatusBar_Resize checks
			// _driverPointsList for null and gives it zero width otherwise.
			IDriverPoints driverPointsModel = screenController.CEProcess.GetModel("DriverPoints") as IDriverPoints;
			if(driverPointsModel != null)
			{
				driverPointsModel.OnDriverPointsChanged +=
					new DriverCurrentPointsChanged(OnDriverPointsChanged);

				_driverPointsList = new InformationList(1, false, false); 
				Controls.Add(_driverPointsList);
				_driverPointsCell = new TextCell(string.Empty,
					Consts.Fonts["StatusBar.Status"],
					Consts.Brushes["StatusBar.Status", "Yellow"],
					Alignment.Left, Rectangle.Empty, -1, -1);
				
				_driverPointsList.SetList(new IInformationCell[] {_driverPointsCell});
			}

			IFatigueModel fatigueModel = screenController.CEProcess.GetModel("Fatigue") as IFatigueModel;
			if (fatigueModel != null)
			{
				fatigueModel.OnNextBreakStatusTextChanged +=
					new NextBreakStatusTextChangedDelegate(FatigueOnNextBreakStatusTextChanged);
				// Seeds the status cell with the current next-break text. _isStatusTextSet was
				// reset above, so the text is written straight away.
				FatigueOnNextBreakStatusTextChanged(fatigueModel.TimeToNextBreakStatusText,
					fatigueModel.IsBreakOverDue,fatigueModel.IsOutOfCoverage);
			}

            if (jobStateModel != null)
            {
                jobStateModel.OnJobStateChanged +=
                    new CurrentJobStateChanged(jobStateModel_OnJobStateChanged);
            }
		}

		/// <summary>
		/// Shows a message that reverts to the next-break text after _clearStatusBarTime.
		/// </summary>
		public void SetStatus(string text)
		{
			SetStatus(text, true);
		}

		/// <summary>
		/// The flag is raised before the invoke, so SetStatusText always picks the normal status
		/// brush for these messages, never the overdue or coverage colours.
		/// </summary>
		public void SetStatus(string text, bool clearText)
		{
            _isStatusTextSet = true;
			SafeInvoke(new MethodCallInvoker(SetStatusText),
				new object[] { text, clearText});
		}

		/// <summary>
		/// Safe to call more than once: the flag check makes sure the motion event is subscribed a
		/// single time.
		/// </summary>
		public void EnableMotionIcon()
		{
			if (_iconsVisible_Motion == false)
			{
				_iconsVisible_Motion = true;
				_motionSensorCell.Visible = true;
				
				_statusModel.OnMotionSensorStatusChanged +=
					new StatusModel.StatusModelEvent(OnMotionSensorStatusChanged);
			}	
		}

		/// <summary>
		/// Lays out from the right edge inward. Example with a client width of 640 after the
		/// 1-pixel inset (X 1 to Right 639): the driver message list gets X 624, jobs 609, icons
		/// 509 (width 100), time 324 (185), points 239 (85), and status X 1 with width 638−400 =
		/// 238. The jobs and message widths are reserved even while those lists are hidden.
		/// </summary>
		private void StatusBar_Resize(object sender, EventArgs e)
		{
			Rectangle rect = this.ClientRectangle;
			rect.Inflate(-1, -1);
			rect.X = rect.Right - 15;
			rect.Width = 15;
			rect.Height = Consts.Ints["StatusBarIconsHeight"];
			_driverMessageList.Bounds = rect;

            Rectangle jobRect = this.ClientRectangle;
            jobRect.Inflate(-1, -1);
            // Positioned from the driver message rectangle's left edge, so the jobs flag sits
            // immediately to its left.
            jobRect.X = rect.Left - 15;
            jobRect.Width = 15;
            jobRect.Height = Consts.Ints["StatusBarIconsHeight"];
            _jobsList.Bounds = jobRect;

			rect = this.ClientRectangle;
			rect.Inflate(-1, -1);
			const int kEasyIconWidth = 100;
		    rect.X = rect.Right - kEasyIconWidth - _driverMessageList.Bounds.Width - _jobsList.Bounds.Width;
			rect.Width = kEasyIconWidth;
			rect.Height = Consts.Ints["StatusBarIconsHeight"];
			_iconsList.Bounds = rect;

			const int kTimeWidth = 185;
			rect = this.ClientRectangle;
			rect.Inflate(-1, -1);
			rect.X = _iconsList.Bounds.Left - kTimeWidth;
			rect.Width = kTimeWidth;
			_timeList.Bounds = rect;

			int pointsWidth = 0;
			if(_driverPointsList != null)
			{
				pointsWidth = 85;
				rect = this.ClientRectangle;
				rect.Inflate(-1, -1);
				rect.X = _timeList.Bounds.Left - pointsWidth; 
				rect.Width = pointsWidth;
				_driverPointsList.Bounds = rect;
			}

			rect = this.ClientRectangle;
			rect.Inflate(-1, -1);
			// The subtracted widths match the lists placed to the right, so the status list ends
			// where the points list (or the time list, when there are no points) begins.
			rect.Width -= _iconsList.Bounds.Width + _timeList.Bounds.Width
				+ _driverMessageList.Bounds.Width + _jobsList.Bounds.Width + pointsWidth;
			_statusList.Bounds = rect;

			// Second row, under the icons. With icons at Y 1 and height h, these lists start at Y
			// 1+h and take the rest of the inset height. Version is 20 wide at the far right.
			// Battery starts at the icons' left edge, and the two queue cells follow at 5-pixel
			// gaps, 30 wide each.
			rect = this.ClientRectangle;
			rect.Inflate(-1, -1);
			rect.X = rect.Right - 20;
			rect.Width = 20;
			rect.Y = _iconsList.Bounds.Bottom;
			rect.Height -= _iconsList.Bounds.Bottom;
			_versionList.Bounds = rect;

			rect = this.ClientRectangle;
			rect.Inflate(-1, -1);
			rect.X = _iconsList.Bounds.Left;
			rect.Width = 30;
			rect.Y = _iconsList.Bounds.Bottom;
			rect.Height -= _iconsList.Bounds.Bottom;
			_batteryList.Bounds = rect;

			rect = this.ClientRectangle;
			rect.Inflate(-1, -1);
			rect.X = _batteryList.Bounds.Right + 5;
			rect.Width = 30;
			rect.Y = _iconsList.Bounds.Bottom;
			rect.Height -= _iconsList.Bounds.Bottom;
			_iapQList.Bounds = rect;

            rect = this.ClientRectangle;
            rect.Inflate(-1, -1);
            rect.X = _iapQList.Bounds.Right + 5;
            rect.Width = 30;
            rect.Y = _iconsList.Bounds.Bottom;
            rect.Height -= _iconsList.Bounds.Bottom;
            _mccQList.Bounds = rect;
		}

		protected override void RenderForeground(PaintEventArgs e)
		{
			// DrawRectangle covers width+1 pixels, so subtracting 1 keeps the right and bottom
			// edges of the frame inside the control.
			e.Graphics.DrawRectangle(Consts.Pens["Window.Frame", "BlueViolet"],
				0, 0, this.ClientSize.Width - 1, this.ClientSize.Height - 1);
		}

		/// <summary>
		/// obj holds the text and the clearText flag. Overdue takes priority over out-of-coverage,
		/// and both apply only when no SetStatus message owns the cell. True arms the clear timer.
		/// False cancels any pending clear, so a message set without clearing stays until a later
		/// clearing message expires.
		/// </summary>
		private void SetStatusText(object[] obj)
		{
			_statusCell.Text = obj[0].ToString();
			
			if (_isStatusTextSet == false && _isNextBreakOverDue == true)
			{
				_statusCell.Brush = _overDueBrush;
			}
            else if (_isStatusTextSet == false && _isFatigueOutOfCoverage == true)
            {
                _statusCell.Brush = _fatigueOutOfCoverageBrush; 
            }
			else
			{
				_statusCell.Brush = _statusBrush;
			}

			if ((bool) obj[1])
			{
				_screenController.CEProcess.Timer.SetTimer(CLEAR_STATUS_BAR_TEXT, null, _clearStatusBarTime);
			}
			else
			{
				_screenController.CEProcess.Timer.ClearTimer(CLEAR_STATUS_BAR_TEXT);
			}				
		}

		/// <summary>
		/// Runs when the clear cookie fires. It hands the cell back to the fatigue text; when
		/// neither fatigue flag is set, the normal brush left by SetStatusText remains.
		/// </summary>
		private void ClearStatusText(object[] obj)
		{
            _isStatusTextSet = false; 
			_statusCell.Text = _nextBreakText;
			if (_isNextBreakOverDue == true)
			{
				_statusCell.Brush = _overDueBrush;
			}
            else if (_isFatigueOutOfCoverage == true)
            {
                _statusCell.Brush = _fatigueOutOfCoverageBrush; 
            }
		}

        private void OnSmsReadChanged(IPhoneModel phoneModel)
        {
            if (phoneModel.UnreadSmsMessages || phoneModel.VoiceMailReceived)
            {
                _smsMessageCell.Visible = true;
            }
            else
            {
                _smsMessageCell.Visible = false;
            }
        }

        private void OnGprsActiveChanged(IPhoneModel phoneModel)
		{
            _gprsStatus = phoneModel.GprsStatus;
            // The label switches only when it shows the other slot's label; a slot value other
            // than 1 or 2 leaves it unchanged.
            if (phoneModel.SimCardSlot == 1 && _gprsStatusCell.Text.Equals(SIM_CARD_2_TEXT))
			{
				_gprsStatusCell.Text = SIM_CARD_1_TEXT; 
            }
			else if (phoneModel.SimCardSlot == 2 && _gprsStatusCell.Text.Equals(SIM_CARD_1_TEXT))
			{
				_gprsStatusCell.Text = SIM_CARD_2_TEXT;
			}

			UpdateGprsCell();
		}

        private void OnSignalStrengthChanged(IPhoneModel phoneModel)
        {
            _phoneHasSignal = phoneModel.HasSignal;

            UpdateGprsCell(); 
        }

        /// <summary>
        /// Any value outside the three handled states leaves the brush as it was.
        /// </summary>
        private void OnSatelliteChanged(TriStateStatus satellite)
        {
            switch (satellite)
            {
                case TriStateStatus.Disconnected:
                    _satelliteStatusCell.BackgroundBrush = _iconStatusDisconnected;
                    break;
                case TriStateStatus.Connected:
                    _satelliteStatusCell.BackgroundBrush = _iconStatusConnected;
                    break;
                case TriStateStatus.Active:
                    _satelliteStatusCell.BackgroundBrush = _iconStatusActive;
                    break;
            }
        }

		/// <summary>
		/// Example: SIM Active with GPRS on but no signal gives the connected colour; all three
		/// true gives active. Disconnected and Connected SIM states ignore the phone flags.
		/// </summary>
		private void UpdateGprsCell()
		{
			switch (_statusModel.SimCard)
			{
			case TriStateStatus.Disconnected:
				_gprsStatusCell.BackgroundBrush = _iconStatusDisconnected;
				break;
			case TriStateStatus.Connected:
				_gprsStatusCell.BackgroundBrush = _iconStatusConnected;
				break;
			case TriStateStatus.Active:
                if (!_gprsStatus || !_phoneHasSignal)
                {
                    _gprsStatusCell.BackgroundBrush = _iconStatusConnected;
                }
                else
                {
                    _gprsStatusCell.BackgroundBrush = _iconStatusActive;
                }
				break;
			}
		}

        private void OnDriverMessageReadChanged(IJobsModel jobsModel)
        {
            if (jobsModel.UnreadMessages)
            {
                _driverMessageList.Visible = true;
            }
            else
            {
                _driverMessageList.Visible = false;
            }
        }

        private void OnJobReadChanged(IJobsModel jobModel)
        {
            if (jobModel.UnreadJobs)
            {
                _jobsList.Visible = true;
            }
            else
            {
                _jobsList.Visible = false;
            }
        }

		private void UpdateTime(object[] obj)
		{
			// GPS time is used while GPS is active, otherwise the device clock, in 24-hour time
			// with a two-digit year.
			if(_statusModel.GpsActive == true)
			{
				_timeCell.Text = _statusModel.GpsTime.ToString("HH:mm:ss dd/MM/yy");
			}
			else
			{
				_timeCell.Text = DateTime.Now.ToString("HH:mm:ss dd/MM/yy");
			}
		}

		/// <summary>
		/// Order of checks: no antenna gives disconnected; an active fix with DataNotValid gives
		/// active light; any other active fix gives active; an antenna without an active fix gives
		/// connected.
		/// </summary>
		private void UpdateGpsCell()
		{
			if (_statusModel.GpsAntennaConnected == false)
			{
				_gpsStatusCell.BackgroundBrush = _iconStatusDisconnected;
			}
			else
			{
				if (_statusModel.GpsActive == true)
				{
					if(_statusModel.GpsModeIndicator == GPRMCPosition.ModeIndicatorTypes.DataNotValid)
					{
						_gpsStatusCell.BackgroundBrush = _iconStatusActiveLight;
					}
					else
					{
						_gpsStatusCell.BackgroundBrush = _iconStatusActive;
					}

				}
				else
				{
					_gpsStatusCell.BackgroundBrush = _iconStatusConnected;
				}
			}
		}

		private void ScreenRevealed(Screen screen)
		{
			IVersion version = screen as IVersion; 
			if (version != null)
			{
				_versionCell.Text = version.VersionNumber;
			}
			else
			{
				_versionCell.Text = string.Empty;
			}
		}

		private void OnSimCardStatusChanged(StatusModel model)
		{
			UpdateGprsCell();
		}

		private void OnMotionSensorStatusChanged(StatusModel model)
		{
			// Guards the cell before recolouring; unhandled states leave the brush unchanged.
			if (_motionSensorCell != null)
			{
			    switch (model.MotionSensor)
			    {
				    case TriStateStatus.Disconnected:
					    _motionSensorCell.BackgroundBrush = _iconStatusDisconnected;
					    break;
				    case TriStateStatus.Connected:
					    _motionSensorCell.BackgroundBrush = _iconStatusConnected;
					    break;
				    case TriStateStatus.Active:
					    _motionSensorCell.BackgroundBrush = _iconStatusActive;
					    break;
			    }
			}
		}

		private void OnIgnitionChanged(TriStateStatus ignition)
		{
			switch (ignition)
			{
				case TriStateStatus.Disconnected:
					_ignitionCell.BackgroundBrush = _iconStatusDisconnected;
					break;
				case TriStateStatus.Connected:
					_ignitionCell.BackgroundBrush = _iconStatusConnected;
					break;
				case TriStateStatus.Active:
					_ignitionCell.BackgroundBrush = _iconStatusActive;
					break;
			}
		}

		private void OnIapQueueSizeChanged(StatusModel model)
		{
			// A queue of 3 shows as "3Q".
			_iapQueueCell.Text = string.Format("{0}Q", model.IapQueue);
		}

		private void OnGpsAntennaStatusChanged(StatusModel model)
		{
			UpdateGpsCell();
		}

		private void OnBatteryLevelChanged(StatusModel model)
		{
			_batteryCell.Text = string.Format("{0}V", model.Battery);
		}

		private void OnGpsActiveChanged(StatusModel model)
		{
			UpdateGpsCell();
		}

		private void OnClockSyncChanged(StatusModel model)
		{
			// Starts the clock loop only while the clock is unsynced and the time text is still
			// empty. Once UpdateTime has written the text, later events no longer start a second
			// loop.
			if (model.ClockSync != ClockSyncStatus.Synced && _timeCell.Text.Equals(string.Empty))
			{
				TimerTimedOut(UPDATE_TIME_DISPLAY, null);
			}
		}

		/// <summary>
		/// Dispatches on the cookie; unrecognised cookies are ignored.
		/// </summary>
		private void TimerTimedOut(object cookie, object data)
		{
			if (cookie.Equals(CLEAR_STATUS_BAR_TEXT) == true)
			{
				SafeInvoke(new MethodCallInvoker(ClearStatusText), new object[]{});
			}
			else if (cookie.Equals(UPDATE_TIME_DISPLAY) == true)
			{
				SafeInvoke(new MethodCallInvoker(UpdateTime), new object[]{});
				// Re-arms itself every 1000, so after the first call the clock refreshes
				// continuously.
				_screenController.CEProcess.Timer.SetTimer(UPDATE_TIME_DISPLAY, null, 1000);
			}
		}

		private void DownloadProviderDownloadProgress(string name, int segmentNumber, int totalSegments)
		{
			// For example, name "Maps" at segment 3 of 10 shows "Maps Download : 3 of 10" and
			// clears after the delay.
			SetStatus(string.Format("{0} Download : {1} of {2}", name, segmentNumber, totalSegments));
		}
		
		private void DownloadProviderUpdateReady(string name, bool forceUpdate)
		{
			SetStatus(string.Format("{0} Download Complete", name));
		}

		private void OnDriverPointsChanged(IDriverPoints driverPoints )
		{
			// A score of -1 blanks the cell; any other score shows, for example, "42 Pts".
			if(driverPoints.CurrentScore == -1)
			{
				_driverPointsCell.Text = string.Empty;
				return;
			}
			_driverPointsCell.Text = string.Format("{0} Pts", driverPoints.CurrentScore);
		}

		/// <summary>
		/// Values are stored every time, so a later ClearStatusText restores the latest text and
		/// colour. The cell is written without starting the clear timer, so the text stays until
		/// the next change.
		/// </summary>
		private void FatigueOnNextBreakStatusTextChanged(string text, bool overDue, bool outOfCoverage)
		{
			_nextBreakText = text;
			_isNextBreakOverDue = overDue;
			_isFatigueOutOfCoverage = outOfCoverage;
            if (_isStatusTextSet == false) //Prevent Clear Status Text from removing set status text. 
            {
                SafeInvoke(new MethodCallInvoker(SetStatusText),
                                   new object[] { text, false });
            }
		}

        private void jobStateModel_OnJobStateChanged(IJobState currentState)
        {
            // The cell's brush is this bar's own, so the one it replaces is disposed.
            if (_jobStateCell.BackgroundBrush != null)
            {
                _jobStateCell.BackgroundBrush.Dispose();
            }
            // An empty state colour leaves the cell with no background at all.
            if (currentState.Colour.Equals(Color.Empty) == true)
            {
                _jobStateCell.BackgroundBrush = null;
                return;
            }
            _jobStateCell.BackgroundBrush = new SolidBrush(currentState.Colour); 
        }

        private void DataHandlerQueueChanged(int queueSize)
        {
            // Fed by the Mcc service's queue event subscribed at the start of Configure; a size of
            // 5 shows as "5Q".
            _mccQueueCell.Text = string.Format("{0}Q", queueSize);
        }

        private void MuteHasChanged(bool mute)
        {
            // Subscribed only in the iMute modes, where _muteCell and both images were created.
            if (mute == true)
            {
                _muteCell.Image = _muteOn;
            }
            else
            {
                _muteCell.Image = _muteOff;
            }
        }

	}
}
