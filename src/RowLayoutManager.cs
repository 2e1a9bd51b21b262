using System;
using System.Drawing;

namespace MelbeMex.Transport.CE.Gui
{
    /// <summary>
    /// Stacks its cells vertically, one under the other, and aligns the whole block inside the
    /// bounds it is given. Horizontal alignment is applied per cell, so cells of different widths
    /// line up on their own left, centre or right.
    /// </summary>
    public class RowLayoutManager : BaseLayoutManager
    {
        private Alignment _alignment;
        private int _fixedWidth;
        private bool _useMinumumSize;

        private Rectangle _lastBounds;
        private Size _measuredSize;

        public RowLayoutManager(Alignment alignment)
            : this(alignment, -1) //draw one under the other
        {
        }

        /// <summary>
        /// A fixedWidth of -1 means no fixed width; any other value caps the measured width at
        /// min(fixedWidth, maxSize.Width).
        /// </summary>
        public RowLayoutManager(Alignment alignment, int fixedWidth)
        {
            _alignment = alignment;
            _fixedWidth = fixedWidth;
        }

        public bool UseMinumumSize
        {
            get
            {
                return _useMinumumSize;
            }
            set
            {
                _useMinumumSize = value;
                // Marks the layout as changed so the next MeasureSize recomputes the cached size
                // with the new rule.
                raiseChanged(this);
            }
        }

        public override void Draw(Graphics g, Rectangle bounds)
        {
            // Bounds are stored even when disabled, so LastBounds always reflects the most recent
            // Draw call. The measured size is kept apart and only MeasureSize marks the layout
            // unchanged.
            _lastBounds = bounds;

            if (!_enabled)
            {
                return;
            }

            int totalHeight = 0;
            int y = bounds.Top;

            if (_cells != null)
            {
                //get the total height
                Size cellSize;
                foreach (IInformationCell cell in _cells)
                {
                    // This first pass measures the visible cells, the ones drawn below, so a
                    // hidden cell does not shift centred or bottom-aligned rows. Here y equals
                    // bounds.Top, so the height offered is the full bounds height.
                    if (!cell.Visible)
                    {
                        continue;
                    }
                    cellSize = cell.MeasureSize(g,
                                new Size(bounds.Width, bounds.Height - (bounds.Top - y)));

                    totalHeight += cellSize.Height;
                }

                int x = bounds.Left;
                switch (_alignment)
                {
                    case Alignment.TopLeft:
                    case Alignment.Top:
                    case Alignment.TopRight:
                        y = bounds.Top;
                        break;
                    case Alignment.Left:
                    case Alignment.Centre:
                    case Alignment.Right:
                        // Centres the block vertically: a height of 100 with 60 of content starts
                        // at Top + 20. If the content is taller than the bounds, the result is
                        // negative and the block starts above Top.
                        y = bounds.Top + (bounds.Height - totalHeight) / 2;
                        break;
                    case Alignment.BottomLeft:
                    case Alignment.Bottom:
                    case Alignment.BottomRight:
                        // Bottom alignment starts at Bottom - totalHeight, so the last cell ends
                        // exactly on the bottom edge.
                        y = bounds.Bottom - totalHeight;
                        break;
                }

                foreach (IInformationCell cell in _cells)
                {
                    if (cell.Visible)
                    {
                        // The height offered shrinks by how far y has moved below Top, so later
                        // cells are offered less room.
                        cellSize = cell.MeasureSize(g,
                                new Size(bounds.Width, bounds.Height - (y - bounds.Top)));

                        Rectangle cellSpace = new Rectangle(x, y, cellSize.Width, cellSize.Height);

                        switch (_alignment)
                        {
                            case Alignment.Top:
                            case Alignment.Centre:
                            case Alignment.Bottom:
                                // Centres the cell horizontally; for Left 0, Right 200 and width
                                // 50, X = 75.
                                cellSpace.X = (bounds.Left + bounds.Right - cellSpace.Width) / 2;
                                break;
                            case Alignment.TopRight:
                            case Alignment.Right:
                            case Alignment.BottomRight:
                                cellSpace.X = bounds.Right - cellSpace.Width;
                                break;
                            case Alignment.TopLeft:
                            default:
                                break;
                        }


                        cell.Draw(g, cellSpace);
                        x = bounds.Left;
                        y += cellSpace.Height;
                    }
                }
            }
        }

        public override Size MeasureSize(Graphics g, Size maxSize)
        {
            // The cached size is reused until _changed is set, either by UseMinumumSize or by the
            // base class. Draw leaves it, so a later measure returns the size stored earlier.
            if (_changed)
            {
                int totalHeight = 0;
                int minWidth = 0;

                if (_cells != null)
                {
                    //get the total height
                    Size cellSize;
                    foreach (IInformationCell cell in _cells)
                    {
                        if (cell.Visible)
                        {
                            // As in the first pass in Draw, only visible cells count here; unlike
                            // it, each cell is offered the height that is left after the cells
                            // above it.
                            cellSize = cell.MeasureSize(g,
                                    new Size(maxSize.Width, maxSize.Height - totalHeight));

                            totalHeight += cellSize.Height;

                            if (cellSize.Width > minWidth)
                            {
                                minWidth = cellSize.Width;
                            }
                        }
                    }
                }

                // Width priority is fixed width first, then the widest visible cell when
                // UseMinumumSize is set, otherwise the whole available width.
                if (_fixedWidth != -1)
                {
                    _measuredSize = new Size(
                        Math.Min(_fixedWidth, maxSize.Width), totalHeight);
                }
                else if (_useMinumumSize)
                {
                    _measuredSize = new Size(minWidth, totalHeight);
                }
                else
                {
                    _measuredSize = new Size(maxSize.Width, totalHeight);
                }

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
    }
}
