using System.Collections;
using System.Drawing;
using System.Windows.Forms;

using MelbeMex.Sys;

namespace MelbeMex.Transport.CE.Gui 
{
	/// <summary>
	/// Places visible cells left to right and wraps to a new row after a cell passes the right
	/// edge. The whole block is then shifted vertically according to the alignment.
	/// </summary>
	public class FlowLayoutManager : BaseLayoutManager
	{
		private Alignment _alignment;
		private Rectangle  _lastBounds;
		private Size _measuredSize;

		public FlowLayoutManager() : this(Alignment.Left)
		{}

		public FlowLayoutManager(Alignment alignment)
		{
			_alignment = alignment;
		}

		public  override void Draw(Graphics g, Rectangle bounds)
		{
			// The measured size is kept apart from the drawn bounds, and only MeasureSize marks the
			// layout unchanged, so a later MeasureSize still returns the measured content size.
			_lastBounds = bounds;
			if (!_enabled) return;
			if (_cells != null)
			{
				int cellCount = _cells.Count;
				ArrayList cellRow = new ArrayList(cellCount);
				ArrayList cellRows = new ArrayList(cellCount);
				cellRows.Add(cellRow);
				int totalHeight = 0;
				int maxCellHeight = 0;
				int x = bounds.Left;
				int y = bounds.Top;
				foreach (IInformationCell cell in _cells)
				{
					cellCount--;
					if (cell.Visible)
					{
						Size cellSize = cell.MeasureSize(g, new Size(bounds.Width, bounds.Height - (y - bounds.Top)));							
						// Y is kept relative to the top of bounds while rows are built; the top is
						// added back when drawing.
						Rectangle cellBounds = new Rectangle(x, y - bounds.Top, cellSize.Width, cellSize.Height);
						if (cellSize.Height > maxCellHeight)
						{
							maxCellHeight = cellSize.Height;
						}
						cellRow.Add(new CellBounds(cell, cellBounds));
						x += cellBounds.Width;
						// A row wraps after the cell that overflows, so that cell stays on the row
						// it overflowed. A following empty row adds no height.
						if (x > bounds.Right)
						{
							cellRow = new ArrayList(cellCount);
							cellRows.Add(cellRow);
							x = bounds.Left;
							// y moves down by the row's tallest cell, the height every cell of
							// the row is drawn with, so later cells are measured against the rest.
							y += maxCellHeight;
							totalHeight += maxCellHeight;
							maxCellHeight = 0;
						}
					}
				}
				totalHeight += maxCellHeight;
				int deltaY = 0;
				switch (_alignment)
				{
					case Alignment.Left :
					case Alignment.Centre :
					case Alignment.Right :
						// The non-bottom alignments centre vertically. Bounds 100 high and content
						// 60 high give deltaY = 20. Any other alignment leaves deltaY at 0.
						deltaY = (bounds.Height - totalHeight)/2;						
						break;
					case Alignment.BottomLeft :
					case Alignment.Bottom :
					case Alignment.BottomRight :
						deltaY = bounds.Height - totalHeight;						
						break;					
				}
				foreach (ArrayList outerRow in cellRows)
				{
					int cellHeight = int.MinValue;
					foreach(CellBounds cb in outerRow)
					{
						if (cb.Bounds.Height > cellHeight)
						{
							cellHeight = cb.Bounds.Height;
						}
					}
					foreach(CellBounds cb in outerRow)
					{
						Rectangle cellBounds = cb.Bounds;
						// Every cell in a row is stretched to the tallest cell in that row.
						cellBounds.Height = cellHeight;
						cellBounds.Y += bounds.Top + deltaY;
						cb.Cell.Draw(g, cellBounds); 					
					}
				}
			}
		}											

		public  override Size MeasureSize(Graphics g, Size maxSize)
		{
			if (_changed)
			{	
				int maxRowWidth = 0;
				int maxHeight = 0;
				int x = 0;
				int y = 0;
				if (_cells != null)
				{
					foreach (IInformationCell cell in _cells)
					{
						if (cell.Visible)
						{
							Size cellSize = cell.MeasureSize(g, new Size(maxSize.Width - x, maxSize.Height - y));
							Rectangle cellBounds = new Rectangle(x, y, cellSize.Width, cellSize.Height);
							x += cellBounds.Width;
							// Unlike Draw, MeasureSize resets the overflowing cell's height to
							// zero, and a wrapped row reports the full maximum width. The next row
							// starts below the row's tallest cell, as Draw places it.
							if (x > maxSize.Width)
							{
								x = 0;					
								y = System.Math.Max(maxHeight, y + cellBounds.Height);
								cellBounds.Height = 0;
								maxRowWidth = maxSize.Width;
							}
							else if (x > maxRowWidth)
							{
								maxRowWidth = x;
							}
							if (y + cellBounds.Height > maxHeight)
							{
								maxHeight = y + cellBounds.Height;
							}
						}
					}
				}
				_measuredSize = new Size(maxRowWidth, maxHeight);
				_changed = false;
			}
			return _measuredSize;
		}

		public override Rectangle LastBounds
		{
			get
			{
				return _lastBounds;
			}
		}

		private class CellBounds 
		{
			public IInformationCell Cell;
			public Rectangle Bounds;

			public CellBounds(IInformationCell cell, Rectangle bounds)
			{
				Cell = cell;
				Bounds = bounds;
			}		
		}
	}
}
