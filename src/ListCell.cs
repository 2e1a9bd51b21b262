/*
 * Shows an array of objects as a vertical list of text rows inside a margined cell, with one
 * selected row drawn in its own brushes; a mouse click or the Add and Subtract keys move that
 * selection. Row height is measured lazily from the font and multiplied by the visible line count
 * to give the cell's fixed height, which getSize and measureSize then use. SelectedIndex clamps
 * each new value to the list and scrolls _topIndex so the selection stays inside the visible
 * window, and drawCell paints only the rows from _topIndex onward. Setting the list, a new
 * selection, the font or the text brush raises the base class's change notification.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MelbeMex.Transport.CE.Gui
{
    public class ListCell : MarginedCell, IInteractiveCell, IKeyboardConsumer
    {
        protected object[] _list;
        /// <summary>
        /// Index into _list of the highlighted row; ObjectArray sets it to -1 when an empty array
        /// is assigned.
        /// </summary>
        private int _selectedIndex;
        /// <summary>
        /// Index of the first row drawn; drawCell shows at most _displayLineCount rows starting
        /// here.
        /// </summary>
        protected int _topIndex;
        protected int _displayLineCount;
        /// <summary>
        /// Zero means not yet measured: checkLineHeight fills it in, and setting Font puts it back
        /// to zero.
        /// </summary>
        protected int _lineHeight;
        protected Font _font;
        protected Brush _textBrush;
        protected Brush _backgroundBrush;
        protected Brush _selectedTextBrush;
        protected Brush _selectedBackgroundBrush;

        public event EventHandler SelectedIndexChanged;

        public ListCell(int displayLineCount, Alignment alignment, Rectangle margin, int fixedWidth, int fixedHeight)
            : this(alignment, margin, fixedWidth, fixedHeight)
        {
            // Runs after the chained constructor, so the line count is in place before the first
            // measure multiplies it by the line height.
            _displayLineCount = displayLineCount;
        }
        
        public ListCell(
            Alignment alignment, 
            Rectangle margin, 
            int fixedWidth, 
            int fixedHeight)
            : base(alignment, margin, fixedWidth, fixedHeight)
        {
            // Used alone, this constructor leaves _displayLineCount at 0, so checkLineHeight would
            // set the height to 0 rows until DisplayLineCount is set.
            Font = Consts.Fonts["CellData"];
            BackgroundBrush = Consts.Brushes["ListCell.Background", "White"];
            TextBrush = Consts.Brushes["ListCell.Text", "Black"];
            SelectedBackgroundBrush = Consts.Brushes["ListCell.SelectedBackground", "Blue"];
            SelectedTextBrush = Consts.Brushes["ListCell.SelectedText", "White"];
        }


        public int SelectedIndex
        {
            get
            {
                return _selectedIndex;
            }
            set
            {
                // The comparison is made with the raw value, before it is clamped to the list
                // below.
                if (_selectedIndex != value)
                {
                    if (value < 0)
                    {
                        value = 0;
                    }
                    // With an empty list, or none yet, this yields -1, so the selection is left at
                    // -1 rather than 0.
                    if (_list == null || value >= _list.Length)
                    {
                        value = (_list == null ? 0 : _list.Length) - 1;
                    }


                    _selectedIndex = value;

                    // Scrolls down just far enough to show the selection as the last visible row:
                    // with 5 lines and _topIndex 0, selecting 7 gives _topIndex 7 - 5 + 1 = 3,
                    // showing rows 3 to 7.
                    if (_selectedIndex >= (_topIndex + _displayLineCount))
                    {
                        _topIndex = _selectedIndex - _displayLineCount + 1;
                    }
                    // Scrolls up so the selection becomes the first visible row, e.g. selecting 2
                    // while _topIndex is 3 sets it to 2.
                    if (_selectedIndex < _topIndex)
                    {
                        _topIndex = _selectedIndex;
                    }
                    // Covers the -1 selection of an empty or missing list, which the step above
                    // would copy into _topIndex.
                    if (_topIndex < 0)
                    {
                        _topIndex = 0;
                    }

                    raiseSelectedIndexChanged();
                    raiseChanged();
                }
            }
        }

        public object SelectedObject
        {
            get
            {
                // Returns null for a missing list, the -1 selection or an index past the end of
                // the array.
                if (_list != null &&
                    _selectedIndex != -1 &&
                    _selectedIndex < _list.Length)
                {
                    return _list[_selectedIndex];
                }
                return null;
            }
        }

        public Font Font
        {
            get
            {
                return _font;
            }
            set
            {
                if (_font != value)
                {
                    _font = value;
                    // Zeroing the height makes the next checkLineHeight measure the new font again
                    // and recompute _fixedHeight.
                    _lineHeight = 0;
                    raiseChanged();
                }
            }
        }

        public int DisplayLineCount
        {
            get { return _displayLineCount; }
            set { _displayLineCount = value; }
        }

        public Brush TextBrush
        {
            get
            {
                return _textBrush;
            }
            set
            {
                if (_textBrush != value)
                {
                    _textBrush = value;
                    raiseChanged();
                }
            }
        }

        public Brush BackgroundBrush
        {
            get
            {
                return _backgroundBrush;
            }
            set
            {
                if (_backgroundBrush != value)
                {
                    _backgroundBrush = value;
                }
            }
        }

        public Brush SelectedBackgroundBrush
        {
            get
            {
                return _selectedBackgroundBrush;
            }
            set
            {
                if (_selectedBackgroundBrush != value)
                {
                    _selectedBackgroundBrush = value;
                }
            }
        }

        public Brush SelectedTextBrush
        {
            get
            {
                return _selectedTextBrush;
            }
            set
            {
                if (_selectedTextBrush != value)
                {
                    _selectedTextBrush = value;
                }
            }
        }


        /// <summary>
        /// Measures once per font, creating a 1x1 bitmap only to obtain a Graphics when the caller
        /// passes null; the Graphics and bitmap made here are disposed, a Graphics passed in is
        /// not.
        /// </summary>
        private void checkLineHeight(Graphics g)
        {            
            if( _lineHeight == 0 )
            {
                Bitmap b = null;
                try
                {
                    if (g == null)
                    {
                        b = new Bitmap(1, 1);
                        g = Graphics.FromImage(b);
                    }

                    // The height of the upper-case alphabet in the current font serves as the
                    // height of every row.
                    _lineHeight = g.MeasureString("ABCDEFGHIJKLMNOPQRSTUVWXYZ", _font)
                        .ToSize().Height;

                    // Replaces whatever fixed height the constructor received: with rows 18 pixels
                    // high and 5 lines it becomes 90.
                    _fixedHeight = _lineHeight * _displayLineCount;
                }
                finally
                {
                    if (b != null)
                    {
                        g.Dispose();
                        b.Dispose();
                    }
                }
                
            }
        }

        /// <summary>
        /// Ensures _fixedHeight reflects the current font before it is compared with the offered
        /// size.
        /// </summary>
        protected override Size getSize(Graphics g, Size size)
        {
            checkLineHeight( g );
            
            return new Size(
                Math.Min(size.Width, _fixedWidth),
                Math.Min(size.Height, _fixedHeight));
        }

        

        protected override void drawCell(Graphics g, Rectangle bounds, Rectangle layoutRectangle)
        {
            checkLineHeight(g);
            
            // The whole bounds are cleared first, so rows below the last item stay in the
            // background brush.
            g.FillRectangle( _backgroundBrush, bounds );
            
            Rectangle row = bounds;
            row.Height = _lineHeight;
            if (_list != null &&
                _list.Length > 0)
            {
                // Stops at whichever comes first, the end of the visible window or the end of the
                // list, so a 3-item list in a 5-line window draws only 3 rows.
                for (int n = _topIndex; n < Math.Min(_topIndex + _displayLineCount, _list.Length); n++)
                {
                    String objText = _list[n].ToString();

                    if (n == _selectedIndex)
                    {
                        Font font = _font;
                        float fontSize = _font.Size;
                        // Only the selected row is shrunk to fit: the size drops one point per
                        // pass while its text is at least as wide as the bounds, stopping at 2
                        // points; a 10-point string too wide at 10 and 9 points is drawn at 8.
                        while (fontSize > 2)
                        {
                            Size size = g.MeasureString(objText, font).ToSize();
                            if (size.Width < bounds.Width)
                            {
                                break;
                            }
                            fontSize -= 1;

                            // Each loop pass creates a new Font; the one made by the pass before is
                            // disposed, and the last one once the row is drawn.
                            if (font != _font)
                            {
                                font.Dispose();
                            }
                            font = new Font(_font.Name, fontSize, _font.Style);
                        }

                        g.FillRectangle(_selectedBackgroundBrush, row);
                        g.DrawString(
                            objText,
                            font,
                            _selectedTextBrush,
                            row);
                        if (font != _font)
                        {
                            font.Dispose();
                        }
                    }
                    else
                    {
                        // Unselected rows keep the cell font at full size and are drawn in the row
                        // rectangle as they are.
                        g.DrawString(
                            objText,
                            _font,
                            _textBrush,
                            row);
                    }
                    
                    row.Y += _lineHeight;
                }
            }
        }
        protected override System.Drawing.Size measureSize(System.Drawing.Graphics g, System.Drawing.Size maxSize)
        {
            checkLineHeight(g);

            selectAppearance();
                        
            // E.g. a 200x300 maximum, a 150x90 fixed size and a margin with Right and Bottom of 4
            // give 146x86.
            int width = Math.Min(maxSize.Width, _fixedWidth);
            int height = Math.Min(maxSize.Height, _fixedHeight);

            width -= _margin.Right;
            height -= _margin.Bottom;
            
            return new Size(width, height);
        }

        public object[] ObjectArray
        {
            get { return _list; }
            set { 
                _list = value;
                // Assigning a list selects its first item and scrolls to the top without going
                // through SelectedIndex, yet both events are still raised.
                _selectedIndex = _list.Length > 0 ? 0 : -1;
                _topIndex = _list.Length > 0 ? _selectedIndex : 0;
                raiseSelectedIndexChanged();
                raiseChanged(); 
            }
        }

        public void MouseDown(InteractiveCellEventArgs e)
        {
            // Adding the cell to ActionedCells is the only thing MouseDown and MouseUp do.
            e.ActionedCells.Add(this);
        }

        public void MouseUp(InteractiveCellEventArgs e)
        {
            e.ActionedCells.Add(this);                 
        }

        public void MouseMove(InteractiveCellEventArgs e)
        {                       
        }

        public void MouseClick(InteractiveCellEventArgs e)
        {
            e.ActionedCells.Add(this);
            // Converts the click to coordinates relative to the top-left corner of _lastBounds
            // before picking a row.
            Point p = new Point(
                e.MouseEventArgs.X - _lastBounds.Left,
                e.MouseEventArgs.Y - _lastBounds.Top);

            // Row within the visible window: with rows 20 pixels high, a click 45 pixels down
            // gives row 2, i.e. item _topIndex + 2.
            int n = p.Y / _lineHeight;
            // Clicks below the last visible line are ignored; an index past the end of a short
            // list is clamped by SelectedIndex.
            if (n < _displayLineCount)
            {
                SelectedIndex = n + _topIndex;
                raiseChanged();
            }
        }

        private void raiseSelectedIndexChanged()
        {
            if (SelectedIndexChanged != null)
            {
                SelectedIndexChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Add moves the selection down one row and Subtract up one, with the SelectedIndex setter
        /// doing the clamping and scrolling.
        /// </summary>
        public void ConsumeKey(Keys key)
        {
            if (key == Keys.Add)
            {
                SelectedIndex += 1;
            }
            if (key == Keys.Subtract)
            {
                SelectedIndex -= 1;
            }
        }
    }
}
