/*
 * Base cell that places content inside given bounds using one of nine alignments, a margin and an
 * optional fixed width and height, where -1 means not fixed. draw calls selectAppearance, asks
 * getSize for the content size, works out the top-left corner from the alignment, and hands the
 * resulting frame to drawCell, so subclasses override those hooks rather than draw. Each property
 * setter raises Changed only when the value actually changes.
 */
using System;
using System.Drawing;

namespace MelbeMex.Transport.CE.Gui
{
    public class MarginedCell : BaseInformationCell
    {
        protected Alignment _alignment;
        /// <summary>
        /// Used as four offsets, not as a rectangle: Left and Top lead, Width and Height trail, so
        /// Right and Bottom are the total horizontal and vertical margins.
        /// </summary>
        protected Rectangle _margin = Rectangle.Empty;
        protected int _fixedWidth;
        protected int _fixedHeight;

        protected MarginedCell()
            : this( Alignment.Left, Rectangle.Empty, -1,-1 )
        {
        }

        public MarginedCell(  Alignment alignment, Rectangle margin, int fixedWidth, int fixedHeight )
        {
            _alignment = alignment;
            _margin = margin;
            _fixedWidth = fixedWidth;
            _fixedHeight = fixedHeight;
        }

        public MarginedCell(Alignment alignment)
            : this( alignment, Rectangle.Empty, -1, -1 )
        {
        }

        public Alignment Alignment
        {
            get { return _alignment; }

            set
            {
                if( _alignment != value )
                {
                    _alignment = value;
                    raiseChanged();
                }
            }
        }

        public Rectangle Margin
        {
            get { return _margin; }

            set
            {
                if( _margin != value )
                {
                    _margin = value;
                    raiseChanged();
                }
            }
        }

        public  int FixedWidth
        {
            get { return _fixedWidth; }

            set
            {
                if( _fixedWidth != value )
                {
                    _fixedWidth = value;
                    raiseChanged();
                }
            }
        }

        public  int FixedHeight
        {
            get { return _fixedHeight; }

            set
            {
                if( _fixedHeight != value )
                {
                    _fixedHeight = value;
                    raiseChanged();
                }
            }
        }

        /// <summary>
        /// Hook run at the start of draw so a subclass can update its state first; it does nothing
        /// here.
        /// </summary>
        virtual protected void selectAppearance()
        {
        }

        /// <summary>
        /// Defaults to measureSize; ControlCell overrides it with the hosted control's size.
        /// </summary>
        virtual protected Size getSize( Graphics g, Size size )
        {
            return measureSize( g, size );
        }

        /// <summary>
        /// Receives the whole bounds and the aligned frame; it does nothing here, so a plain
        /// MarginedCell draws nothing and only takes up space.
        /// </summary>
        virtual protected void drawCell( Graphics g, Rectangle bounds, Rectangle f )
        {
        }

        protected override void draw( Graphics g, Rectangle bounds )
        {
            selectAppearance();
            int left = bounds.Left;
            int top = bounds.Top;

            Size size = getSize( g, bounds.Size );

            switch( _alignment )
            {
                case Alignment.TopLeft:
                case Alignment.Left:
                case Alignment.BottomLeft:
                    left = bounds.Left + _margin.Left;
                    break;
                case Alignment.Top:
                case Alignment.Centre:
                case Alignment.Bottom:
                    // Centres between the margins. Example: bounds 0 to 100, margin Left 4 and
                    // Width 6, content 20 wide: (0 + 4 + 100 - 6 - 20) / 2 = 39.
                    left = (bounds.Left + _margin.Left + bounds.Right - _margin.Width - size.Width ) / 2;
                    break;
                case Alignment.TopRight:
                case Alignment.Right:
                case Alignment.BottomRight:
                    // The same example right-aligned gives 100 - 20 - 6 = 74.
                    left = bounds.Right - size.Width - _margin.Width;
                    break;
            }

            switch( _alignment )
            {
                case Alignment.TopLeft:
                case Alignment.Top:
                case Alignment.TopRight:
                    top = bounds.Top + _margin.Top;
                    break;
                case Alignment.Left:
                case Alignment.Centre:
                case Alignment.Right:
                    // Vertical centring uses the same formula with Top and Height in place of Left
                    // and Width.
                    top = (bounds.Top + _margin.Top + bounds.Bottom - _margin.Height - size.Height ) / 2;
                    break;
                case Alignment.BottomLeft:
                case Alignment.Bottom:
                case Alignment.BottomRight:
                    top = bounds.Bottom - size.Height - _margin.Height;
                    break;
            }

            drawCell( g, bounds, new Rectangle( left,top, size.Width,size.Height ) );
        }

        protected override Size measureSize( Graphics g, Size maxSize )
        {
            if( _fixedWidth != -1 )
            {
                // A fixed size caps the available space rather than enlarging it: a fixed width of
                // 70 in a 50-wide slot measures 50.
                maxSize.Width =Math.Min( _fixedWidth, maxSize.Width );
            }
            else
            {
                // Right is Left + Width, the leading and trailing offsets draw uses.
                maxSize.Width = Math.Min( _margin.Right, maxSize.Width );
            }

            if( _fixedHeight != -1 )
            {
                maxSize.Height = Math.Min( _fixedHeight, maxSize.Height );
            }
            else
            {
                // With no fixed height the result is the margin total capped by maxSize, e.g.
                // margin Top 3 and Height 5 give a height of 8.
                maxSize.Height =  Math.Min( _margin.Bottom, maxSize.Height );
            }
            return maxSize;
        }
    }
}
