/*
 * Draws a value as a row or column of filled bars inside a framed rectangle, with optional centred
 * text on top. Value is clamped to MinValue..MaxValue by restrictValue, and changing either bound
 * re-clamps the current value. Each setter calls raiseChanged only when something actually
 * changes. Colours and the font are looked up in Consts by name at draw time, and the cell always
 * reports a fixed 100 by 15 size.
 */
using System;
using System.Drawing;

namespace MelbeMex.Transport.CE.Gui.Controls
{
	public class SliderControl : BaseInformationCell
	{
		int _value;
		int _minValue;
		int _maxValue = 100;

		int _barSize = 10;

		string _text;
		string _fillColor = "Black";
		string _frameColor = "White";
		string _sliderColor = "White";
		string _fontColor = "Red";
		string _fontStyle = @"Arial;14";
		int _fixedWidth = 100;
		int _fixedHeight = 15;

        protected int _unitMarginWidth = 2;
		protected int _unitMarginHeight = 2;

        System.Windows.Forms.Orientation _orientation;

		public SliderControl()
		{
		}

		public string Text
		{
			get { return _text; }
			set
			{
				if (_text != value)
				{
					_text = value;

					raiseChanged();
				}
			}
		}

		public int MaxValue
		{
			get { return _maxValue; }
			set
			{
				if (_maxValue != value)
				{
					_maxValue = value;

					_value = restrictValue(_value);

					raiseChanged();
				}
			}
		}

		public int MinValue
		{
			get { return _minValue; }
			set
			{
				if (_minValue != value)
				{
					_minValue = value;

					_value = restrictValue(_value);

					raiseChanged();
				}
			}
		}

		public int BarSize
		{
			get { return _barSize; }
			set
			{
				if (_barSize != value)
				{
					_barSize = value;

					raiseChanged();
				}
			}
		}

		/// <summary>
		/// Clamps into the range: with 0..100, 150 becomes 100 and -5 becomes 0. If MinValue
		/// exceeds MaxValue the result is MinValue, since Math.Max is applied last.
		/// </summary>
		protected int restrictValue(int value)
		{
			return Math.Max(_minValue, Math.Min(_maxValue, value));
		}

		public int Value
		{
			get { return _value; }
			set
			{
				// Clamping happens before the comparison, so an out-of-range value that clamps to
				// the current one raises no change.
				value = restrictValue(value);

				if(_value != value)
				{
					_value = value;

					raiseChanged();
				}
			}
		}
		protected override void draw(Graphics g, Rectangle bounds)
		{
			// Counts bars from MinValue; e.g. Value 45 with BarSize 10 gives 4 bars from 0, and
			// the remainder is not drawn.
			int barCount = (Value - _minValue) / _barSize;

			g.FillRectangle(Consts.Brushes[_fillColor, _fillColor], bounds);
			g.DrawRectangle(Consts.Pens[_frameColor, _frameColor], bounds);
			// Number of bar slots across the whole range: 0..100 with BarSize 10 gives 10 slots. A
			// range narrower than one bar gives 0, and only the frame is drawn.
			int max_bars = _maxValue - _minValue;
			int max_bars2 = max_bars / _barSize;

            if (max_bars2 == 0) return;

			if (_orientation == System.Windows.Forms.Orientation.Horizontal)
			{
				// Each slot is bounds.Width / slots wide, e.g. 100 / 10 = 10 pixels. Filled bars
				// are shrunk by the margins to 6 by height-4, so gaps show between them.
				Rectangle barRect = new Rectangle(bounds.Left, bounds.Top, bounds.Width / max_bars2, bounds.Height);

				for (int i = 0; i < barCount; i++)
				{
					Rectangle barRect2 = barRect;
					barRect2.Offset(i * barRect.Width, 0);
					barRect2.Inflate(-_unitMarginWidth, -_unitMarginHeight);
					g.FillRectangle(Consts.Brushes[_sliderColor, _sliderColor], barRect2);
				}
			}
			else
			{
				// Vertical bars start at the bottom edge: the first slot is moved up by its own
				// height, and later ones stack upward from it.
				Rectangle barRect = new Rectangle(bounds.Left, bounds.Bottom, bounds.Width, bounds.Height / max_bars2);
				barRect.Offset(0, -barRect.Height);

				for (int i = 0; i < barCount; i++)
				{
					Rectangle barRect2 = barRect;
					barRect2.Offset(0, -i * barRect.Height);
					barRect2.Inflate(-_unitMarginWidth, -_unitMarginHeight);
					g.FillRectangle(Consts.Brushes[_sliderColor, _sliderColor], barRect2);
				}
			}

			if (_text != null)
			{
				// The text is centred on the bounds using its measured size.
				Size size = g.MeasureString(_text, Consts.Fonts[_fontStyle, _fontStyle]).ToSize();

				g.DrawString(_text, Consts.Fonts[_fontStyle, _fontStyle],
						Consts.Brushes[_fontColor, _fontColor],
						(bounds.Left + bounds.Right - size.Width) / 2,
						(bounds.Top + bounds.Bottom - size.Height) / 2);
			}
		}

		protected override Size measureSize(Graphics g, Size maxSize)
		{
			return new Size(_fixedWidth, _fixedHeight);
		}
	}
}
