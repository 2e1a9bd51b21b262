/*
 * Draws a signal-strength indicator as a row of bars that grow taller from left to right. Bars are
 * drawn in the bar colour up to the current value and dimmed after it. Property setters store
 * their value and call Invalidate so the control is repainted. RenderForeground first makes sure
 * an off-screen bitmap matches the control size, then fills the bars into it and copies it to the
 * screen. The bitmap and its Graphics are kept in fields and reused until the size changes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

using log4net;

using MelbeMex.Transport.CE.Gui;

namespace MelbeMex.Transport.CE.Gui
{
    /// <summary>
    /// User control with behaviour similar to a progress bar control
    /// Used by Status Strip
    /// </summary>
    public class SignalStrengthControl : BaseControl
    {
        /// <summary>
        /// Per-type logger, used only to report rejected values in the Value setter.
        /// </summary>
        private ILog _log = LogManager.GetLogger(typeof(SignalStrengthControl));
        #region Private Members
        private int _minValue;
        private int _maxValue = 100;
        private int _value;
        private int _barcount = 5;
        /// <summary>
        /// Off-screen buffer and its Graphics, created lazily by CreateMemoryBitmap and replaced
        /// together when the control size changes.
        /// </summary>
        private Bitmap _bmp;
        private Graphics _graphics;
        private Color _barColor = Color.White;
        /// <summary>
        /// Colour for bars above the current value; no property exposes it.
        /// </summary>
        private Color _barColorDimmed = Color.DimGray;
        private System.ComponentModel.Container components = null;
        #endregion
        /// <summary>
        /// Constructor
        /// </summary>
        public SignalStrengthControl()
        {
            // This call is required by the Windows.Forms Form Designer.
            InitializeComponent();
        }
        /// <summary>
        /// Dispose
        /// </summary>
        /// <param name="disposing">Disposing?</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Initialise
        /// </summary>
        private void InitializeComponent()
        {
            this.Size = new System.Drawing.Size(50, 50);
        }
        /// <summary>
        /// Get/Set mininum value
        /// </summary>
        public int Minimum
        {
            get
            {
                return _minValue;
            }
            set
            {
                _minValue = value;
                Invalidate();
            }
        }
        /// <summary>
        /// Set/Get value
        /// </summary>
        public int Value
        {
            get
            {
                return _value;
            }
            set
            {
                // Bounds are inclusive, so a value equal to Minimum or Maximum is accepted; an
                // out-of-range value is logged and the previous value is kept.
                if (value < _minValue || value > _maxValue)
                {
                    _log.ErrorFormat("Signal Strength out of bounds {0}", value);
                    return;
                }
                // An unchanged value returns early so no repaint is queued.
                if (value == _value)
                {
                    return;
                }
                _value = value;
                Invalidate();
            }
        }
        /// <summary>
        /// Get/Set maximum
        /// </summary>
        public int Maximum
        {
            get
            {
                return _maxValue;
            }
            set
            {
                _maxValue = value;
                // A current value above the new maximum is clamped through the Value setter, which
                // repaints on its own, hence the return; if the new maximum is below Minimum that
                // setter rejects it.
                if (_value > _maxValue)
                {
                    Value = _maxValue;
                    return;
                }
                Invalidate();
            }
        }
        /// <summary>
        /// Get/Set bar count
        /// </summary>
        public int BarCount
        {
            get
            {
                return _barcount;
            }
            set
            {
                _barcount = value;
                Invalidate();
            }
        }
        /// <summary>
        /// Get/Set bar color
        /// </summary>
        public Color BarColor
        {
            get
            {
                return _barColor;
            }
            set
            {
                _barColor = value;
                Invalidate();
            }
        }
        /// <summary>
        /// Event thrown when value changes
        /// </summary>
        public event System.EventHandler ValueChanged;
        #region Painting
        /// <summary>
        /// Override resize
        /// </summary>
        /// <param name="e">Args</param>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            Invalidate();
        }
        /// <summary>
        /// Draw
        /// </summary>
        /// <param name="e">Args</param>
        protected override void RenderForeground(PaintEventArgs e)
        {
            CreateMemoryBitmap();
            // Each bar gets a slot twice its width and the height is split into one step more than
            // the bar count. With a 50x50 control and 5 bars, the width is 5 and the height step
            // is 8.
            int itemWidth = System.Convert.ToInt16(Width / (_barcount * 2));
            int itemHeight = System.Convert.ToInt16(Height / (_barcount + 1));
            Color barColor = _barColor;
            // Bar i is lit while the value is above step*i; barColor is never reset inside the
            // loop, so once one bar dims every later bar stays dimmed. With 0..100 and 5 bars the
            // step is 20, and a value of 45 lights bars 0 to 2.
            int barIntValue = (_maxValue - _minValue) / _barcount;
            for (int i = 0; i < _barcount; ++i)
            {
                if (_value <= (barIntValue * i))
                {
                    barColor = _barColorDimmed;
                }
                SolidBrush brush = new SolidBrush(barColor);
                // The rectangle's height equals its distance from the bottom edge, so every bar
                // stands on the bottom. In the 50x50 example the bars start at x 2, 12, 22, 32, 42
                // and are 12, 20, 28, 36, 44 high.
                this._graphics.FillRectangle(brush,
                    itemWidth / 2 + itemWidth * i * 2, Height - (itemHeight / 2 + itemHeight * (i + 1)),
                    itemWidth, itemHeight / 2 + itemHeight * (i + 1));
                brush.Dispose();

            }
            // redraw the picture buffer 
            e.Graphics.DrawImage(_bmp, 0, 0);
        }
        /// <summary>
        /// Create bitmap
        /// </summary>
        void CreateMemoryBitmap()
        {
            // The buffer is rebuilt only when it is missing or its size differs from the control.
            if (!(this._bmp != null && Width == this._bmp.Width && Height == this._bmp.Height))
            {
                // create Bitmap and graphics handle to it
                if (this._bmp != null)
                {
                    // The old Graphics is disposed before the bitmap it draws on.
                    this._graphics.Dispose();
                    this._bmp.Dispose();
                }
                this._bmp = new Bitmap(Width, Height);
                this._graphics = Graphics.FromImage(this._bmp);
            }
        }
        #endregion
    }
}
