/*
 * Provides an on-screen keypad that edits an externally supplied TextBox with digits, ':', '/',
 * space and Delete. Buttons are built from the _layout strings on the first resize and only
 * repositioned on later ones. Each key inserts or deletes at the TextBox caret. The TextBox's own
 * TextChanged is forwarded as StringChanged, and StringEntered is raised only through
 * RaiseStringEntered.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using log4net;

namespace MelbeMex.Transport.CE.Gui.Controls
{
	public class TimePanel : BaseControl
	{
		public event StringEvent StringEntered;
		public event StringEvent StringChanged;

        /// <summary>
        /// Each string is one row and each character one key: digits are number keys, '*' is
        /// Delete, ':' is colon, 's' is slash and ' ' is Space.
        /// </summary>
        private string[] _layout = new[]
            {
                "123"
                ,"456"
                ,"789 "
                ,"*0:s"
            };

		protected TextBox _inputTextBox;
		/// <summary>
		/// Holds one entry per layout character in row order, so the resize loop can find each
		/// button by counting characters.
		/// </summary>
		private List<PictureButton> _buttons = new List<PictureButton>();
		private bool _keyPadEnabled = true;
		private int _textBoxWidth;
		private bool _padLeft;
		private bool _largeButtons;

		protected override void RenderForeground(PaintEventArgs eventArgs)
		{
		}

		public TimePanel(TextBox inputTextBox, int textBoxWidth, bool largeButtons)
		{
			_inputTextBox = inputTextBox;
			_textBoxWidth = textBoxWidth;
			_largeButtons = largeButtons;

			_inputTextBox.TextChanged += new EventHandler(_inputTextBox_TextChanged);
			BackColor = Color.Black;
			Resize += new EventHandler(TimePanel_Resize);
		}

		private void _inputTextBox_TextChanged(object sender, EventArgs e)
		{
			if (StringChanged != null)
				StringChanged(_inputTextBox.Text);
		}

		public bool PadLeft
		{
			set
			{
				_padLeft = value;
			}
		}

		/// <summary>
		/// Updates buttons that already exist; the stored value is applied to buttons created
		/// later.
		/// </summary>
		public bool EnableKeyPad
		{
			set
			{
				_keyPadEnabled = value;
				foreach (PictureButton button in _buttons)
				{
					button.Enabled = value;
					button.SafeInvalidate();
				}
			}
		}

		private void TimePanel_Resize(object sender, EventArgs e)
		{
			// The panel has no child controls until the keypad buttons are added below, so an
			// empty Controls collection marks the first resize.
			bool firstTime = Controls.Count == 0;

			if (_inputTextBox == null)
			{
				if (firstTime)
				{
					_inputTextBox.Font = Consts.Fonts["InputTextBox", @"Arial;24"];
					_inputTextBox.TextAlign = HorizontalAlignment.Left;
					_inputTextBox.Width = _textBoxWidth;
				}
				_inputTextBox.Bounds = new Rectangle((Width - _textBoxWidth) / 2, 10, _textBoxWidth, 30);
				_inputTextBox.Visible = true;
				_inputTextBox.Text = string.Empty;
				_inputTextBox.TextAlign = HorizontalAlignment.Center;
			}
			_inputTextBox.Width = _textBoxWidth;

			// EnableKeyPad set before the first resize is kept for the buttons made here.
			if (firstTime)
			{
				// Starts from an empty list so button indexes line up with layout positions.
				_buttons = new List<PictureButton>();

			}

			PictureButtonColor.ButtonColor color = PictureButtonColor.ButtonColor.White;

			if (_largeButtons)
				color = PictureButtonColor.ButtonColor.LargeWhite;

			int buttonIndex = 0;
			int yi = 0;
			foreach (string chars in _layout)
			{
				int xi = 0;
				foreach (Char c in chars)
				{
					// Each key is centred in an equal share of the row. Four-character rows split
					// the full width, e.g. Width 480 gives 120-pixel slots with centres at 60,
					// 180, 300 and 420.
					int x = (int)((xi + 0.5) * (Width / chars.Length));

					if (chars.Length == 3)
					{
						// Three-character rows use a fixed 350-pixel span instead, so with
						// 116-pixel slots the centres are 58, 174 and 290.
						x = (int)((xi + 0.5) * (350 / chars.Length));
					}

					// Rows divide the height equally; with 4 rows and Height 400 they start at 0,
					// 100, 200 and 300.
					int y = yi * Height / _layout.Length;
					PictureButton button = null;

					if (firstTime)
					{
						switch (c)
						{
							case '0':
							case '1':
							case '2':
							case '3':
							case '4':
							case '5':
							case '6':
							case '7':
							case '8':
							case '9':
								button = new PictureButtonColor((KeyCodesASCII)c, color, c.ToString(), Consts.Ints["NumberTextSize"]);
								// Index holds the digit's numeric value, e.g. '7' gives 7.
								button.Index = c - (int)'0';
								button.Click += new EventHandler(Number_Click);
								break;

                            case '*':
								button = new PictureButtonColor(KeyCodesASCII.Star, color, "Delete", Consts.Ints["NumberPadSpecialTextSize"]);
								button.Click += new EventHandler(Delete_Click);
								break;

                            case ':':
                                button = new PictureButtonColor(KeyCodesASCII.Star, color, ":", Consts.Ints["NumberPadSpecialTextSize"]);
                                button.Click += new EventHandler(Colon_Click);
                                break;

                            case 's':
                                button = new PictureButtonColor(KeyCodesASCII.Star, color, "/", Consts.Ints["NumberPadSpecialTextSize"]);
                                button.Click += new EventHandler(Slash_Click);
                                break;

                            case ' ':
                                button = new PictureButtonColor(KeyCodesASCII.Star, color, "Space", Consts.Ints["NumberPadSpecialTextSize"]);
                                button.Click += new EventHandler(Space_Click);
                                break;
						}

						// Added before the null check so list positions stay in step with
						// buttonIndex.
						_buttons.Add(button);

						if (button != null)
						{
							button.BackColor = BackColor;
							button.Enabled = _keyPadEnabled;
							Controls.Add(button);
						}
					}
					else
					{
						// Later resizes reuse the buttons in creation order.
						if (buttonIndex < _buttons.Count)
						{
							button = _buttons[buttonIndex];
						}
					}

					if (button != null)
					{
						// Converts the slot centre into the button's left edge.
						x -= button.Width / 2;
						button.Location = new Point(x, y);
					}

					buttonIndex++;
					xi++;
				}
				yi++;
			}
		}

		private void Number_Click(object sender, EventArgs e)
		{
			// Inserts the first character of the button's TextObject text.
			NumberPress(((PictureButton)sender).TextObject.ToString()[0]);
		}

		private void Delete_Click(object sender, EventArgs e)
		{
			DeletePress();
		}

        private void Colon_Click(object sender, EventArgs e)
        {
            NumberPress(':');
        }

        private void Slash_Click(object sender, EventArgs e)
        {
            NumberPress('/');
        }

        private void Space_Click(object sender, EventArgs e)
        {
            NumberPress(' ');
        }

		protected virtual void RaiseStringEntered()
		{
			try
			{
				// Exceptions thrown by handlers are swallowed by the empty catch.
				if (StringEntered != null)
					StringEntered(_inputTextBox.Text);
			}
			catch
			{
			}
		}

		private void NumberPress(char digit)
		{
			if (!_inputTextBox.Enabled)
			{
				return;
			}
			try
			{
				string text = _inputTextBox.Text;
				int pos = _inputTextBox.SelectionStart;
				// Replaces any selection with the character: "12:30" with the caret at 2 and
				// nothing selected becomes "125:30".
				text = text.Substring(0, pos) + digit + text.Substring(pos + _inputTextBox.SelectionLength);
				// Edits that would exceed MaxLength are dropped, and the text is left as it was.
				if (text.Length > _inputTextBox.MaxLength)
				{
					return;
				}
				_inputTextBox.Text = text;
				// The caret moves just past the inserted character, to 3 in the example.
				_inputTextBox.SelectionStart = pos + 1;
				_inputTextBox.ScrollToCaret();
			}
			catch
			{
			}
		}

		private void DeletePress()
		{
			if (!_inputTextBox.Enabled)
			{
				return;
			}
			try
			{
				string text = _inputTextBox.Text;
				int pos = _inputTextBox.SelectionStart;
				// A selection is removed on its own. Without one, the character before the caret
				// goes, so "12:30" with the caret at 3 becomes "1230" with the caret at 2.
				if (_inputTextBox.SelectionLength > 0)
				{
					text = text.Substring(0, pos) + text.Substring(pos + _inputTextBox.SelectionLength);
				}
				else if (text.Length > 0)
				{
					// With the caret at 0 this Substring call throws, and the empty catch leaves
					// the text as it was.
					text = text.Substring(0, pos - 1) + text.Substring(pos);
					pos--;
				}
				_inputTextBox.Text = text;
				_inputTextBox.SelectionStart = pos;
			}
			catch
			{
			}
		}

		public void Clear()
		{
			// When the box held text, this raises StringChanged through the TextChanged handler.
			_inputTextBox.Text = string.Empty;
		}
	}
}
