/*
 * Shows up and down buttons that scroll whichever screen was last revealed, plus a cell that hosts
 * that screen's extra controls. Configure builds the child controls and subscribes to the static
 * Screen.OnRevealed event. Each reveal unhooks the previous screen's scrollable and extra
 * controls, hooks the new ones and refreshes what is visible. The Changed events then keep
 * visibility current. Visibility updates are queued through UISafeInvoker.BeginInvokeIfRequired.
 * Dispose runs Deinit, which drops the reveal subscription and disposes the children.
 */
using System;
using log4net;
using System.Drawing;
using System.Windows.Forms;

using MelbeMex.Sys.Config;
using MelbeMex.Transport.CE.Core;

// disable warnings about not using virtual members
#pragma warning disable 28

namespace MelbeMex.Transport.CE.Gui 
{
    /// <summary>
    /// Control showing up/down scroll buttons and extra controls for the revealed screen
    /// </summary>
    public sealed class ScrollButtons : BaseControl, IInitialiseControl, IConfigureFromSection, ITranslateKeyPress
    {
        /// <summary>
        /// One static logger is shared by all instances.
        /// </summary>
        private static log4net.ILog _log = log4net.LogManager.GetLogger(typeof(ScrollButtons));

        /// <summary>
        /// Created by InitButtons and bound to the Star key; null before Configure and after
        /// Deinit.
        /// </summary>
        private PictureButtonColor _upButton;
        private PictureButtonColor _downButton;
        /// <summary>
        /// Single-column list that fills the control, into which the revealed screen's extra
        /// control adds its own controls.
        /// </summary>
        private InformationList _extraCell;

        /// <summary>
        /// Scrollable control of the most recently revealed screen, or null when that screen has
        /// none; both buttons act on it.
        /// </summary>
        private IScrollableControl _scrollableControl;
        private Controls.IExtraControl _extraControl;
        private bool _isInitialised;


        public ScrollButtons()
        {
        }

        /// <summary>
        /// Deinit sits inside try so that base.Dispose still runs if disposing a child throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                Deinit();
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        private void Deinit()
        {
            // The static reveal event would otherwise keep this control and call it once disposed.
            Screen.OnRevealed -= new Screen.ScreenEvent(ScreenRevealed);

            // The null checks let Deinit run when InitButtons failed part way or never ran.
            if(_upButton != null)
            {
                _upButton.Dispose(); 
                _upButton = null;
            }

            if (_downButton != null)
            {
                _downButton.Dispose(); 
                _downButton = null;
            }

            if(_extraCell != null)
            {
                _extraCell.Dispose();
            }
        }

        /// <summary>
        /// Splits the height into two halves and centres the up button in the upper half and the
        /// down button in the lower. The extra cell is laid over the whole client area and is shown
        /// only when the screen has visible extra controls.
        /// </summary>
        private void ScrollButtons_Resize(object sender, EventArgs e)
        {
            if (_upButton == null)
                return;

            Size upSize = _upButton.Size;

            int ButtonX = (Width - upSize.Width) / 2;
            int ButtonStripHeight = (Height) / 2;

            // Example: Width 60, Height 200 and a 40x30 button give ButtonX 10 and strip height
            // 100, so up Y = 50 - 15 = 35 and down Y = 150 - 15 = 135.
            _upButton.Location = new Point(ButtonX, (int)((ButtonStripHeight * 0.5f) - upSize.Height / 2));
            _downButton.Location = new Point(ButtonX, (int)((ButtonStripHeight * 1.5f) - upSize.Height / 2));

            Rectangle extraBounds;
            {
                Rectangle clientBounds = ClientRectangle;

                extraBounds = new Rectangle(clientBounds.X, ClientRectangle.Y, ClientRectangle.Width, ClientRectangle.Height);
                // Shrinks the rectangle by one pixel on each side so the frame drawn by
                // RenderForeground stays visible, e.g. 0,0,100,50 becomes 1,1,98,48.
                extraBounds.Inflate(-1, -1);
            }

            _extraCell.Bounds = extraBounds;
        }

        /// <summary>
        /// Both buttons and the extra cell start hidden, and only reveals and Changed events make
        /// them visible. An exception is logged and not rethrown, so later fields stay null.
        /// Configure checks _extraCell to decide whether to follow reveals.
        /// </summary>
        private void InitButtons()
        {
            try
            {
                // The "Up" label is replaced by the scrollable control's UpText whenever the
                // button is shown.
                _upButton = new PictureButtonColor(KeyCodesASCII.Star, PictureButtonColor.ButtonColor.Number, "Up", Consts.Ints["MenuTextSize"]);
                _upButton.Click += new EventHandler(_upButton_ButtonClick);

                _downButton = new PictureButtonColor(KeyCodesASCII.Hash, PictureButtonColor.ButtonColor.Number, "Down", Consts.Ints["MenuTextSize"]);
                _downButton.Click += new EventHandler(_downButton_ButtonClick);

                _upButton.Visible = false; 
                _downButton.Visible = false; 
            
                // add the buttons to the view
                Controls.Add(_upButton);
                Controls.Add(_downButton);

                _extraCell = new InformationList(1, false, false);
                Controls.Add(_extraCell);
                _extraCell.Visible = false;
            }
            catch (Exception ex)
            {
                _log.ErrorFormat("InitButtons() Failed {0}", ex.Message);
            }
        }

        /// <summary>
        /// Clicks are ignored while the revealed screen has no scrollable control.
        /// </summary>
        private void _downButton_ButtonClick(object sender, EventArgs e)
        {
            if(_scrollableControl != null)
                _scrollableControl.Down();
        }

        private void _upButton_ButtonClick(object sender, EventArgs e)
        {
            if(_scrollableControl != null)
                _scrollableControl.Up();
        }

        /// <summary>
        /// UnsafeEnableButtons is reached only through the invoker.
        /// </summary>
        private void EnableButtons()
        {
            UISafeInvoker.Instance.BeginInvokeIfRequired(UnsafeEnableButtons);
        }

        /// <summary>
        /// A button is shown only when a scrollable control exists and allows that direction. Font
        /// style and text are copied only to visible buttons, so a hidden button keeps its earlier
        /// text.
        /// </summary>
        private void UnsafeEnableButtons(params object[] args)                       
        {
            _upButton.Visible = (_scrollableControl != null && _scrollableControl.EnableUp);
            _downButton.Visible = (_scrollableControl != null && _scrollableControl.EnableDown);
            
            if(_upButton.Visible)
            {
                _upButton.TextFontStyle = _scrollableControl.TextFontStyle;
                _upButton.TextObject = _scrollableControl.UpText;
            }
            if(_downButton.Visible)
            {
                _downButton.TextFontStyle = _scrollableControl.TextFontStyle;
                _downButton.TextObject = _scrollableControl.DownText;
            }
            
        }

        #region Events

        protected override void RenderForeground(PaintEventArgs e)
        {
            // Subtracting one from the width and height keeps the right and bottom edges of the
            // frame inside the client area.
            e.Graphics.DrawRectangle(Consts.Pens["Window.Frame", "BlueViolet"], 0, 0, ClientSize.Width - 1, ClientSize.Height - 1);
        }

        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
        }
        #endregion
        #region IConfigureFromSection Members

        /// <summary>
        /// InitButtons must run first: the Resize handler and the reveal subscription both rely on
        /// the controls it creates.
        /// </summary>
        public void Configure(ScreenController screenController, IConfigSection configSection)
        {
            try
            {
                InitButtons();

                this.Resize += new EventHandler(ScrollButtons_Resize);

                // Reveals are followed only when InitButtons made the buttons and the extra cell.
                if (_extraCell != null)
                    Screen.OnRevealed += new Screen.ScreenEvent(ScreenRevealed);
            }
            catch (Exception ex)
            {
                _log.ErrorFormat("Construct() Failed {0}", ex.Message);
            }

        }

        #endregion
        #region IInitialiseControl Members

        public void Initialise()
        {
            _isInitialised = true;
        }

        #endregion

        /// <summary>
        /// The old controls are unhooked before being replaced, so the previous screen's events no
        /// longer refresh this control. The extra cell is cleared and the old extra control is told
        /// its controls were removed before the new one adds its own to the same cell.
        /// </summary>
        private void ScreenRevealed(Screen screen)
        {
            if (_scrollableControl != null)
            {
                _scrollableControl.Changed -= new ScrollableEvent(ScrollableControl_Changed);
            }

            if (_extraControl != null)
            {
                _extraCell.Clear();

                _extraControl.ControlsRemoved();
                _extraControl.ExtraControlsChanged -= new Controls.ExtraControlsEvent(ExtraControl_Changed);
            }

            _scrollableControl = screen.ScrollableControl;
            _extraControl = screen.ExtraControl;

            if (_scrollableControl != null)
            {
                _scrollableControl.Changed += new ScrollableEvent(ScrollableControl_Changed);
            }

            if (_extraControl != null)
            {
                _extraControl.AddControls(_extraCell);
                _extraControl.ExtraControlsChanged += new Controls.ExtraControlsEvent(ExtraControl_Changed);
            }

            // Visibility is refreshed even when the new screen has neither control, which hides
            // everything.
            EnableButtons();
            EnableExtraControl();
        }

        #region IKeyPressTranslate Members

        /// <summary>
        /// Offers the key to the up button, then to the down button, and returns true as soon as
        /// one handles it.
        /// </summary>
        public bool Translate(char keyASCII)
        {
            if (_upButton.Translate(keyASCII))
                return true;
            if (_downButton.Translate(keyASCII))
                return true;
            return false;
        }

        #endregion

        #region IInitialiseControl Members

        public bool IsInitialised
        {
            get { return _isInitialised; }
        }

        #endregion

        #region Scroll management

        /// <summary>
        /// A scroll change can alter both button state and extra-control visibility, so both are
        /// refreshed.
        /// </summary>
        private void ScrollableControl_Changed(IScrollableControl scrollableControl)
        {
            EnableButtons();
            EnableExtraControl();
        }
        #endregion
        #region CustomControl management

        private void ExtraControl_Changed(Controls.IExtraControl scrollableControl)
        {
            EnableExtraControl();
        }

        private void EnableExtraControl()
        {
            UISafeInvoker.Instance.BeginInvokeIfRequired(SafeEnableExtraControl);
        }

        private void SafeEnableExtraControl(params object[] args)
        {
            // Shown only when the revealed screen has an extra control that reports its controls
            // as visible.
            _extraCell.Visible = (_extraControl != null && _extraControl.ExtraControlsVisible);
        }
        #endregion
    }
}
