/*
 * Lets the user pick a duration in whole minutes with minus and plus buttons placed around a text
 * cell that shows it as hours and minutes. _totalMinutes is the only answer state. The buttons
 * change it by Increment and raise OnAnswerChanged, while the Answer setter parses a string into
 * it without raising the event. Both paths call UpdateDisplayTimeControls to refresh the shown
 * text, which stays empty until one of them runs. Control_Resize places the caption, the centred
 * time row and the two buttons on either side of it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using log4net;
using MelbeMex.Transport.Gui.Layout;
using System.ComponentModel;

namespace MelbeMex.Transport.CE.Gui.Controls
{
	public class TimeLengthQuestion : BaseControl
	{
		public delegate void AnswerChanged(TimeLengthQuestion question);

		#region Events
		public event AnswerChanged OnAnswerChanged;
		#endregion

		#region Data
		private TextCell _questionText;
		private InformationList _YesNoList;
		private InformationList _questionTextList;

		TextCell _displayedTimeText;

		PictureButton _plusButton;
		PictureButton _minusButton;

		[DefaultValue(30)]
		public int Increment
		{
			get { return _increment; }
			// Zero or negative values fall back to 30, so each press moves the duration by at
			// least one minute.
			set { _increment = value <= 0 ? 30 : value; }
		} private int _increment = 30;

		int _totalMinutes;
		private int _textBoxHeight;
		#endregion

		#region Constructor
		public TimeLengthQuestion(string questionText)
		{
			Resize += new EventHandler(Control_Resize);
			_totalMinutes = 0;
			_textBoxHeight = Consts.Ints["PanelTextBoxHeight"];
			_questionTextList = new InformationList(1, false, false);
			Controls.Add(_questionTextList);

			_questionText = new TextCell(questionText,
				Consts.Fonts["CellHeader"], Consts.Brushes["CellHeader", "White"], Alignment.Centre);
			_questionTextList.SetList(new IInformationCell[] { _questionText });

			_YesNoList = new InformationList(1, false, false);
			Controls.Add(_YesNoList);

			RowLayoutManager rowManager = new RowLayoutManager(Alignment.Centre);
			FlowLayoutManager textFieldManager = new FlowLayoutManager(Alignment.Centre);
			rowManager.Add(textFieldManager);

			_minusButton = new PictureButtonColor(KeyCodesASCII.Left, PictureButtonColor.ButtonColor.White,
				"-", Consts.Ints["NumberPadSpecialTextSize"]);

			_minusButton.Click += new EventHandler(MinusButton_Click);
			this.Controls.Add(_minusButton);

			_displayedTimeText = new TextCell(string.Empty,
				Consts.Fonts["CellHeader"], Consts.Brushes["CellHeader", "White"], Alignment.Centre);
			textFieldManager.Add(_displayedTimeText);

			_plusButton = new PictureButtonColor(KeyCodesASCII.Left, PictureButtonColor.ButtonColor.White,
			 "+", Consts.Ints["NumberPadSpecialTextSize"]);

			_plusButton.Click += new EventHandler(PlusButton_Click);
			this.Controls.Add(_plusButton);

			_YesNoList.SetList(new IInformationCell[] { rowManager });
		}

		private void MinusButton_Click(object sender, EventArgs e)
		{
			// Never goes below zero: at 20 minutes with Increment 30, minus gives 0.
			_totalMinutes -= Increment;

			if (_totalMinutes < 0)
				_totalMinutes = 0;

			UpdateDisplayTimeControls();

			if (OnAnswerChanged != null)
				OnAnswerChanged(this);
		}

		private void PlusButton_Click(object sender, EventArgs e)
		{
			_totalMinutes += Increment;

			UpdateDisplayTimeControls();

			if (OnAnswerChanged != null)
				OnAnswerChanged(this);
		}
		#endregion

		#region Control Event Handlers
		private void Control_Resize(object sender, EventArgs e)
		{
			if (_questionText == null)
			{
				return;
			}
			int questionTextHeight = Consts.Ints["QuestionsTextHeight"];

			Rectangle r = ClientRectangle;
			r.Height = questionTextHeight;
			_questionTextList.Bounds = r;

			Rectangle r2 = ClientRectangle;
			r2.Y = r.Bottom;
			r2.Height = questionTextHeight;

			// The time row is at most 250 wide and leaves room for both buttons plus 120 pixels;
			// e.g. Width 800 with 100-wide buttons gives width 250 at X 275.
			r2.Width = Math.Min(250, Width - (_plusButton.Width + _minusButton.Width + 120));
			r2.X = (Width - r2.Width) / 2;
			_YesNoList.Bounds = r2;

            // Buttons sit 30 pixels outside the row on each side: in the example the minus
            // button's left edge is at 145 and the plus button's at 555.
            _minusButton.Left = r2.Left - 30 - _minusButton.Width;
            _minusButton.Top = r2.Top;

			_plusButton.Left = r2.Right + 30;
			_plusButton.Top = r2.Top;
		}
		#endregion

		#region Public Properties
		public string QuestionText
		{
			get { return _questionText.Text; }
			set { _questionText.Text = value; }
		}

		public string Answer
		{
			// Returns the raw minute count, e.g. "150", not the displayed text.
			get { return _totalMinutes.ToString(); }
			set 
			{
                // Null, empty or text that Convert.ToInt32 rejects all reset the duration to 0;
                // OnAnswerChanged is not raised here.
                if (string.IsNullOrEmpty(value))
                {
                    _totalMinutes = 0;
                }
                else
                {
                    try
                    {
                        _totalMinutes = Convert.ToInt32(value);
                    }
                    catch
                    {
                        _totalMinutes = 0;
                    }
                }
                UpdateDisplayTimeControls();
			}
		}

		#endregion

		protected override void RenderForeground(PaintEventArgs e)
		{
		}

		private void UpdateDisplayTimeControls()
		{
			// Splits minutes into hours and remainder, e.g. 150 shows as "2hr 30min".
			_displayedTimeText.Text = string.Format("{0}hr {1}min", _totalMinutes / 60, _totalMinutes % 60);
		}
	}
}
