/*
 * Shows a message with an image, title and description in a scrolling area above an OK button.
 * Configure builds both lists and must run before SetMessage, ShowScreen or HideScreen, since they
 * use the cells it creates. SetMessage can be called from any thread and moves itself onto the
 * control's thread. Clicking OK marks the message acknowledged and raises OnMessageAcknowledged
 * with the sender name. HideScreen raises OnMessageNotAcknowledged when no OK click has happened
 * since the last hide, then clears the flag for the next message.
 */
using System;
using MelbeMex.Transport.CE.Gui.Controls;
using MelbeMex.Sys.Config;
using System.Drawing;
using System.Windows.Forms;

namespace MelbeMex.Transport.CE.Gui.Controls
{
	public class POIMessageScreen : BaseTitledScreen
	{
		public delegate void SetMessageWithImageDelegate(string messageSender, string title, string description, Image messageImage);

		public POIMessageScreen()
			: base("POIMessage")
		{
			Resize += new EventHandler(POIMessageScreen_Resize);
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		public override void Initialise()
		{
			base.Initialise();
		}

		private string _messageSenderName;
		private InformationList _messageList;
		private ImageCell _imageCell;
		private TextCell _titleText;
		private TextCell _descriptionText;
		private PictureButton _okButton;
		private ControlCell _okButtonCell;

		private Brush _textBrush;
		/// <summary>
		/// Set by Ok_Click, then read and cleared by HideScreen, so each shown message is judged on
		/// its own.
		/// </summary>
		bool _messagedAcknowledged = false;

		public override void Configure(ScreenController screenController, IConfigSection config)
		{
			base.Configure(screenController, config);

			this._messageList = new InformationList(1, false, true);
			this.Controls.Add(this._messageList);

			this._messageList.SetHeader(new IInformationCell[]{ 
				new HorizontalLineCell(5),
			});
			this._textBrush = Consts.Brushes["CellHeader","White"];

			RowLayoutManager rowLayout = new RowLayoutManager(Alignment.Centre);
			// The header cell's text stays empty; SetMessage only toggles its visibility, and
			// Resize gives it a fixed height of 80.
			_headerText = new TextCell(string.Empty, Consts.Fonts["CellHeader"], this._textBrush, Alignment.Centre, new Rectangle(10, 0, 10, 0), -1, -1 );
			rowLayout.Add(_headerText);
			this._imageCell = new ImageCell(null, Alignment.Centre, new Rectangle(0,5,0,5), -1, -1);
			rowLayout.Add(_imageCell);
			this._titleText = new TextCell(string.Empty, Consts.Fonts["CellHeader"], this._textBrush, Alignment.Centre, new Rectangle(10, 0, 10, 0), -1, -1);
			rowLayout.Add(_titleText);
			this._descriptionText = new TextCell(string.Empty, Consts.Fonts["CellHeader"], this._textBrush, Alignment.Centre, new Rectangle(10, 0, 10, 0), -1, -1);
			rowLayout.Add(this._descriptionText);

			// Wrapping the rows in a ScrollableControl lets content taller than the list be paged
			// through; ShowScreen returns it to the top each time.
			this._scrollableControl = new ScrollableControl(rowLayout);
			this._messageList.SetList(new IInformationCell[]{ 
				this._scrollableControl,
			});
	
			this._buttonList = new InformationList(1, false, false);
			this.Controls.Add(this._buttonList);

			this._buttonList.SetHeader(new IInformationCell[]{ 
				new HorizontalLineCell(5),
			});

			//	Add a suitable row manager for the button layout..
			RowLayoutManager rlm = new RowLayoutManager(Alignment.Centre);
			//	and a flow layout to control the flow of the buttons..
			FlowLayoutManager flm = new FlowLayoutManager(Alignment.Centre);
			rlm.Add(flm);

			this._okButton = new PictureButtonColor(KeyCodesASCII.OK, PictureButtonColor.ButtonColor.LargeWhite, "Ok");
			this._okButton.Click += new System.EventHandler(Ok_Click);
			this._okButtonCell = new ControlCell(this._okButton, Alignment.Centre, new Rectangle(10, 2, 10, 2), -1, -1 );
			flm.Add(this._okButtonCell);
			// The button is added as a child control of the list as well as being placed in a
			// cell.
			this._buttonList.Controls.Add(this._okButton);
			this._buttonList.SetList(new IInformationCell[]{
				rlm,
			});

			this._blankMenu = new SubMenu(base.Name, -1);
			_screenController.AddSubMenu(this._blankMenu);
		}

		public void SetMessage(string messageSender, string title, string description, Image messageImage)
		{
			if (InvokeRequired)
			{
				// Re-enters this method on the control's thread with the same arguments; the
				// calling thread returns once Invoke completes.
				Invoke(new SetMessageWithImageDelegate(SetMessage), new object[]{ messageSender, title, description, messageImage} );
				return;
			}
			// Restores the white brush in case the title cell's brush was replaced elsewhere.
			if (this._titleText.Brush != this._textBrush)
			{
				this._titleText.Brush = this._textBrush;
			}
			this._messageSenderName = messageSender;
			this.Title = "POI";
			this._imageCell.Image = messageImage;
			this._titleText.Text = title;
			this._titleText.Visible = !string.IsNullOrEmpty(title);
			this._descriptionText.Text = description;
			this._descriptionText.Visible = !string.IsNullOrEmpty(description);
			// The header row shows and hides together with the description, not with the title.
			this._headerText.Visible = !string.IsNullOrEmpty(description);
		}

		void POIMessageScreen_Resize(object sender, EventArgs e)
		{
			// Resize can arrive before Configure has built the lists.
			if (this._messageList == null)
			{
				return;
			}

			//	The bottom part of this window we don't want any draggy stuff in..
			int buttonHeight = 80;

			try
			{
				Rectangle bounds = this.ClientRectangle;
				// The bottom 80 pixels go to the button list and the rest to the message list; a
				// client height of 480 gives the messages 0 to 400 and the buttons 400 to 480.
				bounds.Height -= buttonHeight;
				this._messageList.Bounds = bounds;

				this._headerText.FixedHeight = 80;

				if (this._buttonList != null)
				{
					Rectangle buttonBounds = this.ClientRectangle;
					buttonBounds.Y = bounds.Bottom;
					buttonBounds.Height = buttonHeight;
					this._buttonList.Bounds = buttonBounds;
				}
			}
			catch (Exception ex)
			{
				ex.ToString();
			}
		}

		private void Ok_Click(object sender, EventArgs e)
		{
			this._messagedAcknowledged = true;
			if (this.OnMessageAcknowledged != null)
			{
				this.OnMessageAcknowledged(_messageSenderName);
			}
		}
		public override IScrollableControl ScrollableControl
		{
			get
			{
				return this._scrollableControl;
			}
		}
		public delegate void MessageAcknowledged(string messageSenderName);
		public delegate void MessageNotAcknowledged(string messageSenderName);

		public event MessageAcknowledged OnMessageAcknowledged;
		public event MessageAcknowledged OnMessageCancelled;

		public event MessageNotAcknowledged OnMessageNotAcknowledged;

		public override void ShowScreen()
		{
			this._scrollableControl.ResetScrollPosition();
			base.ShowScreen();
		}

		public override void HideScreen()
		{
			// Reported only when OK was not clicked and a handler is attached; the flag is reset
			// either way.
			if (!this._messagedAcknowledged && this.OnMessageNotAcknowledged != null)
			{
				this.OnMessageNotAcknowledged(this._messageSenderName);
			}
			this._messagedAcknowledged = false;
			base.HideScreen();
		}

		TextCell _headerText;
		ScrollableControl _scrollableControl;
		InformationList _buttonList;
		SubMenu _blankMenu;
	}
}
