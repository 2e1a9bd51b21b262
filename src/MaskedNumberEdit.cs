using System;
using System.Windows.Forms;
using System.Collections.Generic;
using MelbeMex.Transport.CE.Gui;

namespace MelbeMex.Transport.CE.Gui
{
    /// <summary>
    /// Numeric entry box that shows a fixed mask of prompt characters and fills it from the right
    /// as digits are pressed, with a fixed number of decimal places.
    /// </summary>
    public class MaskedNumberEdit : TextBox
    {
        private string _mask;
        private char _promptChar = '_';

        private int _decimalPlaces;
        private int _digits;

        private List<char> _digitlist;

        public MaskedNumberEdit(int digits, int decimalPlaces)
        {
            this.HideSelection = true;
            this.TextAlign = HorizontalAlignment.Right;

            _digits = digits;
            _decimalPlaces = decimalPlaces;
            _digitlist = new List<char>();
            // The mask is built before any text is set, because the Text getter walks the mask
            // length and expects the box to already hold a string that long.
            BuildMask();
        }

        public int DecimalPlaces
        {
            get
            {
                return _decimalPlaces;
            }
            set
            {
                _decimalPlaces = value;
                BuildMask();
            }
        }

        public int Digits
        {
            get
            {
                return _digits;
            }
            set
            {
                _digits = value;
                BuildMask();
            }
        }


        /// <summary>
        /// Example: 3 digits and 2 decimal places give "___.__". With 0 decimal places no dot is
        /// added.
        /// </summary>
        private void BuildMask()
        {
            _mask = "";
            for (int i = 0; i < _digits; i++)
            {
                _mask += _promptChar;
            }
            if (_decimalPlaces > 0)
            {
                _mask += '.';

                for (int i = 0; i < _decimalPlaces; i++)
                {
                    _mask += _promptChar;
                }
            }
            base.Text = _mask;
        }


        new public string Text
        {
            get
            {
                bool hasDot = false;
                string str = "";
                // An empty box reads as an empty string rather than as zero, so Value would fail
                // to parse it.
                if (base.Text == null || base.Text.Length == 0)
                {
                    return str;
                }
                for (int i = 0; i < _mask.Length; i++)
                {
                    if (base.Text[i] == '.')
                    {
                        hasDot = true;
                        str += base.Text[i];
                    }
                    else if (base.Text[i] != _mask[i])
                    {
                        str += base.Text[i];
                    }
                    else
                    {
                        // An unfilled prompt in the last integer place reads as '0', so "__5"
                        // style gaps with nothing entered still give "0.xx" rather than ".xx".
                        if (i == _digits - 1)
                            str += '0';
                        else if (hasDot)
                            str += '0';
                    }
                }
                return str;
            }
            set
            {
                // Leading zeros are dropped from the key buffer, so setting "007.5" leaves only
                // the digits 7 and 5 for later key presses.
                this._digitlist.Clear();
                bool isFirstNonZeroDigit = true;
                foreach (char c in value)
                {
                    if (c >= '0' && c <= '9')
                    {
                        if (c != '0')
                            isFirstNonZeroDigit = false;

                        if (!isFirstNonZeroDigit)
                            _digitlist.Add(c);
                    }
                }
                SetText(value);
            }
        }

        public double Value
        {
            get
            {
                return double.Parse(this.Text);
            }
        }

        private void SetText(string value)
        {
            string[] parts = value.Split('.');
            string str = "";
            // Text with too many integer or decimal digits is ignored, and the box keeps its
            // previous contents.
            if (parts[0].Length > _digits)
            {
                return;
            }
            if (parts.Length == 2 && parts[1].Length > _decimalPlaces)
            {
                return;
            }
            for (int i = 0; i < _digits; i++)
            {
                if (i < _digits - parts[0].Length)
                    str += _promptChar;
                else
                    str += parts[0][i - (_digits - parts[0].Length)];

            }
            if (_decimalPlaces > 0)
            {
                str += '.';
                // Missing decimals are padded with zeros. Example: "4.5" with 2 places becomes
                // "__4.50".
                int diff = _decimalPlaces;
                if (parts.Length == 2)
                {
                    str += parts[1];
                    diff = _decimalPlaces - parts[1].Length;
                }
                for (int i = 0; i < diff; i++)
                {
                    str += '0';
                }
            }
            base.Text = str;
        }

        public void PressKey(char keychar)
        {
            if (keychar >= '0' && keychar <= '9')
            {
                // Once the buffer holds all the digits the mask can show, the oldest digit is
                // dropped, so typing keeps scrolling digits to the left.
                if (_digitlist.Count >= _digits + _decimalPlaces)
                {
                    _digitlist.RemoveAt(0);
                }
                _digitlist.Add(keychar);
            }
            else if (keychar == (char)VirtualKeys.Back)//Backspace
            {
                if (_digitlist.Count > 0)
                {
                    _digitlist.RemoveAt(_digitlist.Count - 1);
                }
            }
            string text = "";
            // With no more digits than decimal places, a leading "0." and zeros are added.
            // Example: 2 places and key "7" build "0.07".
            if (_digitlist.Count <= _decimalPlaces && _decimalPlaces > 0)
            {
                text = "0.";
                for (int i = 0; i < (_decimalPlaces - _digitlist.Count); i++)
                {
                    text += '0';
                }
            }
            for (int i = 0; i < _digitlist.Count; i++)
            {
                text += _digitlist[i];
                // The dot is placed so the last _decimalPlaces digits fall after it. Example: keys
                // 1,2,3 with 2 places build "1.23".
                if (_digitlist.Count - (i + 1) == _decimalPlaces)
                    text += '.';
            }

            SetText(text);
            // The caret is held at the end so the right-aligned fill always looks like it grows
            // from the right.
            this.Select(_mask.Length, 0);
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            // Ordinary key presses are marked handled, so typed characters never reach the text.
            // Input only arrives through PressKey.
            e.Handled = true;
            this.Select(_mask.Length, 0);
        }
    }
}
