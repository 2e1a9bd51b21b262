/*
 * A labelled tick box built as a flow layout: a picture button cell followed by a text cell.
 * Clicking the button flips the checked state, shows or clears the tick bitmap on the button, and
 * then raises OnChecked. Setting Check from code changes the image but raises no event.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MelbeMex.Transport.CE.Gui
{
    public class CheckBoxLayout : FlowLayoutManager
    {
        public event BoxChecked OnChecked;
        public delegate void BoxChecked(CheckBoxLayout checkBox, bool check);

        private PictureButton _button;    
        private Bitmap _tickImage;
        private bool _checked;
        private string _label;
        /// <summary>
        /// The setter touches the image only when the value actually changes, and it never fires
        /// OnChecked, so code can set state without triggering the handlers.
        /// </summary>
        public bool Check
        {
            get
            {
                return _checked;
            }
            set
            {
                if (_checked != value)
                {
                    _checked = value;
                    UpdateImage();

                }
            }
        }

        public Control CheckBoxControl
        {
            get { return _button; }
        }

        public string CheckBoxLabel
        {
            get { return _label; }
        }

        public CheckBoxLayout(string labelText)
		{
            _label = labelText;
            _tickImage = Consts.Images["Tick", 128, Color.Black];
            _button = new PictureButtonColor(KeyCodesASCII.OK, PictureButtonColor.ButtonColor.Number);
            _button.Click += new EventHandler(ButtonClicked);
            Add(new ControlCell(_button));
			Add(new TextCell(labelText, Consts.Fonts["CellHeader"], Consts.Brushes["CellHeader", "White"], Alignment.Left, new Rectangle(10, 0, 0, 0)));
		}

        /// <summary>
        /// State and image are updated before OnChecked runs, so handlers read the new value from
        /// both the argument and Check.
        /// </summary>
        private void ButtonClicked(object sender, EventArgs e)
        {
            _checked = !_checked;
            UpdateImage();
            if (OnChecked != null)
                OnChecked(this, _checked);
        }

        private void UpdateImage()
        {
            if (_checked)
                _button.ImageButton = _tickImage;
            else
                _button.ImageButton = null;
        }
	}
}
