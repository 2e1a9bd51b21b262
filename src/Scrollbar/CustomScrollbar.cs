/*
 * A vertical scrollbar control drawn from bitmaps: an up arrow at the top, a down arrow at the
 * bottom, and a three-piece thumb between them. The thumb's pixel offset below the up arrow,
 * _thumbTop, maps linearly onto Value between Minimum and Maximum. The mouse handlers set pressed
 * flags and move that offset, either by SmallChange pixels per arrow click or by following a drag.
 * They then derive Value from the offset and raise Scroll when its integer changes. Setting Value
 * works the other way, placing the thumb from the value, and RenderForeground paints from the same
 * flags and offset.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using MelbeMex.Transport.CE.Gui;

namespace MelbeMex.Transport.CE.Gui.Scrollbar
{
	public class CustomScrollbar : BaseControl
	{
		protected Color _barColour;
		protected Image _upImage;
		protected Image _downImage;
		protected Image _upPressedImage;
		protected Image _downPressedImage;
		protected Image _thumbTopImage;
		protected Image _thumbTopSpanImage;
		protected Image _thumbBottomImage;
		protected Image _thumbBottomSpanImage;
		protected Image _thumbMiddleImage;
		protected int _minimum;
		protected int _maximum = 100;
		protected int _smallChange = 1;
		protected int _value;
		/// <summary>
		/// Distance in pixels from the thumb's top edge to the point where the mouse pressed it, so
		/// a drag keeps that grip point under the cursor.
		/// </summary>
		private int _clickPoint;
		/// <summary>
		/// Thumb offset in pixels below the up arrow; the handlers keep it between 0 and the travel
		/// left once the arrows and thumb are subtracted from Height.
		/// </summary>
		protected int _thumbTop;
		private bool _topPressed;
		private bool _bottomPressed;
		/// <summary>
		/// Set when a press lands on the thumb; the first move while it is set turns on
		/// _thumbDragging, and MouseUp clears both.
		/// </summary>
		private bool _thumbDown;
		private bool _thumbDragging;
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Raised only from the mouse handlers, when an arrow click or a drag changes the integer
		/// Value; assigning Value does not raise it.
		/// </summary>
		public event EventHandler Scroll;

		#region Construction
		public CustomScrollbar()
			:
			base()
		{
            InitializeComponent();

			this.Name = "CustomScrollbar";

			this.MouseDown += new MouseEventHandler(CustomScrollbar_MouseDown);
			this.MouseMove += new MouseEventHandler(CustomScrollbar_MouseMove);
			this.MouseUp += new MouseEventHandler(CustomScrollbar_MouseUp);

			_barColour = Color.FromArgb(255, 255, 255);
			_upImage = new Bitmap(Resources.GetResource("Images.Scrollbar.Up.bmp"));
			_upPressedImage = new Bitmap(Resources.GetResource("Images.Scrollbar.UpPressed.bmp"));
			_downImage = new Bitmap(Resources.GetResource("Images.Scrollbar.Down.bmp"));
			_downPressedImage = new Bitmap(Resources.GetResource("Images.Scrollbar.DownPressed.bmp"));

			_thumbBottomImage = new Bitmap(Resources.GetResource("Images.Scrollbar.ThumbBottom.bmp"));
			_thumbTopImage = new Bitmap(Resources.GetResource("Images.Scrollbar.ThumbTop.bmp"));
			_thumbMiddleImage = new Bitmap(Resources.GetResource("Images.Scrollbar.ThumbMiddle.bmp"));

			// The control is as wide as the up arrow art, and both arrows are stretched to Width
			// when drawn.
			this.Width = _upImage.Width;
		}
		#endregion

		#region Rendering

		/// <summary>
		/// Render the slider
		/// </summary>
		/// <param name="e"></param>
		override protected void RenderForeground(PaintEventArgs e)
		{
			// we want to draw transparent - use the colour key from the background
			ImageAttributes attr = new ImageAttributes();
			// The top-left pixel of the up arrow is the colour key, so pixels of exactly that
			// colour are left undrawn in every image painted below.
			Color clrTransparentKey = ((Bitmap)_upImage).GetPixel(0, 0);
			attr.SetColorKey(clrTransparentKey, clrTransparentKey);

			if (_upImage != null)
			{
				if (_topPressed)
				{
					e.Graphics.DrawImage(_upPressedImage, new Rectangle(0, 0, this.Width, _upImage.Height), 0, 0, _upImage.Width, _upImage.Height, GraphicsUnit.Pixel, attr);
				}
				else
				{
					e.Graphics.DrawImage(_upImage, new Rectangle(0, 0, this.Width, _upImage.Height), 0, 0, _upImage.Width, _upImage.Height, GraphicsUnit.Pixel, attr);
				}
			}

			// The three thumb pieces are stacked at their natural size from _thumbTop down,
			// together spanning ThumbHeight.
			int height = _thumbTop;
			height += _upImage.Height;
			e.Graphics.DrawImage(_thumbTopImage, new Rectangle(0, height, _thumbTopImage.Width, _thumbTopImage.Height), 0, 0, _thumbTopImage.Width, _thumbTopImage.Height, GraphicsUnit.Pixel, attr);
			height += _thumbTopImage.Height;
			
			e.Graphics.DrawImage(_thumbMiddleImage, new Rectangle(0, height, _thumbMiddleImage.Width, _thumbMiddleImage.Height), 0, 0, _thumbMiddleImage.Width, _thumbMiddleImage.Height, GraphicsUnit.Pixel, attr);
			height += _thumbMiddleImage.Height;
			
			e.Graphics.DrawImage(_thumbBottomImage, new Rectangle(0, height, _thumbBottomImage.Width, _thumbBottomImage.Height), 0, 0, _thumbBottomImage.Width, _thumbBottomImage.Height, GraphicsUnit.Pixel, attr);

			if (_downImage != null)
			{
				if (_bottomPressed)
				{
					// The down arrow is anchored to the bottom edge, so it follows the control's
					// Height.
					e.Graphics.DrawImage(_downPressedImage, new Rectangle(0, this.Height - _downImage.Height, this.Width, _downImage.Height), 0, 0, _downImage.Width, _downImage.Height, GraphicsUnit.Pixel, attr);
				}
				else
				{
					e.Graphics.DrawImage(_downImage, new Rectangle(0, this.Height - _downImage.Height, this.Width, _downImage.Height), 0, 0, _downImage.Width, _downImage.Height, GraphicsUnit.Pixel, attr);
				}
			}
		}

		#endregion

		/// <summary>
		/// Clears every press and drag flag and repaints so both arrows return to their unpressed
		/// images.
		/// </summary>
		void CustomScrollbar_MouseUp(object sender, MouseEventArgs e)
		{
			_thumbDown = false;
			_thumbDragging = false;
			_topPressed = false;
			_bottomPressed = false;
			Invalidate();
		}

		void CustomScrollbar_MouseLeave(object sender, EventArgs e)
		{
			_topPressed = false;
			_bottomPressed = false;
		}

		void CustomScrollbar_MouseMove(object sender, MouseEventArgs e)
		{
			if (_thumbDown)
				_thumbDragging = true;

			if (_thumbDragging)
			{
				// MoveThumb does nothing unless _thumbDown is set, so dragging only follows a
				// press that started on the thumb.
				if (MoveThumb(e.Y))
				{
					if (Scroll != null)
						Scroll(this, new EventArgs());
				}
			}
		}

		void CustomScrollbar_MouseDown(object sender, MouseEventArgs e)
		{
			Point HitPoint = new Point(e.X, e.Y);

			// Track between the arrows; with Height 240 and two 20-pixel arrows this is 200, and a
			// 40-pixel thumb leaves 160 pixels of travel.
			int availableHeight = this.Height - (_upImage.Height + _downImage.Height);
			int height = _thumbTop;
			height += _upImage.Height;
			
			Rectangle thumbRect = new Rectangle(0, height, _thumbMiddleImage.Width, this.ThumbHeight);

			if (thumbRect.Contains(HitPoint))
			{
				_clickPoint = HitPoint.Y - height;
				_thumbDown = true;
			}

			Rectangle upRect = new Rectangle(0, 0, _upImage.Width, _upImage.Height);

			if (upRect.Contains(HitPoint))
			{
				_topPressed = true;

				int range = (int)(_maximum - _minimum);
				int availableRange = (int)availableHeight - this.ThumbHeight;

				if ((range > 0) && (availableRange > 0))
				{
					// An arrow click moves the thumb by _smallChange pixels, not value units,
					// clamped at 0; Value is then derived from the new pixel offset.
					if (_thumbTop - _smallChange < 0)
						_thumbTop = 0;
					else
						_thumbTop -= _smallChange;

					// With availableRange 200, _thumbTop 100 and range 0..100, the value becomes
					// 50. Truncation means a small move can leave the value unchanged.
					float thumbPos = (float)_thumbTop / (float)availableRange;
					float value = _minimum + thumbPos * range;
					if (_value != (int)value)
					{
						_value = (int)value;

						if (Scroll != null)
							Scroll(this, new EventArgs());
					}
				}
			}

			// Starts where the down arrow is drawn, since _upImage.Height plus availableHeight
			// equals Height minus _downImage.Height.
			Rectangle downRect = new Rectangle(1, _upImage.Height + availableHeight, _upImage.Width, _upImage.Height);

			if (downRect.Contains(HitPoint))
			{
				_bottomPressed = true;

				int range = (int)(_maximum - _minimum);
				int availableRange = (int)availableHeight - this.ThumbHeight;

				if ((range > 0) && (availableRange > 0))
				{
					// Clamped so the thumb's bottom stops at the top of the down arrow.
					if (_thumbTop + _smallChange > availableRange)
						_thumbTop = availableRange;
					else
						_thumbTop += _smallChange;

					float thumbPos = (float)_thumbTop / (float)availableRange;
					float value = _minimum + thumbPos * range;
					if (_value != (int)value)
					{
						_value = (int)value;

						if (Scroll != null)
							Scroll(this, new EventArgs());
					}
				}
			}
			// Repaints so a pressed arrow shows its pressed image until MouseUp.
			Invalidate();
		}

		#region public Properties
		public int Value
		{
			get { return _value; }
			set
			{
				// The value is stored without clamping to Minimum and Maximum; with range 0 to
				// 100, value 25 and 160 pixels of travel, the thumb lands at 40.
				_value = value;

				// Uses the current Height, so the thumb reflects the size at the time Value is
				// assigned.
				int availableHeight = (int)(this.Height - (_upImage.Height + _downImage.Height));
				int availableRange = (int)availableHeight - this.ThumbHeight;

				int range = _maximum - _minimum;

				float thumbPos = 0;
				// A zero range leaves the thumb at the top instead of dividing by zero.
				if (range != 0)
					thumbPos = (float)(_value - _minimum) / (float)range;

				_thumbTop = (int)(thumbPos * availableRange);

				Invalidate();
			}
		}

		public int Minimum
		{
			get { return _minimum; }
			set
			{
				// Changing the range leaves _thumbTop where it is; only the Value setter and the
				// mouse handlers place the thumb.
				_minimum = value;
				Invalidate();
			}
		}

		public int Maximum
		{
			get { return _maximum; }
			set
			{
				_maximum = value;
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
		#endregion

		#region Private Properties
		/// <summary>
		/// The thumb has a fixed size from its bitmaps, whatever the range.
		/// </summary>
		private int ThumbHeight
		{
			get { return _thumbTopImage.Height + _thumbMiddleImage.Height + _thumbBottomImage.Height; }
		}
		#endregion

		/// <summary>
		/// Moves the thumb to its new position based off the current mouse position
		/// and click point on the thumb.
		/// </summary>
		/// <param name="y">The current mouse position</param>
		/// <returns>Returns true if the value of the scrollbar has changed, false otherwise</returns>
		private bool MoveThumb(int y)
		{
			bool bRes = false;
			int range = _maximum - _minimum;

			int availableHeight = this.Height - (_upImage.Height + _downImage.Height);
			int clickPoint = (int)_clickPoint;
			int availableRange = (int)availableHeight - this.ThumbHeight;

			// With no range or no travel the thumb stays put and false is returned.
			if ((_thumbDown) && (range > 0) && (availableRange > 0))
			{
				// Wanted thumb top: with a 20-pixel up arrow, a grip 10 pixels into the thumb and
				// the mouse at y 100, this is 70, then clamped to 0 through availableRange.
				int pos = y - (_upImage.Height + clickPoint);
				if (pos < 0)
				{
					_thumbTop = 0;
				}
				else if (pos > availableRange)
				{
					_thumbTop = availableRange;
				}
				else
				{
					_thumbTop = y - (_upImage.Height + clickPoint);
				}
				Invalidate();

				float thumbPos = (float)_thumbTop / (float)availableRange;
				// With range 0 to 100 and 160 pixels of travel, offset 70 gives 43.75, truncated
				// to 43.
				int value = (int)(_minimum + thumbPos * range);
				if (_value != value)
				{
					_value = value;
					bRes = true;
				}
			}

			return bRes;
		}

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // Only the designer container is disposed here before the base class cleans up.
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
        #endregion
	}
}
