/*
 * Wraps one information cell so it can be scrolled vertically or centred within the space it is
 * given. measureSize measures the child once and caches the size until CellChanged or Resize
 * clears it. It decides there whether scrolling is needed and raises Changed. draw shifts the
 * child up by the scroll position, and Up and Down move that position in steps between 0 and the
 * overflow.
 */
using System.Drawing;

namespace MelbeMex.Transport.CE.Gui.Controls
{
	public class ScrollableControl : BaseInformationCell, IScrollableControl
	{
		private IInformationCell _cell;
		private bool _scrollable;
		private int _scrollPosition;
		private int _maximum;
		private int _changeValue;
		private bool _centreControl;
		private bool _centreControlOnDraw;
		private bool _currentlyDrawing;

		public bool CentreControl
		{
			get
			{
				return this._centreControl;
			}
			set
			{
				this._centreControl = value;
				CellChanged(this);
			}
		}

		/// <summary>
		/// Size.Empty marks the cached child size as stale and forces a fresh measurement.
		/// </summary>
		private Size _cellSize = Size.Empty;

		#region Constructors
		public ScrollableControl(IInformationCell cell)
		{
			this._cell = cell;
			this._cell.Changed += new InformationCellMethod(CellChanged);
		}
		#endregion

		#region Drawing
		protected override void draw(Graphics g, Rectangle bounds)
		{
			this._currentlyDrawing = true;
			Rectangle cellBounds = bounds;
			cellBounds.Y -= this._scrollPosition;
			if (this._centreControlOnDraw)
			{
				int offsetX = (bounds.Width - this._cellSize.Width) / 2;
				int offsetY = (bounds.Height - this._cellSize.Height) / 2;
				cellBounds.Offset(offsetX, offsetY);
				cellBounds.Width = this._cellSize.Width;
				cellBounds.Height = this._cellSize.Height;
			}
			this._cell.Draw(g, cellBounds);
			this._currentlyDrawing = false;
		}

		protected override Size measureSize(Graphics g, Size maxSize)
		{
			if (this._cellSize == Size.Empty)
			{
				this._centreControlOnDraw = false;
				this._cellSize = this._cell.MeasureSize(g, maxSize);
				if (this._cellSize.Height > maxSize.Height)
				{
					this._scrollable = true;
					// Example: content 1000 high in a 400 viewport gives a maximum of 600 and a
					// step of 360, so Down twice goes to 360, then 720, which is clamped to 600.
					this._maximum = this._cellSize.Height - maxSize.Height;
					if (this._scrollPosition > this._maximum)
					{
						this._scrollPosition = this._maximum;
					}
					this._changeValue = (int)(maxSize.Height * 0.9);
				}
				else if (this._centreControl)
				{
					this._scrollable = false;
					this._centreControlOnDraw = true;
					this._scrollPosition = 0;
				}
				else
				{
					this._scrollable = false;
					this._scrollPosition = 0;
				}

				if (this.Changed != null)
				{
					this.Changed(this);
				}
			}
			// Always claims the whole available size, whatever the child needs.
			return maxSize;
		}

		private void CellChanged(IInformationCell informationCell)
		{
			// Changes raised by the child while it is being drawn are ignored, so drawing does not
			// clear the cached size and raise another change.
			if (!this._currentlyDrawing)
			{
				this._cellSize = Size.Empty;
				raiseChanged();
			}
		}
		#endregion

		#region IScrollableControl
		public void ResetScrollPosition()
		{
			this._scrollPosition = 0;
		}

		public void Resize()
		{
			this._scrollPosition = 0;
			this._cellSize = Size.Empty;
			raiseChanged();
		}

		public void Up()
		{
			this._scrollPosition -= this._changeValue;
			if (this._scrollPosition < 0)
			{
				this._scrollPosition = 0;
			}
			raiseChanged();
		}

		public void Down()
		{
			this._scrollPosition += this._changeValue;
			if (this._scrollPosition > this._maximum)
			{
				this._scrollPosition = this._maximum;
			}
			raiseChanged();
		}

		/// <summary>
		/// Both directions report the same flag, regardless of the current position.
		/// </summary>
		public bool EnableUp
		{
			get
			{
				return this._scrollable;
			}
		}

		public bool EnableDown
		{
			get
			{
				return this._scrollable;
			}
		}

		public event ScrollableEvent Changed;

		public string UpText
		{
			get
			{
				return "5";
			}
		}

		public string DownText
		{
			get
			{
				return "6";
			}
		}

		public string TextFontStyle
		{
			get
			{
				return "Webdings";
			}
		}
		#endregion
	}
}
