using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace MelbeMex.Transport.CE.Gui
{
	/// <summary>
	/// On-screen keyboard typing into a text box at its caret: digits, letters, Space, Delete and,
	/// when UseShift is on, a one-shot Shift (letters are lower case otherwise). Without UseShift
	/// letters are typed in upper case.
	/// </summary>
	public class StringTextPanel : BaseControl
	{
		private const string SHIFT_TEXT = "Shift";
		private const string SPACE_TEXT = "Space";
		private const string DELETE_TEXT = "Delete";

		/// <summary>
		/// Key rows; the words are the special keys.
		/// </summary>
		private static readonly string[][] _layout =
		{
			new string[] { "1", "2", "3", "4", "5", "6", "7", "8", "9", "0" },
			new string[] { "Q", "W", "E", "R", "T", "Y", "U", "I", "O", "P" },
			new string[] { "A", "S", "D", "F", "G", "H", "J", "K", "L" },
			new string[] { "Z", "X", "C", "V", "B", "N", "M", DELETE_TEXT },
			new string[] { SHIFT_TEXT, SPACE_TEXT }
		};

		private Control _inputControl;
		private bool _useShift = true;
		private bool _shifted;
		private Dictionary<string, PictureButton> _keys = new Dictionary<string, PictureButton>();

		public StringTextPanel(Control inputControl, string text, int width, int height)
		{
			_inputControl = inputControl;
			_inputControl.Width = width;
			_inputControl.Height = height;
			Text = text;
			BackColor = Color.Black;

			foreach (string[] row in _layout)
			{
				foreach (string key in row)
				{
					int textSize = key.Length == 1 ? Consts.Ints["NumberTextSize"] : Consts.Ints["NumberPadSpecialTextSize"];
					PictureButton button = new PictureButtonColor(KeyCodesASCII.None, PictureButtonColor.ButtonColor.Small, key, textSize);
					button.BackColor = BackColor;
					button.Click += new EventHandler(Key_Click);
					_keys.Add(key, button);
					Controls.Add(button);
				}
			}
			Resize += new EventHandler(StringTextPanel_Resize);
		}

		/// <summary>
		/// Whether the Shift key is offered.
		/// </summary>
		public bool UseShift
		{
			get { return _useShift; }
			set
			{
				_useShift = value;
				_shifted = false;
				_keys[SHIFT_TEXT].Visible = value;
			}
		}

		#region Layout
		private void StringTextPanel_Resize(object sender, EventArgs e)
		{
			// Ten keys to the widest row; each row is centred and each key centred in its cell.
			int cellWidth = Width / 10;
			int cellHeight = Height / _layout.Length;
			for (int row = 0; row < _layout.Length; row++)
			{
				int left = (Width - cellWidth * _layout[row].Length) / 2;
				for (int column = 0; column < _layout[row].Length; column++)
				{
					PictureButton button = _keys[_layout[row][column]];
					// A key image larger than its cell is cut to the cell, so keys never overlap.
					button.Size = new Size(Math.Min(button.ImageUnpressed.Width, cellWidth - 2), Math.Min(button.ImageUnpressed.Height, cellHeight - 2));
					button.Location = new Point(left + column * cellWidth + (cellWidth - button.Width) / 2,
						row * cellHeight + (cellHeight - button.Height) / 2);
				}
			}
		}

		protected override void RenderForeground(PaintEventArgs e)
		{
		}
		#endregion

		#region Key presses
		private void Key_Click(object sender, EventArgs e)
		{
			string key = ((PictureButton)sender).TextObject.ToString();
			switch (key)
			{
				case SHIFT_TEXT:
					_shifted = !_shifted;
					break;
				case SPACE_TEXT:
					TypeChar(_inputControl, ' ', null);
					break;
				case DELETE_TEXT:
					Delete(_inputControl);
					break;
				default:
					char c = key[0];
					if (_useShift && !_shifted)
					{
						c = char.ToLower(c);
					}
					_shifted = false;
					TypeChar(_inputControl, c, null);
					break;
			}
		}

		/// <summary>
		/// Types c into a TextBox at its caret, over its selection, when the text that gives is within
		/// the box's MaxLength and the withinLimits check, if any (StringNumberPanel's).
		/// </summary>
		internal static void TypeChar(Control inputControl, char c, Predicate<string> withinLimits)
		{
			TextBox box = inputControl as TextBox;
			if (box == null || !box.Enabled)
			{
				return;
			}
			string text = box.Text;
			int pos = box.SelectionStart;
			text = text.Substring(0, pos) + c + text.Substring(pos + box.SelectionLength);
			if (text.Length > box.MaxLength || (withinLimits != null && !withinLimits(text)))
			{
				return;
			}
			box.Text = text;
			box.SelectionStart = pos + 1;
			box.ScrollToCaret();
		}

		/// <summary>
		/// Deletes a TextBox's selection, or the character before its caret.
		/// </summary>
		internal static void Delete(Control inputControl)
		{
			TextBox box = inputControl as TextBox;
			if (box == null || !box.Enabled)
			{
				return;
			}
			string text = box.Text;
			int pos = box.SelectionStart;
			if (box.SelectionLength > 0)
			{
				box.Text = text.Substring(0, pos) + text.Substring(pos + box.SelectionLength);
				box.SelectionStart = pos;
			}
			else if (pos > 0)
			{
				box.Text = text.Substring(0, pos - 1) + text.Substring(pos);
				box.SelectionStart = pos - 1;
			}
		}
		#endregion
	}
}
