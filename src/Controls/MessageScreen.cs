#region Using directives

using System;
using System.Windows.Forms;
using System.Drawing;

using log4net;

using MelbeMex.Transport.CE.Core;
using MelbeMex.Sys.Config;

#endregion

namespace MelbeMex.Transport.CE.Gui.Controls
{
	/// <summary>
	/// The message screen gets configured by the following attributes.
	/// IMAGE - if image is specified then the image is displayed on the screen.
	/// HEADER - if the header is set it is displayed under the image. The header is a string that is displayed bigger than the normal body font.
	/// MESSAGE - if set this is the message displayed.
	/// MENU - what type of menubar do you want. This can be set to one of the following types of bars:
	///		MAIN - the title bar consistent with all screens
	///		NONE - no title bar, used for alert messages where user must acknowledge an action
	///		USER - the title bar supplied by the caller. The caller should NOT add the bar to the screencontroller
	///		      the screen will automatically add and remove the bar
	/// BUTTONS - what buttons are displayed on the screen, typical would be OK and CANCEL
	/// 
	/// When the OK button is pressed (if the ok button is shown) the OK event is triggered
	/// If CANCEL is pressed CANCEL is fired
	/// If the message screen is hidden without being acknowledged, then the not acknowledged event is fired.
	/// 
	/// </summary>
	public class MessageScreen : BaseTitledScreen
	{
		#region MessageAcknowledged

		public delegate void MessageAcknowledged( string messageSenderName );
		public event MessageAcknowledged OnMessageAcknowledged;

		public event MessageAcknowledged OnMessageCancelled;

		public delegate void MessageNotAcknowledged( string messageSenderName );
		public event MessageNotAcknowledged OnMessageNotAcknowledged;

		#endregion

		#region Fields

		private string _messageSenderName;
		private InformationList _messageList;
		private ImageCell _imageCell;
		private TextCell _messageText;
		private TextCell _headerText;
		private SubMenu _blankMenu;
		private SubMenu _mainMenu;
		private SubMenu _userMenu;
		private MessageScreenMenu _lastMenu;
		private bool _messagedAcknowledged;
		private MessageScreenButtons _visibleButtons;
		private RowLayoutManager _rows;

		// OK and Cancel buttons, 2 cells containing buttons
		// and the layout flow they go in
		// it is harder to use the normal buttons as the document rendering
		// the message needs to know how tall the bitmap is.
		private PictureButton _okButton, _cancelButton;
		private ControlCell _okButtonCell, _cancelButtonCell;
		private FlowLayoutManager _okCancelButtonFlow;

		private Brush _normalTextBrush, _errorTextBrush;

		private int _dispatchId;
		private int _timeOut;
		private string _userDefinedOkText;

		#endregion

		#region Constructor

		public MessageScreen()
			: base( "Message" )
		{
			this.Resize += new EventHandler( Form_Resize );
		}

		#endregion

		#region Properties

		public int DispatchId
		{
			get { return _dispatchId; }
			set { _dispatchId = value; }
		}

		public string MessageSenderName
		{
			get { return _messageSenderName; }
		}

		public string UserDefinedOkText
		{
			get { return _userDefinedOkText; }
			set { _userDefinedOkText = value; }
		}

		#endregion

		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
			// Unsubscribing with a new delegate instance works because delegate equality compares
			// the target and the method.
			_screenController.CEProcess.Timer.ResponseTimedOut -= new MelbeMex.Sys.Threading.ResponseTimer.ResponseTimerEvent( TimerTimedOut );
		}

		#region Screen

		public override void Initialise()
		{
			base.Initialise();
			_screenController.CEProcess.Timer.ResponseTimedOut += new MelbeMex.Sys.Threading.ResponseTimer.ResponseTimerEvent( TimerTimedOut );
		}

		public override void Configure( ScreenController screenController, IConfigSection config )
		{
			base.Configure( screenController, config );

			_messageList = new InformationList( 1, false, false );
			this.Controls.Add( _messageList );
			_messageList.SetHeader( new IInformationCell[] { new HorizontalLineCell( 5 ) } );

			_normalTextBrush = Consts.Brushes["CellHeader", "White"];
			_errorTextBrush = Consts.Brushes["Message.Error", "LightRed"];

			_visibleButtons = MessageScreenButtons.None;

			_rows = new RowLayoutManager( Alignment.Centre );

			_imageCell = new ImageCell( null, Alignment.Centre, new Rectangle( 0, 5, 0, 5 ) );
			_rows.Add( _imageCell );

			_headerText = new TextCell( string.Empty, new Font( "Arial", 28, FontStyle.Regular ), _errorTextBrush, Alignment.Centre, new Rectangle( 10, 0, 10, 0 ) );
			_rows.Add( _headerText );

			_messageText = new TextCell( string.Empty, Consts.Fonts["CellHeader"], _normalTextBrush, Alignment.Centre, new Rectangle( 10, 0, 10, 0 ) );
			_rows.Add( _messageText );

			_okButton = new PictureButtonColor( KeyCodesASCII.OK, PictureButtonColor.ButtonColor.LargeWhite, "Ok" );
			_okButton.Click += new EventHandler( Ok_Click );
			_okButtonCell = new ControlCell( _okButton, Alignment.Centre, new Rectangle( 10, 2, 10, 2 ) );

			_cancelButton = new PictureButtonColor( KeyCodesASCII.None, PictureButtonColor.ButtonColor.LargeWhite, "Cancel" );
			_cancelButton.Click += new EventHandler( Cancel_Click );
			_cancelButtonCell = new ControlCell( _cancelButton, Alignment.Centre, new Rectangle( 10, 2, 10, 2 ) );

			_okCancelButtonFlow = new FlowLayoutManager( Alignment.Centre );

			_messageList.SetList( new IInformationCell[] { _rows } );

			_mainMenu = new SubMenu( this.Name, 6 );
			_blankMenu = new SubMenu( this.Name, -1 );

			_screenController.AddSubMenu( _mainMenu );
			_lastMenu = MessageScreenMenu.Main;
		}

		public void SetMessage( string messageSenderName, string message, string title )
		{
			SetMessage( messageSenderName, message, title, string.Empty, MessageScreenButtons.OK, MessageScreenMenu.Main, null );
		}

		public void SetMessage( string messageSenderName, string message, string title, string header )
		{
			SetMessage( messageSenderName, message, title, header, MessageScreenButtons.OK, MessageScreenMenu.Main, null );
		}

		public void SetMessage( string messageSenderName, string message, string title, MessageScreenButtons buttons, bool showMainMenu )
		{
			SetMessage( messageSenderName, message, title, string.Empty, buttons, showMainMenu ? MessageScreenMenu.Main : MessageScreenMenu.None, null );
		}

		public void SetMessage( string messageSenderName, string message, string title, string header, MessageScreenButtons buttons, MessageScreenMenu menuType, SubMenu userMenu )
		{
			SetMessage( messageSenderName, message, title, header, null, buttons, menuType, userMenu, -1 );
		}

		public void SetMessage( string messageSenderName, string message, string title, string header, MessageScreenButtons buttons, MessageScreenMenu menuType, SubMenu userMenu, int timeout )
		{
			SetMessage( messageSenderName, message, title, header, null, buttons, menuType, userMenu, timeout );
		}

		public void SetMessage( string messageSenderName, string message, string title, Image messageImage, MessageScreenButtons buttons, MessageScreenMenu menuType, SubMenu userMenu )
		{
			SetMessage( messageSenderName, message, title, string.Empty, messageImage, buttons, menuType, userMenu, -1 );
		}

		public void SetMessage( string messageSenderName, string message, string title, Image messageImage, MessageScreenButtons buttons, MessageScreenMenu menuType, SubMenu userMenu, int timeout )
		{
			SetMessage( messageSenderName, message, title, string.Empty, messageImage, buttons, menuType, userMenu, timeout );
		}

		private delegate void SetMessageDelegate( string messageSenderName, string message, string title, string header, Image messageImage, MessageScreenButtons buttons, MessageScreenMenu menuType, SubMenu userMenu, int timeout );

		private void SetMessage( string messageSenderName, string message, string title, string header, Image messageImage, MessageScreenButtons buttons, MessageScreenMenu menuType, SubMenu userMenu, int timeout )
		{
			// Callers may come from timer or protocol threads, so the call is marshalled onto the
			// UI thread before any control is touched.
			if ( InvokeRequired )
			{
				this.Invoke( new SetMessageDelegate( SetMessage ), new object[] { messageSenderName, message, title, header, messageImage, buttons, menuType, userMenu, timeout } );
				return;
			}

			if ( _messageText.Brush != _normalTextBrush )
			{
				_messageText.Brush = _normalTextBrush;
			}
			this.Title = title;

			_imageCell.Image = messageImage;

			// The header is blanked when an image is set, but the unconditional assignment below
			// overwrites it with the header anyway.
			_headerText.Text = ( messageImage != null ) ? string.Empty : header;
			_headerText.Visible = ( _headerText.Text != string.Empty && _headerText.Text != null );

			_messageSenderName = messageSenderName;

			_messageText.Text = message;
			_headerText.Text = header;
			_headerText.Visible = ( _headerText.Text != string.Empty );

			// The menu and the buttons are set after the image and header, because the
			// MessageButtons setter rebuilds the rows from _imageCell.Image and
			// _headerText.Visible.
			this.ShowMenu( menuType, userMenu );
			this.MessageButtons = buttons;

			// Each new message resets the dispatch id and cancels any countdown still running from
			// the previous message before it starts its own.
			_dispatchId = -1;
			_timeOut = timeout;
			_screenController.CEProcess.Timer.ClearTimer( Name );
			// A timeout is a count of seconds. A 1 second timer is re-armed each tick, and the
			// cancel or No button shows the seconds left, for example "Cancel 5", "Cancel 4" and
			// so on. A value of zero or less means no countdown.
			if ( _timeOut > 0 )
			{
				switch ( _visibleButtons )
				{
					case MessageScreenButtons.OK_CANCEL:
					case MessageScreenButtons.DETAIL_CANCEL:
						_cancelButton.TextObject = string.Format( "Cancel {0}", _timeOut );
						break;
					case MessageScreenButtons.YES_NO:
						_cancelButton.TextObject = string.Format( "No {0}", _timeOut );
						break;
				}
				_screenController.CEProcess.Timer.SetTimer( Name, null, 1000 );
			}
		}

		private void TimerTimedOut( object cookie, object data )
		{
			// The timer is shared by the whole process, so only ticks keyed with this screen's
			// name are handled here.
			if ( cookie.Equals( Name ) )
			{
				// Ticks arrive off the UI thread, so the button label is updated through
				// SafeInvoke.
				SafeInvoke( new MethodCallInvoker( UpdateTimer ), new object[0] );
			}
		}

		private void UpdateTimer( object[] obj )
		{
			// When the count reaches zero, the message is treated as if Cancel had been pressed.
			// With timeout 3 there are two relabels, then the cancel fires on the third tick.
			_timeOut--;
			if ( _timeOut > 0 )
			{
				switch ( _visibleButtons )
				{
					case MessageScreenButtons.OK_CANCEL:
					case MessageScreenButtons.DETAIL_CANCEL:
						_cancelButton.TextObject = string.Format( "Cancel {0}", _timeOut );
						break;
					case MessageScreenButtons.YES_NO:
						_cancelButton.TextObject = string.Format( "No {0}", _timeOut );
						break;
				}
				_screenController.CEProcess.Timer.SetTimer( Name, null, 1000 );
			}
			else
			{
				Cancel_Click( this, EventArgs.Empty );
			}
		}

		private void ShowMenu( MessageScreenMenu menuType, SubMenu userMenu )
		{
			// Exactly one of the main, blank or user menu is registered with the controller at a
			// time. The old one is removed before the new one is added, also when a user menu
			// replaces another user menu.
			if ( _lastMenu != menuType || ( menuType == MessageScreenMenu.UserDefined && _userMenu != userMenu ) )
			{
				switch ( _lastMenu )
				{
					case MessageScreenMenu.Main:
						_screenController.RemoveSubMenu( _mainMenu );
						break;
					case MessageScreenMenu.None:
						_screenController.RemoveSubMenu( _blankMenu );
						break;
					case MessageScreenMenu.UserDefined:
						_screenController.RemoveSubMenu( _userMenu );
						break;
				}

				// A user menu is renamed to this screen's name before it is registered with the
				// controller. The caller must not add it to the controller itself.
				_userMenu = userMenu;
				_lastMenu = menuType;

				switch ( _lastMenu )
				{
					case MessageScreenMenu.Main:
						_screenController.AddSubMenu( _mainMenu );
						break;
					case MessageScreenMenu.None:
						_screenController.AddSubMenu( _blankMenu );
						break;
					case MessageScreenMenu.UserDefined:
						_userMenu.Name = Name;
						_screenController.AddSubMenu( _userMenu );
						break;
				}
			}
		}

		private MessageScreenButtons MessageButtons
		{
			get
			{
				return _visibleButtons;
			}
			set
			{
				// The rows are rebuilt for every message, so one with the same buttons as the last
				// still shows its own image, header and button labels.
				{
					// The previous buttons' controls are detached, and their labels reset to Ok
					// and Cancel, before the new set is applied.
					switch ( _visibleButtons )
					{
						case MessageScreenButtons.OK:
							_messageList.Controls.Remove( _okButton );
							break;

						case MessageScreenButtons.OK_CANCEL:
						case MessageScreenButtons.YES_NO:
						case MessageScreenButtons.DETAIL_CANCEL:
							_messageList.Controls.Remove( _okButton );
							_messageList.Controls.Remove( _cancelButton );
							// make sure labels are normal
							_okButton.TextObject = "Ok";
							_cancelButton.TextObject = "Cancel";
							break;
						case MessageScreenButtons.USER_DEFINED_OK:
							_okButton.TextObject = "Ok";
							_messageList.Controls.Remove( _okButton );
							break;
					}

					_visibleButtons = value;

					_rows.Clear();
					if ( _imageCell.Image != null )
					{
						_rows.Add( _imageCell );
					}

					if ( _headerText.Visible )
					{
						_rows.Add( _headerText );
					}
					_rows.Add( _messageText );

					// The buttons are real controls, and they are also placed as cells so the
					// message layout knows their height.
					_okCancelButtonFlow.Clear();
					switch ( _visibleButtons )
					{
						case MessageScreenButtons.OK:
							_messageList.Controls.Add( _okButton );
							_okCancelButtonFlow.Add( _okButtonCell );
							break;

						case MessageScreenButtons.OK_CANCEL:
							_messageList.Controls.Add( _okButton );
							_messageList.Controls.Add( _cancelButton );
							_okCancelButtonFlow.Add( _okButtonCell );
							_okCancelButtonFlow.Add( _cancelButtonCell );
							break;

						case MessageScreenButtons.YES_NO:
							_okButton.TextObject = "Yes";
							_cancelButton.TextObject = "No";
							_messageList.Controls.Add( _okButton );
							_messageList.Controls.Add( _cancelButton );
							_okCancelButtonFlow.Add( _okButtonCell );
							_okCancelButtonFlow.Add( _cancelButtonCell );
							break;

						case MessageScreenButtons.DETAIL_CANCEL:
							_okButton.TextObject = "Detail";
							_cancelButton.TextObject = "Cancel";
							_messageList.Controls.Add( _okButton );
							_messageList.Controls.Add( _cancelButton );
							_okCancelButtonFlow.Add( _okButtonCell );
							_okCancelButtonFlow.Add( _cancelButtonCell );
							break;

						case MessageScreenButtons.USER_DEFINED_OK:
							_okButton.TextObject = _userDefinedOkText;
							_messageList.Controls.Add( _okButton );
							_okCancelButtonFlow.Add( _okButtonCell );
							break;
					}

					// With MessageScreenButtons.None, no button row is added.
					if (_okCancelButtonFlow.Count > 0)
					{
						_rows.Add(_okCancelButtonFlow);
					}
				}
			}
		}

		private void Form_Resize( object sender, EventArgs e )
		{
			if ( _messageList == null )
			{
				return;
			}

			Rectangle r = this.ClientRectangle;
			_messageList.Bounds = r;

			_messageText.FixedHeight = r.Height / 2;
			_headerText.FixedHeight = r.Height / 4;
		}

		private void Ok_Click( object sender, EventArgs e )
		{
			// Any running countdown is stopped first, so a late tick cannot also fire a cancel
			// after the user has already answered.
			if ( _timeOut > 0 )
			{
				_screenController.CEProcess.Timer.ClearTimer( Name );
				_timeOut = -1;
			}
			// Marking the message acknowledged stops HideScreen from also raising
			// OnMessageNotAcknowledged.
			_messagedAcknowledged = true;
			if ( OnMessageAcknowledged != null )
			{
				OnMessageAcknowledged( _messageSenderName );
			}
		}

		private void Cancel_Click( object sender, EventArgs e )
		{
			if ( _timeOut > 0 )
			{
				_screenController.CEProcess.Timer.ClearTimer( Name );
				_timeOut = -1;
			}
			// A countdown that expires also lands here, so a timeout counts as acknowledged and is
			// reported as a cancel.
			_messagedAcknowledged = true;
			if ( OnMessageCancelled != null )
			{
				OnMessageCancelled( _messageSenderName );
			}
		}

		// if screen is removed because another has been shown
		// then fire the message 
		public override void HideScreen()
		{
			if ( _timeOut > 0 )
			{
				_screenController.CEProcess.Timer.ClearTimer( Name );
				_timeOut = -1;
			}

			// The flag is reset after the check, so every message starts out unacknowledged the
			// next time the screen is shown.
			if ( !_messagedAcknowledged && OnMessageNotAcknowledged != null )
			{
				OnMessageNotAcknowledged( _messageSenderName );
			}
			_messagedAcknowledged = false;
			base.HideScreen();
		}


		#endregion

	}
}
