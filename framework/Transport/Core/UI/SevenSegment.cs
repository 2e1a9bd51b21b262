using System.Drawing;
using System.Windows.Forms;
using MelbeMex.Transport.CE.Gui;

namespace MelbeMex.Transport.Core.UI
{
	/// <summary>
	/// One seven-segment digit drawn by a BorderDigitalFrameButton in its paint. The segments are
	/// laid out on a GridWidth x GridHeight grid, ElementWidth thick, scaled to Size and placed at
	/// Left/Top of the button. Value is one character (0-9 or '-'); null or blank lights nothing.
	/// </summary>
	public class SevenSegment
	{
		/// <summary>
		/// Lit segments per digit, bits a (top) to g (middle): a=1, b=2 (top right), c=4 (bottom
		/// right), d=8 (bottom), e=16 (bottom left), f=32 (top left), g=64.
		/// </summary>
		private static readonly int[] _digitSegments = { 0x3F, 0x06, 0x5B, 0x4F, 0x66, 0x6D, 0x7D, 0x07, 0x7F, 0x6F };
		private const int MINUS_SEGMENTS = 0x40;

		private Color _colorLight = Color.Black;
		private Color _colorDark = Color.Transparent;
		private Size _size = new Size(20, 40);
		private int _left;
		private int _top;
		private int _elementWidth = 6;
		private int _gridWidth = 20;
		private int _gridHeight = 40;
		private bool _decimalShow;
		private string _value;

		private Point[][] _segmentPoints;
		private Rectangle _decimalPoint;

		#region Properties
		public Color ColorLight
		{
			get { return _colorLight; }
			set { _colorLight = value; }
		}

		public Color ColorDark
		{
			get { return _colorDark; }
			set { _colorDark = value; }
		}

		public Size Size
		{
			get { return _size; }
			set { _size = value; }
		}

		public int Left
		{
			get { return _left; }
			set { _left = value; }
		}

		public int Top
		{
			get { return _top; }
			set { _top = value; }
		}

		public int ElementWidth
		{
			get { return _elementWidth; }
			set { _elementWidth = value; }
		}

		public int GridWidth
		{
			get { return _gridWidth; }
			set { _gridWidth = value; }
		}

		public int GridHeight
		{
			get { return _gridHeight; }
			set { _gridHeight = value; }
		}

		public bool DecimalShow
		{
			get { return _decimalShow; }
			set { _decimalShow = value; }
		}

		public string Value
		{
			get { return _value; }
			set { _value = value; }
		}
		#endregion

		/// <summary>
		/// Recomputes the segment outlines after a change of position, size or grid.
		/// </summary>
		public void RecalculatePoints()
		{
			float h = _elementWidth / 2f;
			float w = _gridWidth;
			float ht = _gridHeight;
			float mid = ht / 2f;
			const float gap = 1f;

			_segmentPoints = new Point[7][];
			_segmentPoints[0] = Horizontal(h + gap, w - h - gap, h, h);            // a
			_segmentPoints[1] = Vertical(w - h, h + gap, mid - gap, h);            // b
			_segmentPoints[2] = Vertical(w - h, mid + gap, ht - h - gap, h);       // c
			_segmentPoints[3] = Horizontal(h + gap, w - h - gap, ht - h, h);       // d
			_segmentPoints[4] = Vertical(h, mid + gap, ht - h - gap, h);           // e
			_segmentPoints[5] = Vertical(h, h + gap, mid - gap, h);                // f
			_segmentPoints[6] = Horizontal(h + gap, w - h - gap, mid, h);          // g

			Point dpTopLeft = Scale(w + gap, ht - _elementWidth);
			Point dpBottomRight = Scale(w + gap + _elementWidth, ht);
			_decimalPoint = Rectangle.FromLTRB(dpTopLeft.X, dpTopLeft.Y, dpBottomRight.X, dpBottomRight.Y);
		}

		public void SevenSegment_Paint(BorderDigitalFrameButton borderDigitalFrameButton, PaintEventArgs e)
		{
			if (_segmentPoints == null)
			{
				RecalculatePoints();
			}

			int lit = LitSegments();
			using (SolidBrush light = new SolidBrush(_colorLight))
			using (SolidBrush dark = new SolidBrush(_colorDark))
			{
				for (int i = 0; i < _segmentPoints.Length; i++)
				{
					bool on = (lit & (1 << i)) != 0;
					if (on || _colorDark.A != 0)
					{
						e.Graphics.FillPolygon(on ? light : dark, _segmentPoints[i]);
					}
				}
				if (_decimalShow)
				{
					e.Graphics.FillRectangle(light, _decimalPoint);
				}
			}
		}

		private int LitSegments()
		{
			if (_value == null || _value.Length == 0)
			{
				return 0;
			}
			char c = _value[0];
			if (c >= '0' && c <= '9')
			{
				return _digitSegments[c - '0'];
			}
			return c == '-' ? MINUS_SEGMENTS : 0;
		}

		private Point[] Horizontal(float x1, float x2, float y, float h)
		{
			return new Point[] { Scale(x1, y), Scale(x1 + h, y - h), Scale(x2 - h, y - h),
				Scale(x2, y), Scale(x2 - h, y + h), Scale(x1 + h, y + h) };
		}

		private Point[] Vertical(float x, float y1, float y2, float h)
		{
			return new Point[] { Scale(x, y1), Scale(x + h, y1 + h), Scale(x + h, y2 - h),
				Scale(x, y2), Scale(x - h, y2 - h), Scale(x - h, y1 + h) };
		}

		private Point Scale(float x, float y)
		{
			return new Point(_left + (int)(x * _size.Width / _gridWidth), _top + (int)(y * _size.Height / _gridHeight));
		}
	}
}
