/*
 * Draws a check-box image followed by an optional label, built from an ImageCell and a TextCell
 * whose Changed events are both forwarded as this cell's Changed. Setting CellChecked swaps the
 * image between the checked and unchecked images from Consts.Images. measureSize caches the image
 * width and the label's x offset, and draw lays out the two children from those cached values, so
 * a measure pass has to run before the first draw. HitTest reports hits on the image's last drawn
 * bounds only.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using MelbeMex.Transport.CE.Gui;
using log4net;

namespace MelbeMex.Transport.CE.Gui.Controls
{
    public class CheckCell : MarginedCell
    {
        private ILog _log = LogManager.GetLogger(typeof(CheckCell));

        private Image _checkedImage;
        private Image _uncheckedImage;
        private ImageCell _imageCell;
        private TextCell _textCell;
        private bool _checked = false;
        private int _imageWidth;
        private int _textXPos;

        public CheckCell( string text, Alignment alignment) : base( alignment )
        {
            _isNumbered = false;
            _checkedImage = Consts.Images["CheckBoxChecked"];
            _uncheckedImage = Consts.Images["CheckBoxUnChecked"];
            _imageCell = new ImageCell(_uncheckedImage, Alignment.Left);
            _imageCell.Changed += TextChanged;
            _textCell = new TextCell(text, Consts.Fonts["CellHeader"], Consts.Brushes["CellHeader", "White"], Alignment.Left);
            _textCell.Changed += TextChanged;
        }

        public bool CellChecked
        {
            get { return _checked; }

            set
            {
                // Setting it only chooses which image the ImageCell shows.
                _checked = value;
                if (_checked)
                {
                    _imageCell.Image = _checkedImage;
                }
                else
                {
                    _imageCell.Image = _uncheckedImage;
                }
            }
        }

        public string Text
        {
            get { return _textCell.Text; }
            set { _textCell.Text = value; }
        }

        public bool HitTest(int x, int y)
        {
            try
            {
                // Only the image area counts, so a tap on the label returns false; any exception
                // while reading LastBounds is swallowed and treated as a miss.
                if (_imageCell.LastBounds.Contains(x, y))
                {
                    return true;
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Overrides MarginedCell.draw directly, so this cell's alignment and margins are not
        /// applied; the image is pinned to the left edge at the cached width.
        /// </summary>
        protected override void draw(Graphics g, Rectangle bounds)
        {
            Rectangle imageRect = bounds;
            imageRect.Width = _imageWidth;
            _imageCell.Draw(g, imageRect);

            // An empty label is neither measured nor drawn, leaving only the image.
            if (!_textCell.Text.Equals(string.Empty))
            {
                Rectangle textRect = bounds;
                textRect.X += _textXPos;
                textRect.Width -= _textXPos;
                _textCell.Draw(g, textRect);
            }
        }

        protected override Size measureSize(Graphics g, Size maxSize)
        {
            Size imageSize = _imageCell.MeasureSize(g, maxSize);
            // 10 pixels separate image and label. Example: a 24-wide image in a maxSize width of
            // 200 gives _textXPos 34 and a label limit of 166; a 60x18 label then measures the
            // cell as 94 wide and the taller of image and label.
            Size textMax = new Size(maxSize.Width - imageSize.Width - 10, maxSize.Height);
            int maxHeight = imageSize.Height;

            _imageWidth = imageSize.Width;
            _textXPos = imageSize.Width + 10;
            
            // Width starts at the label offset even with no label, so the 10-pixel gap is always
            // counted.
            int width = this._textXPos;
            
            if (!_textCell.Text.Equals(string.Empty))
            {
                Size textSize = _textCell.MeasureSize(g, textMax);
                width += textSize.Width;
                if (maxHeight < textSize.Height)
                {
                    maxHeight = textSize.Height;
                }
            }
            return new Size(width, maxHeight);
        }

        private void TextChanged(IInformationCell informationCell)
        {
            raiseChanged();
        }
    }
}
