/*
 * Shows a scrollable disclaimer text above a fixed-height strip with agree and cancel buttons.
 * Configure builds both lists and reads the title and the text from config entries, with built-in
 * values as the second argument. Form_Resize gives the strip the PanelButtonsHeight constant at
 * the bottom and the text list the rest. Agreeing raises OnDisclaimerAcknowledged, and cancelling
 * asks the screen controller to reveal the initial screen. The text's scrollable control is
 * exposed through the ScrollableControl override, the property ScrollButtons reads from a revealed
 * screen.
 */
using MelbeMex.Transport.CE.Gui.Controls;
using System;
using System.Drawing;
using System.Windows.Forms;
using MelbeMex.Sys.Config;

namespace MelbeMex.Transport.CE.Gui.Security
{
	/// <summary>
	/// Screen showing a driving disclaimer that must be agreed to.
	/// </summary>
	public class DisclaimerScreen : BaseTitledScreen
	{
        /// <summary>
        /// Upper list whose only row is the scrollable disclaimer text.
        /// </summary>
        private InformationList _disclaimerList;
        private TextCell _disclaimerTextCell;

        private InformationList _buttonList;

        /// <summary>
        /// Fully qualified because System.Windows.Forms also defines a ScrollableControl type.
        /// </summary>
        private MelbeMex.Transport.CE.Gui.Controls.ScrollableControl _scrollableControl;

		public delegate void DisclaimerAcknowledged();
		
		/// <summary>
		/// Raised only from the agree button; with no subscriber, agreeing does nothing.
		/// </summary>
		public event DisclaimerAcknowledged OnDisclaimerAcknowledged;

        /// <summary>
        /// Used unless the DisclaimerText config entry supplies other text.
        /// </summary>
        private string _disclaimerText = 
            "It is your responsibility to observe safe driving practices and " +
            "to place, secure, and use your product in a safe manner. " + 
            "Do not operate your MelbeMex product while driving and only use the MelbeMex product when safe to do so. "+
            "MelbeMex does not warrant that any information provided by the MelbeMex product is accurate or complete.  " +
            "You should use your MelbeMex product as a driving aid only and use your own judgement while driving, " +
            "including taking into account the prevailing road conditions and characteristics of the vehicle you are driving.  " +
            "To the extent permitted by law, you accept full responsibility (and MelbeMex disclaims all liability) " +
            "for any loss, liability or damage arising out of or in connection with the use of this product " +
            "including in negligence (as well as the use of any information provided by the product or any " +
            "failure in the operation of the product).  " +
            "Your continued use of this MelbeMex product will mean that you have accepted these terms.";
		/// <summary>
		/// Resize is hooked before Configure creates the lists, which is why Form_Resize checks for
		/// null.
		/// </summary>
		public DisclaimerScreen()	: base("Disclaimer")
		{
            Resize += new EventHandler(Form_Resize);           
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose (disposing);
		}

		public override void Initialise()
		{
            base.Initialise();
		}

		/// <summary>
		/// Must run before ShowScreen, which dereferences _scrollableControl.
		/// </summary>
		public override void Configure(ScreenController screenController, IConfigSection config)
		{
			base.Configure (screenController, config);

            _disclaimerList = new InformationList(1, false, false);
            Controls.Add(_disclaimerList);

            _disclaimerList.SetHeader(new IInformationCell[] { new HorizontalLineCell(5) });

            Title = config["Title", "Disclaimer"];
            _disclaimerText = config["DisclaimerText", _disclaimerText];

            RowLayoutManager scrollList = new RowLayoutManager(Alignment.TopLeft);

            _disclaimerTextCell = new TextCell(_disclaimerText, Consts.Fonts["Disclaimer"], Consts.Brushes["CellHeader", "White"], Alignment.Centre, new Rectangle(10, 0, 10, 5), -1, -1);
            scrollList.Add(_disclaimerTextCell);
            
            // Wrapping the text cell in a row layout inside a ScrollableControl lets text taller
            // than the list be scrolled.
            _scrollableControl = new MelbeMex.Transport.CE.Gui.Controls.ScrollableControl(scrollList);
            _disclaimerList.SetList(new IInformationCell[] { _scrollableControl });



            _buttonList = new InformationList(1, false, false);
            this.Controls.Add(_buttonList);
            _buttonList.SetHeader(new IInformationCell[] {new HorizontalLineCell()});
            
            RowLayoutManager buttonList = new RowLayoutManager(Alignment.Centre);
        
            FlowLayoutManager buttonFlow = new FlowLayoutManager(Alignment.Centre);
            buttonList.Add(buttonFlow);

            // Each button is both a child of _buttonList and wrapped in a ControlCell, so the
            // centred flow can position it.
            PictureButton ok = new PictureButtonColor(KeyCodesASCII.OK, PictureButtonColor.ButtonColor.White, "I agree");
            ok.Click += new EventHandler(Ok_Click);
            _buttonList.Controls.Add(ok);
            buttonFlow.Add(new ControlCell(ok, Alignment.Centre, new Rectangle(10, 2, 10, 2), -1, -1));


            // Bound to KeyCodesASCII.None, so this button gets no key mapping from this code and
            // is meant to be clicked.
            PictureButton cancel = new PictureButtonColor(KeyCodesASCII.None, PictureButtonColor.ButtonColor.White, "Cancel");
            cancel.Click += new EventHandler(Cancel_Click);
            _buttonList.Controls.Add(cancel);
            buttonFlow.Add(new ControlCell(cancel, Alignment.Centre, new Rectangle(10, 2, 10, 2), -1, -1));

            _buttonList.SetList(new IInformationCell[]{buttonList});
        }

        /// <summary>
        /// Example: a 320x240 client area with PanelButtonsHeight 50 gives the disclaimer list
        /// 0,0,320,190 and the button list Y 190, height 50.
        /// </summary>
        private void Form_Resize(object sender, EventArgs e)
        {
            if(_disclaimerList == null)
                return;

            int buttonListHeight = Consts.Ints["PanelButtonsHeight"];

            Rectangle remainingBounds = ClientRectangle;
            remainingBounds.Height -= buttonListHeight;
            
            _disclaimerList.Bounds = remainingBounds;

            Rectangle buttonListBounds = ClientRectangle;
            buttonListBounds.Y = remainingBounds.Bottom;
            buttonListBounds.Height = buttonListHeight;

            _buttonList.Bounds = buttonListBounds;
        }

		private void Ok_Click(object sender, EventArgs e)
		{
			// The null check avoids raising the event when nothing is subscribed.
			if(OnDisclaimerAcknowledged != null)
				OnDisclaimerAcknowledged();
		}

		private void Cancel_Click(object sender, EventArgs e)
		{
            _screenController.RevealInitialScreen();
		}

        public override IScrollableControl ScrollableControl { get { return _scrollableControl; } }

        public override void ShowScreen()
        {
            // The scroll position is reset before the base shows the screen, so each showing
            // starts from the reset position rather than where the last viewing left off.
            _scrollableControl.ResetScrollPosition();

            base.ShowScreen ();
        }

    }
}
