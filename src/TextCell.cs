using System;
using System.Drawing;
using MelbeMex.Transport.CE.Core;

namespace MelbeMex.Transport.CE.Gui
{
	/// <summary>
	/// <para>
	/// Cell that can draw single or multiline text with a font. Will accomodate wrapping
	/// for the multiline text.
	/// </para>
	/// <para>
	/// TextCell can resize the font to fill the targeted space without overlapping, or
	/// it can wrap around the specific area you are aiming for.
	/// </para>
	/// </summary>
	public class TextCell : MarginedCell
	{
		// Fields
		protected object _text;
		/// <summary>
		/// Last string seen by the Text getter; comparing against it lets a change in the
		/// underlying object's ToString() be detected on read.
		/// </summary>
		protected string _lastText;
        protected string _measureText;
		protected Font _font;
		protected Font _defaultFont;
		protected Brush _brush;
		protected Brush _backgroundBrush;
		protected bool _resizeFontToFit;
        protected bool _highContrastText;
        private bool _useFixedSize;


        /// <summary>
        /// Empty means "measure again"; every setter that affects layout resets it so getSize
        /// recomputes on next call.
        /// </summary>
        protected Size _cachedMeasuredSize;

		// Methods
		protected TextCell() : this(null,null,null,Alignment.Left,Rectangle.Empty,-1,-1)
		{
            
		}

        /// <summary>
        /// A fixedWidth or fixedHeight of -1 means that dimension is not fixed; measureSize picks
        /// its branch on these two values.
        /// </summary>
        public TextCell(object text, Font font, Brush brush, Alignment alignment, Rectangle margin, int fixedWidth, int fixedHeight)
            : base(alignment, margin,fixedWidth,fixedHeight)
		{
			this._text = text;
			this._font = font;
			// The font passed in is kept as the default so a font shrunk by ResizeFontToFit can be
			// restored when the text changes.
			this._defaultFont = font;
			this._brush = brush;
		}

		public TextCell(string text, Font font, Brush brush, Alignment alignment) : this((object)text, font, brush, alignment, Rectangle.Empty,-1,-1)
		{
		}

		public TextCell(string text, Font font, Brush brush, Alignment alignment, Rectangle margin) : this((object)text, font, brush, alignment, margin, -1, -1)
		{
		}

		public TextCell(string text, Font font, Brush brush) : this(text, font, brush, Alignment.Left)
		{
            
		}

		/// <summary>
		/// <para>Gets or sets the text being used.</para>
		/// </summary>
		/// <remarks>
		/// <para>
		/// If the text, font, brush, etc. changes, the drawn layout
		/// will be invalidatad and the next time will be recalculated.
		/// </para>
		/// <para>
		/// When this field changes, the Font will be reset back to the
		/// initial Font provided when the styles are changed.
		/// </para>
		/// </remarks>
		public string Text
		{
			get
			{
				// Reading Text can itself raise a change: if the object's string form differs from
				// the last one read, the cached size is cleared.
				string text = (this._text == null) ? null : this._text.ToString();
				if (text != this._lastText)
				{
					this._lastText = text;
					this._cachedMeasuredSize = Size.Empty;
					this.raiseChanged();
				}
				return text;
			}
			set
			{
				// Comparing through the getter first syncs _lastText, so a value equal to the
				// object's current string raises nothing.
				if (this.Text != value)
				{
                    this._text = value;
					// Shrinking is only valid for the old text, so the next measure starts again
					// from the full-size font.
					if (this._font != this._defaultFont)
					{
						this._font = this._defaultFont;
					}
					this._cachedMeasuredSize = Size.Empty;
					this.raiseChanged();
				}
			}
		}

        /// <summary>
        /// <para>Gets or sets the Text for measuring the size of the Cell space.</para>
        /// </summary>
        /// <remarks>
        /// <para>
        /// This property is mainly meant for usage for items that need the size to be larger
        /// than the actual text for example when scrolling the text of left to right.
        /// </para>
        /// </remarks>
        public string MeasureText
        {
            get
            {
                // With no measure text set, sizing falls back to the displayed text.
                if (this._measureText == null) return this.Text;
                return this._measureText;
            }
            set
            {
                if (this.MeasureText != value)
                {
                    this._measureText = value;
                    this._cachedMeasuredSize = Size.Empty;
                    this.raiseChanged();
                }
            }
        }

		/// <summary>
		/// <para>Gets or sets the font for this Cell.</para>
		/// </summary>
		/// <remarks>
		/// <para>
		/// If the text, font, brush, etc. changes, the drawn layout
		/// will be invalidatad and the next time will be recalculated.
		/// </para>
		/// <para>
		/// When this field changes, the currently used Font will be
		/// reset.
		/// </para>
		/// </remarks>
		public Font Font
		{
			get
			{
				return this._font;
			}
			set
			{
				if (this._font != value)
				{
					this._font = value;
					// Setting Font replaces the default too, so later text changes restore to this
					// font, not the constructor's.
					this._defaultFont = value;
					this._cachedMeasuredSize = Size.Empty;
					this.raiseChanged();
				}
			}
		}


		/// <summary>
		/// <para>Gets or sets the brush for this Cell.</para>
		/// </summary>
		/// <remarks>
		/// <para>
		/// If the text, font, brush, etc. changes, the drawn layout
		/// will be invalidatad and the next time will be recalculated.
		/// </para>
		/// </remarks>
		public Brush Brush
		{
			get
			{
				return this._brush;
			}
			set
			{
				if (this._brush != value)
				{
					this._brush = value;
					this.raiseChanged();
				}
			}
		}


        /// <summary>
        /// <para>Gets or sets whether the Brush will adjust itself given the background color to match.</para>
        /// </summary>
        /// <remarks>
        /// <para>
        /// If the text, font, brush, etc. changes, the drawn layout
        /// will be invalidatad and the next time will be recalculated.
        /// </para>
        /// </remarks>
        public bool HighContrastText
        {
            get
            {
                return this._highContrastText;
            }
            set
            {
                if (this._highContrastText != value)
                {
                    this._highContrastText = value;
                    // The brush is recomputed immediately; turning the flag off leaves the last
                    // contrast brush in place.
                    this.checkHighContrastText();
                    this.raiseChanged();
                }
            }
        }


		/// <summary>
		/// <para>Gets or sets the brush to use for the background.</para>
		/// </summary>
		/// <remarks>
		/// <para>
		/// If the text, font, brush, etc. changes, the drawn layout
		/// will be invalidatad and the next time will be recalculated.
		/// </para>
		/// </remarks>
		public Brush BackgroundBrush
		{
			get
			{
				return this._backgroundBrush;
			}
			set
			{
				if (this._backgroundBrush != value)
				{
					this._backgroundBrush = value;
                    // A new background can change which contrast colour is chosen.
                    this.checkHighContrastText();
					this.raiseChanged();
				}
			}
		}

        /// <summary>
        /// <para>Gets or sets whether the cell should use a Fixed Size this.</para>
        /// </summary>
        /// <remarks>
        /// <para>
        /// For example for a TextCell that gets used as a header. If the header switches
        /// between English and a multi-lingual language, the cell and therefore the
        /// header should still use a fixed size.
        /// </para>
        /// </remarks>
        public bool UseFixedSize
        {
            get { return _useFixedSize; }
            set
            {
                if (_useFixedSize != value)
                {
                    _useFixedSize = value;
                    this._cachedMeasuredSize = Size.Empty;
                    this.raiseChanged();
                }
            }
        }

        private void checkHighContrastText()
        {
            // White text by default; black only over a solid background whose luminance exceeds
            // 127, e.g. a light grey of 200. Non-solid backgrounds always get white.
            if (this._highContrastText == true)
            {
                this._brush = Consts.Brushes["White", "White"];

                SolidBrush sBrush = this._backgroundBrush as SolidBrush;
                if (sBrush != null && ColorHelper.GetLuminance(sBrush.Color) > 127)
                {
                    this._brush = Consts.Brushes["Black", "Black"];
                }
            }
        }

		/// <summary>
		/// <para>Gets or sets whether the font can be resized to fit to the target size.</para>
		/// </summary>
		/// <remarks>
		/// <para>
		/// As fields changes, the new sizes will be recalculated to check whether the font size should be changed.
		/// </para>
		/// <para>
		/// Adding rows to a Table, will not cause this field to be examined.
		/// </para>
		/// </remarks>
		public bool ResizeFontToFit
		{
			get
			{
				return this._resizeFontToFit;
			}
			set
			{
				// No change event or cache reset here, so the new value takes effect at the next
				// measureSize.
				this._resizeFontToFit = value;
			}
		}

		// Methods
        protected override Size getSize(Graphics g, Size size)
		{
            // The measured size is reused until a setter or a font shrink clears it; the size
            // argument only matters when remeasuring.
            if (this._cachedMeasuredSize.IsEmpty)
            {
                this._cachedMeasuredSize = GraphicsHelper.MeasureString(g, this.MeasureText, this._font, size.Width);
                // Fixed values act as a minimum here, e.g. fixed 100x20 with text 80x25 gives
                // 100x25.
                if (this._useFixedSize)
                {
                    this._cachedMeasuredSize = new Size(
                        Math.Max(this._fixedWidth, this._cachedMeasuredSize.Width)
                        , Math.Max(this._fixedHeight, this._cachedMeasuredSize.Height)
                        );
                }
            }
                
			return this._cachedMeasuredSize;

		}

		protected override void drawCell(Graphics g, Rectangle bounds, Rectangle layoutRectangle)
		{
			if (this._backgroundBrush != null)
			{
				g.FillRectangle(this._backgroundBrush, layoutRectangle);
			}
			g.DrawString(this.Text, this._font, this._brush, layoutRectangle);
		}

        protected override Size measureSize(Graphics g, Size maxSize)
		{
            // Appearance is selected before measuring so the font and brush used for layout are
            // the ones drawn with.
            this.selectAppearance();

			Size layoutSize = Size.Empty;
			Size s = maxSize;
			
			// Neither dimension fixed: the cell takes the text size plus right and bottom margins.
			if (this._fixedWidth == -1 && this._fixedHeight == -1)
			{
                layoutSize = GraphicsHelper.MeasureString(g, this.MeasureText, this._font, maxSize.Width - this._margin.Right);
				s = new Size((int)Math.Ceiling((double)(layoutSize.Width + this._margin.Right)), (int)Math.Ceiling((double)(layoutSize.Height + this._margin.Bottom)));
				// Each pass drops the font by one point and remeasures until the text fits or the
				// size reaches 1; every step allocates a new Font.
				while (this._resizeFontToFit && this._font.Size > 1 && (layoutSize.Width > maxSize.Width || layoutSize.Height > maxSize.Height))
				{
					this._font = new Font(this._font.Name, this._font.Size - 1.0f, this._font.Style);
                    layoutSize = GraphicsHelper.MeasureString(g, this.MeasureText, this._font, maxSize.Width - this._margin.Right);
                    this._cachedMeasuredSize = Size.Empty;
					s = new Size((int)Math.Ceiling((double)(layoutSize.Width + this._margin.Right)), (int)Math.Ceiling((double)(layoutSize.Height + this._margin.Bottom)));
				}
			}
			else if (this._fixedHeight == -1)
			{
                layoutSize = GraphicsHelper.MeasureString(g, this.MeasureText, this._font, Math.Min(maxSize.Width, this._fixedWidth) - this._margin.Right);
				s = new Size(Math.Min(this._fixedWidth, maxSize.Width), (int)Math.Ceiling((double)(layoutSize.Height + this._margin.Bottom)));
				while (this._resizeFontToFit && this._font.Size > 1 && (layoutSize.Width > s.Width || layoutSize.Height > maxSize.Height))
				{
					this._font = new Font(this._font.Name, this._font.Size - 1.0f, this._font.Style);
                    layoutSize = GraphicsHelper.MeasureString(g, this.MeasureText, this._font, Math.Min(maxSize.Width, this._fixedWidth) - this._margin.Right);
                    this._cachedMeasuredSize = Size.Empty;
					s = new Size(Math.Min(this._fixedWidth, maxSize.Width), (int)Math.Ceiling((double)(layoutSize.Height + this._margin.Bottom)));
				}
			}
			else if (this._fixedWidth == -1)
			{
				layoutSize = GraphicsHelper.MeasureString(g, this.MeasureText, this._font, maxSize.Width - this._margin.Right);
				s = new Size((int)Math.Ceiling((double)(Math.Min((double)layoutSize.Width, (double)maxSize.Width))), this._fixedHeight);
				while (this._resizeFontToFit && this._font.Size > 1 && (layoutSize.Width > s.Width || layoutSize.Height > this._fixedHeight))
				{
					this._font = new Font(this._font.Name, this._font.Size - 1.0f, this._font.Style);
                    layoutSize = GraphicsHelper.MeasureString(g, this.MeasureText, this._font, maxSize.Width - this._margin.Right);
                    this._cachedMeasuredSize = Size.Empty;
						s = new Size((int)Math.Ceiling((double)(Math.Min((double)layoutSize.Width, (double)maxSize.Width))), this._fixedHeight);
				}
			}
			else
			{
                // Both fixed: text wraps at the fixed width, and the cell is clipped to maxSize in
                // each dimension.
                layoutSize = GraphicsHelper.MeasureString(g, this.MeasureText, this._font, this._fixedWidth);
				s = new Size(Math.Min(this._fixedWidth, maxSize.Width), Math.Min(this._fixedHeight, maxSize.Height));
				while (this._resizeFontToFit && this._font.Size > 1 && (layoutSize.Width > s.Width || layoutSize.Height > s.Height))
				{
					this._font = new Font(this._font.Name, this._font.Size - 1.0f, this._font.Style);
                    layoutSize = GraphicsHelper.MeasureString(g, this.MeasureText, this._font, this._fixedWidth);
                    this._cachedMeasuredSize = Size.Empty;
						s = new Size(Math.Min(this._fixedWidth, maxSize.Width), Math.Min(this._fixedHeight, maxSize.Height));
				}
			}

            // Fixed size is a floor after shrinking, so the cell does not get smaller when the
            // text does.
            if (this._useFixedSize)
            {
                s = new Size(
                 Math.Max(this._fixedWidth, s.Width)
                 , Math.Max(this._fixedHeight, s.Height)
                 );
            }
			
			return s;
		}
	}
}
