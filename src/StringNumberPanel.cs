using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using log4net;

namespace MelbeMex.Transport.CE.Gui
{
	/// <summary>
	/// On-screen number pad: digits 0-9, Delete, an optional decimal point and the OK button the
	/// screen supplies. Keys go to a MaskedNumberEdit through PressKey, or are typed into a plain
	/// TextBox at the caret within Digits integer and DecimalPlaces decimal places (a limit of 0
	/// or less means none).
	/// </summary>
	/// <remarks>
	/// The constructor's enableKeyPad gives the digit keys the hardware digit keys as accelerators;
	/// the EnableKeyPad property enables or disables every key, OK included.
	/// </remarks>
	public class StringNumberPanel : BaseControl
	{
		private static readonly ILog _log = LogManager.GetLogger(typeof(StringNumberPanel));

		private const int COLUMNS = 4;
		private const int ROWS = 4;

		/// <summary>
		/// Digit grid; '.' is the decimal point, ' ' an empty cell. Delete and OK take the fourth
		/// column.
		/// </summary>
		private static readonly string[] _layout = { "123", "456", "789", ".0 " };

		private Control _inputControl;
		private MaskedNumberEdit _maskedInput;
		private int _digits;
		private int _decimalPlaces;
		private bool _enableKeyPad = true;
		private bool _useDecimalPointButton;

		private List<PictureButton> _keys = new List<PictureButton>();
		private PictureButton _deleteButton;
		private PictureButton _decimalPointButton;
		private PictureButtonColor _okButton;

		public StringNumberPanel(Control inputControl, string text, int digits, int decimalPlaces, int width, bool enableKeyPad)
		{
			_inputControl = inputControl;
			_maskedInput = inputControl as MaskedNumberEdit;
			_digits = digits;
			_decimalPlaces = decimalPlaces;
			_inputControl.Width = width;
			Text = text;
			BackColor = Color.Black;

			PictureButtonColor.ButtonColor color = PictureButtonColor.ButtonColor.White;
			for (char c = '0'; c <= '9'; c++)
			{
				KeyCodesASCII key = enableKeyPad ? (KeyCodesASCII)c : KeyCodesASCII.None;
				PictureButton button = new PictureButtonColor(key, color, c.ToString(), Consts.Ints["NumberTextSize"]);
				button.Index = c - '0';
				button.Click += new EventHandler(Number_Click);
				AddKey(button);
			}

			_decimalPointButton = new PictureButtonColor(KeyCodesASCII.None, color, ".", Consts.Ints["NumberTextSize"]);
			_decimalPointButton.Click += new EventHandler(DecimalPoint_Click);
			_decimalPointButton.Visible = false;
			AddKey(_decimalPointButton);

			_deleteButton = new PictureButtonColor(KeyCodesASCII.None, color, "Delete", Consts.Ints["NumberPadSpecialTextSize"]);
			_deleteButton.Click += new EventHandler(Delete_Click);
			AddKey(_deleteButton);

			Resize += new EventHandler(StringNumberPanel_Resize);
		}

		#region Properties
		/// <summary>
		/// The screen's OK button, placed in the fourth column under Delete.
		/// </summary>
		public PictureButtonColor OkButton
		{
			get { return _okButton; }
			set
			{
				if (_okButton != null)
				{
					Controls.Remove(_okButton);
				}
				_okButton = value;
				if (_okButton != null)
				{
					_okButton.BackColor = BackColor;
					_okButton.Enabled = _enableKeyPad;
					Controls.Add(_okButton);
				}
				LayoutKeys();
			}
		}

		public bool EnableKeyPad
		{
			get { return _enableKeyPad; }
			set
			{
				_enableKeyPad = value;
				foreach (PictureButton button in _keys)
				{
					button.Enabled = value;
					button.SafeInvalidate();
				}
				if (_okButton != null)
				{
					_okButton.Enabled = value;
					_okButton.SafeInvalidate();
				}
			}
		}

		public bool UseDecimalPointButton
		{
			get { return _useDecimalPointButton; }
			set
			{
				_useDecimalPointButton = value;
				_decimalPointButton.Visible = value;
			}
		}

		public int Digits
		{
			get { return _digits; }
			set { _digits = value; }
		}

		public int DecimalPlaces
		{
			get { return _decimalPlaces; }
			set { _decimalPlaces = value; }
		}
		#endregion

		/// <summary>
		/// Keys now go to this edit box, whose digits and decimal places the panel takes on.
		/// </summary>
		public void SetInputTextBox(MaskedNumberEdit input)
		{
			_inputControl = input;
			_maskedInput = input;
			_digits = input.Digits;
			_decimalPlaces = input.DecimalPlaces;
		}

		/// <summary>
		/// Width of an edit box showing that many digits (plus point and decimals) in a font of
		/// fontSize points, with one character to spare.
		/// </summary>
		public static int GetWidthForDigits(int digits, int decimalPlaces, float fontSize)
		{
			int characters = digits + (decimalPlaces > 0 ? decimalPlaces + 1 : 0) + 1;
			return (int)(characters * fontSize);
		}

		#region Layout
		private void AddKey(PictureButton button)
		{
			button.BackColor = BackColor;
			_keys.Add(button);
			Controls.Add(button);
		}

		private void StringNumberPanel_Resize(object sender, EventArgs e)
		{
			LayoutKeys();
		}

		/// <summary>
		/// A grid of four columns and four rows centred in the panel, each key centred in its
		/// cell; OK is centred in the fourth column below Delete.
		/// </summary>
		private void LayoutKeys()
		{
			int cellWidth = 0;
			foreach (PictureButton button in _keys)
			{
				cellWidth = Math.Max(cellWidth, button.Width + 4);
			}
			if (cellWidth * COLUMNS > Width)
			{
				cellWidth = Width / COLUMNS;
			}
			int cellHeight = Height / ROWS;
			int left = (Width - cellWidth * COLUMNS) / 2;

			for (int row = 0; row < _layout.Length; row++)
			{
				for (int column = 0; column < _layout[row].Length; column++)
				{
					char c = _layout[row][column];
					PictureButton button = null;
					if (c >= '0' && c <= '9')
					{
						button = _keys[c - '0'];
					}
					else if (c == '.')
					{
						button = _decimalPointButton;
					}
					if (button != null)
					{
						PlaceInCell(button, left + column * cellWidth, row * cellHeight, cellWidth, cellHeight);
					}
				}
			}
			PlaceInCell(_deleteButton, left + 3 * cellWidth, 0, cellWidth, cellHeight);
			if (_okButton != null)
			{
				PlaceInCell(_okButton, left + 3 * cellWidth, cellHeight, cellWidth, cellHeight * 3);
			}
		}

		private static void PlaceInCell(Control button, int x, int y, int width, int height)
		{
			button.Location = new Point(x + (width - button.Width) / 2, y + (height - button.Height) / 2);
		}

		protected override void RenderForeground(PaintEventArgs e)
		{
		}
		#endregion

		#region Key presses
		private void Number_Click(object sender, EventArgs e)
		{
			TypeKey((char)('0' + ((PictureButton)sender).Index));
		}

		private void DecimalPoint_Click(object sender, EventArgs e)
		{
			TypeKey('.');
		}

		private void Delete_Click(object sender, EventArgs e)
		{
			if (_maskedInput != null)
			{
				_maskedInput.PressKey((char)VirtualKeys.Back);
				return;
			}
			StringTextPanel.Delete(_inputControl);
		}

		private void TypeKey(char key)
		{
			if (_maskedInput != null)
			{
				_maskedInput.PressKey(key);
				return;
			}
			StringTextPanel.TypeChar(_inputControl, key, WithinLimits);
		}

		private bool WithinLimits(string text)
		{
			string[] parts = text.Split('.');
			if (parts.Length > 2)
			{
				return false;
			}
			if (_digits > 0 && parts[0].Length > _digits)
			{
				return false;
			}
			return parts.Length == 1 || _decimalPlaces <= 0 || parts[1].Length <= _decimalPlaces;
		}
		#endregion
	}
}
