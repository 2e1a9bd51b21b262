/*
 * Draws a vertical fader whose handle, a picture box, slides over a painted track with tick bars.
 * The handle's vertical position maps linearly to an integer between Minimum and Maximum, with the
 * top of the track at Maximum. Setting Value or either bound places the handle through
 * MoveSlider(). Dragging works the other way: it moves the handle, and CalculateSliderValue
 * derives the value from where the handle ends up. Mouse down sets the drag state, each move reads
 * it, and mouse up clears it; mouse up is the only place ValueChanged is raised.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using log4net;

namespace MelbeMex.Transport.CE.Gui
{
    public class FaderControl : BaseControl
    {
        private int _minValue = 0;
        private int _maxValue = 100;
        private int _tickFrequency = 10;
        private int _smallChange = 1;
        /// <summary>
        /// Starts at 0, the default minimum. The drag path writes this field directly, so it
        /// bypasses the range check in the Value setter.
        /// </summary>
        private int _value; 

        private readonly ILog _log = LogManager.GetLogger(typeof (SignalStrengthControl));
        private Color _tickColor = Color.White;
        private bool _dragModeEnabled = false;
        /// <summary>
        /// Cursor position inside picSlider at the moment of the press, used as the grab point for
        /// later moves.
        /// </summary>
        private Point _startDragPoint;
        #region Components Declarations
        private PictureBox picSlider;
        private System.ComponentModel.Container components = null;
        #endregion


        #region Constructors and Startup

        public FaderControl()
        {
            InitializeComponent();
            // Centres the handle horizontally, then places it for value 0. With the 40x120 size,
            // Left is 0 and Top is 60, the bottom of the track.
            picSlider.Left = (Width / 2) - (picSlider.Width / 2);
            MoveSlider();
        }

        protected override void Dispose( bool disposing )
        {
            if( disposing && components != null ) components.Dispose();
            base.Dispose( disposing );
        }

        #endregion

        private void InitializeComponent()
        {
            this.picSlider = new PictureBox();

            picSlider.Image = Consts.Images["Slider"];
            picSlider.Location = new Point(10, 72);
            picSlider.Size = new Size(40, 60);
            picSlider.SizeMode = PictureBoxSizeMode.StretchImage;
            picSlider.MouseUp += new MouseEventHandler(picSlider_MouseUp);
            picSlider.MouseMove += new MouseEventHandler(picSlider_MouseMove);
            picSlider.MouseDown += new MouseEventHandler(picSlider_MouseDown);

            this.Controls.Add(this.picSlider);
            Size = new Size(40,120);
        }

        #region Public Properties

        public int Minimum
        {
            get { return _minValue; }
            set
            {
                _minValue = value;
                // Clamping through Value moves the handle but does not repaint. The else branch
                // repaints because the tick layout depends on the span.
                if (_value < _minValue) 
                    Value = _minValue; 
                else
                {
                    MoveSlider();
                    Invalidate();
                }
            }
        }

        public int Value
        {
            get
            { 
                return _value; 
            }
            set
            {
                // A value outside the range is logged and ignored rather than clamped, so the old
                // value and handle position stay as they were.
                if (value < _minValue || value > _maxValue)
                {
                    _log.ErrorFormat("Fader out of bounds {0}", value);
                    return;
                }

                // The setter never raises ValueChanged; only releasing the mouse does.
                if (value == _value)
                    return;

                _value = value;
                MoveSlider();
            }
        }

        public int Maximum
        {
            get { return _maxValue; }
            set 
            { 
                _maxValue = value;
                if (_value > _maxValue)
                    Value = _maxValue;
                else
                {
                    MoveSlider();
                    Invalidate();
                }
            }
        }

        public int TickFrequency
        {
            get { return _tickFrequency; }
            set 
            { 
                _tickFrequency = value;
                Invalidate();
            }
        }

        public int SmallChange
        {
            get { return _smallChange; }
            set
            {
                _smallChange = value;
                Invalidate();
            }
        }

        public Color TickColor
        {
            get { return _tickColor; }
            set
            {
                _tickColor = value;
                Invalidate();
            }
        }

        public event EventHandler ValueChanged;
        #endregion

        #region Protected Functions

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // Keeps the handle centred horizontally and repaints the track and ticks for the new
            // size.
            picSlider.Left = (Width / 2) - (picSlider.Width / 2);
            Invalidate();
          
        }

        protected override void RenderForeground(PaintEventArgs e)
        {
            Pen tickPen = new Pen(_tickColor);

            // The track is a 4-pixel bar that runs from half the handle height for the handle's
            // full travel, so it spans every position the handle's centre can take.
            e.Graphics.FillRectangle(new SolidBrush(Color.White), Width / 2 - 1, picSlider.Height / 2, 4, Height - picSlider.Height);

            // TickFrequency must be nonzero and no larger than the span, or this or the next line
            // divides by zero. With 0..100 at 10, Height 120 and handle 60, spacer is 6 and 11
            // lines are drawn from 30 to 90. More ticks than pixels still step one pixel.
            int ticks = (_maxValue - _minValue) / _tickFrequency;
            int spacer = Math.Max(1, (Height - picSlider.Height) / ticks);
            int position = picSlider.Height / 2;
            int endPosition = (Height - position);
            int index = 0;
            // The bound is inclusive, so when the spacing divides exactly, a final bar is drawn at
            // endPosition, giving ticks + 1 bars.
            while (position <= endPosition)
            {
                e.Graphics.FillRectangle(new SolidBrush(Color.White), 2, position, Width - 4, 4);
                index++;
                position += spacer;
            }
        }

        #endregion

        #region Event Handlers

        private void picSlider_MouseDown(object sender, MouseEventArgs e)
        {
            _dragModeEnabled = true;
            _startDragPoint = new Point(e.X, e.Y);
        }

        private void picSlider_MouseMove(object sender, MouseEventArgs e)
        {
            if (!_dragModeEnabled)
                return;

            // e.Y is relative to picSlider, which moves on each call. Delta is therefore the
            // cursor's offset from the grab point, so the handle follows the cursor without drift.
            var delta = e.Y - _startDragPoint.Y;
            if (delta == 0)
                return;

            MoveSlider(delta);
        }

        private void picSlider_MouseUp(object sender, MouseEventArgs e)
        {
            _dragModeEnabled = false;

            // Raised on every release, even if the value did not change.
            if (ValueChanged != null)
                ValueChanged(this, new EventArgs());
        }
        #endregion

        #region Private Functions

        private void MoveSlider(int delta)
        {
            // Clamps the handle to the track. For example, with Top 50, a 60-pixel handle, Height
            // 120 and delta +20, the sum 130 reaches 120, so Top becomes 60.
            if (delta < 0 && picSlider.Top + delta <= 0)
                picSlider.Top = 0;
            else if (delta > 0 && picSlider.Top + picSlider.Height + delta >= Height)
                picSlider.Top = Height - picSlider.Height;
            else
                picSlider.Top += delta;

            CalculateSliderValue();
        }

        private void MoveSlider()
        {
            // The span is Maximum - Minimum, and the top of the track is the maximum. With
            // 0..100, value 25 and Height 120 with a 60-pixel handle: percent 0.25, reverse 0.75,
            // Top = 60 * 0.75 = 45.
            var percent = (_value - _minValue)/(float)(_maxValue - _minValue);

            var revPercent = 1 - percent;

            picSlider.Top = (int)((Height - picSlider.Height)*revPercent);

        }

        private void CalculateSliderValue()
        {
            var sliderArea = Height - picSlider.Height;
            var percent = picSlider.Top/(float)sliderArea;
            // Convert.ToInt32 rounds to the nearest integer. For example, Top 45 over an area of
            // 60 gives 0.75, val 75, and a value of 25 on a 0..100 range.
            var val = Convert.ToInt32(percent*(_maxValue - _minValue));
            _value = _maxValue - val;
        }

        #endregion

    }
}
