/*
 * Lets the user set a date and time with on-screen plus and minus buttons rather than typing. A
 * single DateTime field holds the value. Each button handler changes it by a fixed step, refreshes
 * the date, hour, minute and AM/PM display through UpdateDisplayTimeControls, then raises
 * OnAnswerChanged. The layout is two InformationList children: one shows the question text, the
 * other holds a three-row grid whose buttons are also real child controls that their ControlCells
 * position. Answer exposes the value as a UTC string in a fixed format and accepts one back,
 * converting it to local time.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace MelbeMex.Transport.CE.Gui.Controls
{
    /// <summary>
    /// Question asking for a date and time.
    /// </summary>
    public class DateTimeQuestion : BaseControl
    {
        /// <summary>
        /// Centred header cell; Control_Resize takes it being null to mean construction has not
        /// reached this point.
        /// </summary>
        private TextCell _questionText;
        /// <summary>
        /// Holds the grid of buttons and displayed fields; Control_Resize gives it three times the
        /// question row's height.
        /// </summary>
        private InformationList _dateTimeList;
        private InformationList _questionTextList;
        /// <summary>
        /// Starts empty and is filled by UpdateDisplayTimeControls at the end of the constructor,
        /// as are the hour and minute texts.
        /// </summary>
        private TextCell _displayedDateText = null;
        private TextCell _displayedHourText = null;
        private TextCell _displayedMinuteText = null;
        private ControlCell _yearPlusButtonCell = null;
        private ControlCell _yearMinusButtonCell = null;
        private ControlCell _monthPlusButtonCell = null;
        private ControlCell _monthMinusButtonCell = null;
        private ControlCell _datePlusButtonCell = null;
        private ControlCell _dateMinusButtonCell = null;
        private ControlCell _hourPlusButtonCell = null;
        private ControlCell _hourMinusButtonCell = null;
        private ControlCell _minutePlusButtonCell = null;
        private ControlCell _minuteMinusButtonCell = null;
        /// <summary>
        /// Cell for the AM/PM toggle, which sits in the display row and shows the current
        /// designator as its own text.
        /// </summary>
        private ControlCell _amPmButtonCell = null;
        private PictureButton _yearPlusButton = null;
        private PictureButton _yearMinusButton = null;
        private PictureButton _monthPlusButton = null;
        private PictureButton _monthMinusButton = null;
        private PictureButton _datePlusButton = null;
        private PictureButton _dateMinusButton = null;
        private PictureButton _hourPlusButton = null;
        private PictureButton _hourMinusButton = null;
        private PictureButton _minutePlusButton = null;
        private PictureButton _minuteMinusButton = null;
        private PictureButton _amPmButton = null;
        /// <summary>
        /// The answer in local time; it starts at 06:00 today and is never set earlier than 06:00
        /// on the first day of 2012 by the constructor.
        /// </summary>
        private DateTime _timeAnswer;
        private int _textBoxHeight = 0;
        /// <summary>
        /// Raised after every plus, minus or AM/PM button change, but not by setting Answer.
        /// </summary>
        public event AnswerChanged OnAnswerChanged;
        private int _increment = 30;
        /// <summary>
        /// Used only by the Answer getter: 24-hour clock with seconds, year first.
        /// </summary>
        private string _dateTimeFormat = "yyyy-MM-dd HH:mm:ss";

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="questionText">Text to display at top</param>
        public DateTimeQuestion(string questionText)
        {
            // Hooked before any child exists, which is why Control_Resize checks _questionText for
            // null.
            this.Resize += new EventHandler(Control_Resize);
            _timeAnswer = DateTime.Today.AddHours(6);
            // If today's year is before 2012, the start value becomes 06:00 on the first day of
            // 2012 instead.
            if (_timeAnswer.Year < 2012)
            {
                _timeAnswer = new DateTime(2012, 1,1,6,0,0);
            }
            _textBoxHeight = Consts.Ints["PanelTextBoxHeight"];

            _questionTextList = new InformationList(1, false, false);
            Controls.Add(_questionTextList);

            _questionText = new TextCell(questionText, Consts.Fonts["CellHeader"], Consts.Brushes["CellHeader", "White"], Alignment.Centre);
            _questionTextList.SetList(new IInformationCell[] { _questionText });

            _dateTimeList = new InformationList(1, false, false);
            Controls.Add(_dateTimeList);

            // The row manager stacks three flow rows: plus buttons on top, then the date, hour and
            // minute texts with the AM/PM button, then minus buttons. Each column keeps one width
            // across all rows, so every button lines up with the field it changes.
            RowLayoutManager rowManager = new RowLayoutManager(Alignment.Centre);
            FlowLayoutManager topLayoutManager = new FlowLayoutManager(Alignment.Centre);
            FlowLayoutManager topManager = new FlowLayoutManager(Alignment.Top);
            FlowLayoutManager bottomManager = new FlowLayoutManager(Alignment.Bottom);

            // Top controls
            {
                // When the clock's year is before 2012, the date column is split into separate
                // day, month and year buttons; their widths 70 + 70 + 170 add up to the 310 used
                // by the single date button and by the date text below.
                if (DateTime.Now.Year < 2012)
                {
                    _datePlusButton = new PictureButtonColor(KeyCodesASCII.Left, PictureButtonColor.ButtonColor.Small, "+D", Consts.Ints["NumberPadSpecialTextSize"]);
                    _datePlusButton.Click += new EventHandler(DatePlusButton_Click);
                    _datePlusButtonCell = new ControlCell(_datePlusButton, Alignment.Right, Rectangle.Empty, 70, Consts.Ints["DateTimeQuestionButtonHeight"]);
                    _monthPlusButton = new PictureButtonColor(KeyCodesASCII.Left, PictureButtonColor.ButtonColor.Small, "+M", Consts.Ints["NumberPadSpecialTextSize"]);
                    _monthPlusButton.Click += new EventHandler(MonthPlusButton_Click);
                    _monthPlusButtonCell = new ControlCell(_monthPlusButton, Alignment.Centre, Rectangle.Empty, 70, Consts.Ints["DateTimeQuestionButtonHeight"]);
                    _yearPlusButton = new PictureButtonColor(KeyCodesASCII.Left, PictureButtonColor.ButtonColor.Small, "+Y", Consts.Ints["NumberPadSpecialTextSize"]);
                    _yearPlusButton.Click += new EventHandler(YearPlusButton_Click);
                    _yearPlusButtonCell = new ControlCell(_yearPlusButton, Alignment.Centre, Rectangle.Empty, 170, Consts.Ints["DateTimeQuestionButtonHeight"]);

                    // Each button is both a child control of the list, so it can be shown and
                    // clicked, and a ControlCell in the row, which sets the button's bounds when
                    // the row is drawn.
                    _dateTimeList.Controls.Add(_datePlusButton);
                    topManager.Add(_datePlusButtonCell);
                    _dateTimeList.Controls.Add(_monthPlusButton);
                    topManager.Add(_monthPlusButtonCell);
                    _dateTimeList.Controls.Add(_yearPlusButton);
                    topManager.Add(_yearPlusButtonCell);
                }
                else
                {
                    // Otherwise one button spans the whole 310-wide date column and steps by one
                    // day.
                    _datePlusButton = new PictureButtonColor(KeyCodesASCII.Left, PictureButtonColor.ButtonColor.Small, "+", Consts.Ints["NumberPadSpecialTextSize"]);
                    _datePlusButton.Click += new EventHandler(DatePlusButton_Click);
                    _datePlusButtonCell = new ControlCell(_datePlusButton, Alignment.Centre, Rectangle.Empty, 310, Consts.Ints["DateTimeQuestionButtonHeight"]);

                    _dateTimeList.Controls.Add(_datePlusButton);
                    topManager.Add(_datePlusButtonCell);
                }
                _hourPlusButton = new PictureButtonColor(KeyCodesASCII.Left, PictureButtonColor.ButtonColor.Small, "+", Consts.Ints["NumberPadSpecialTextSize"]);
                _hourPlusButton.Click += new EventHandler(HourPlusButton_Click);
                _hourPlusButtonCell = new ControlCell(_hourPlusButton, Alignment.Centre, Rectangle.Empty, 70, Consts.Ints["DateTimeQuestionButtonHeight"]);

                _minutePlusButton = new PictureButtonColor(KeyCodesASCII.Left, PictureButtonColor.ButtonColor.Small, "+", Consts.Ints["NumberPadSpecialTextSize"]);
                _minutePlusButton.Click += new EventHandler(MinutePlusButton_Click);
                _minutePlusButtonCell = new ControlCell(_minutePlusButton, Alignment.Centre, Rectangle.Empty, 70, Consts.Ints["DateTimeQuestionButtonHeight"]);
                _dateTimeList.Controls.Add(_hourPlusButton);
                topManager.Add(_hourPlusButtonCell);
                _dateTimeList.Controls.Add(_minutePlusButton);
                topManager.Add(_minutePlusButtonCell);
                // An empty 70-wide spacer fills the AM/PM column, so the plus row lines up with
                // the display row.
                topManager.Add(new MarginedCell(Alignment.Centre, Rectangle.Empty, 70, 10));
                rowManager.Add(topManager);

                _displayedDateText = new TextCell(string.Empty, Consts.Fonts["CellHeader"], Consts.Brushes["CellHeader", "White"], Alignment.Centre, Rectangle.Empty, 310, Consts.Ints["DateTimeQuestionButtonHeight"]);
                _displayedHourText = new TextCell(string.Empty, Consts.Fonts["CellHeader"], Consts.Brushes["CellHeader", "White"], Alignment.Centre, Rectangle.Empty, 70, Consts.Ints["DateTimeQuestionButtonHeight"]);
                _displayedMinuteText = new TextCell(string.Empty, Consts.Fonts["CellHeader"], Consts.Brushes["CellHeader", "White"], Alignment.Centre, Rectangle.Empty, 70, Consts.Ints["DateTimeQuestionButtonHeight"]);
                // Its text starts empty; UpdateDisplayTimeControls writes the AM or PM designator
                // into it.
                _amPmButton = new PictureButtonColor(KeyCodesASCII.Left, PictureButtonColor.ButtonColor.Small, "", Consts.Ints["NumberPadSpecialTextSize"]);
                _amPmButton.Click += new EventHandler(AmPmButton_Click);
                _amPmButtonCell = new ControlCell(_amPmButton, Alignment.Centre, Rectangle.Empty, 70, Consts.Ints["DateTimeQuestionButtonHeight"]);

                topLayoutManager.Add(_displayedDateText);
                topLayoutManager.Add(_displayedHourText);
                topLayoutManager.Add(_displayedMinuteText);
                topLayoutManager.Add(_amPmButtonCell);
                _dateTimeList.Controls.Add(_amPmButton);
                rowManager.Add(topLayoutManager);

                // Bottom controls
                if (DateTime.Now.Year < 2012)
                {
                    _dateMinusButton = new PictureButtonColor(KeyCodesASCII.Left, PictureButtonColor.ButtonColor.Small, "-D", Consts.Ints["NumberPadSpecialTextSize"]);
                    _dateMinusButton.Click += new EventHandler(DateMinusButton_Click);
                    _dateMinusButtonCell = new ControlCell(_dateMinusButton, Alignment.Right, Rectangle.Empty, 70, Consts.Ints["DateTimeQuestionButtonHeight"]);
                    _monthMinusButton = new PictureButtonColor(KeyCodesASCII.Left, PictureButtonColor.ButtonColor.Small, "-M", Consts.Ints["NumberPadSpecialTextSize"]);
                    _monthMinusButton.Click += new EventHandler(MonthMinusButton_Click);
                    _monthMinusButtonCell = new ControlCell(_monthMinusButton, Alignment.Centre, Rectangle.Empty, 70, Consts.Ints["DateTimeQuestionButtonHeight"]);
                    _yearMinusButton = new PictureButtonColor(KeyCodesASCII.Left, PictureButtonColor.ButtonColor.Small, "-Y", Consts.Ints["NumberPadSpecialTextSize"]);
                    _yearMinusButton.Click += new EventHandler(YearMinusButton_Click);
                    _yearMinusButtonCell = new ControlCell(_yearMinusButton, Alignment.Centre, Rectangle.Empty, 170, Consts.Ints["DateTimeQuestionButtonHeight"]);

                    _dateTimeList.Controls.Add(_dateMinusButton);
                    bottomManager.Add(_dateMinusButtonCell);
                    _dateTimeList.Controls.Add(_monthMinusButton);
                    bottomManager.Add(_monthMinusButtonCell);
                    _dateTimeList.Controls.Add(_yearMinusButton);
                    bottomManager.Add(_yearMinusButtonCell);
                }
                else
                {
                    _dateMinusButton = new PictureButtonColor(KeyCodesASCII.Left, PictureButtonColor.ButtonColor.Small, "-", Consts.Ints["NumberPadSpecialTextSize"]);
                    _dateMinusButton.Click += new EventHandler(DateMinusButton_Click);
                    _dateMinusButtonCell = new ControlCell(_dateMinusButton, Alignment.Centre, Rectangle.Empty, 310, Consts.Ints["DateTimeQuestionButtonHeight"]);

                    _dateTimeList.Controls.Add(_dateMinusButton);
                    bottomManager.Add(_dateMinusButtonCell);
                }
                _hourMinusButton = new PictureButtonColor(KeyCodesASCII.Left, PictureButtonColor.ButtonColor.Small, "-", Consts.Ints["NumberPadSpecialTextSize"]);
                _hourMinusButton.Click += new EventHandler(HourMinusButton_Click);
                _hourMinusButtonCell = new ControlCell(_hourMinusButton, Alignment.Centre, Rectangle.Empty, 70, Consts.Ints["DateTimeQuestionButtonHeight"]);

                _minuteMinusButton = new PictureButtonColor(KeyCodesASCII.Left, PictureButtonColor.ButtonColor.Small, "-", Consts.Ints["NumberPadSpecialTextSize"]);
                _minuteMinusButton.Click += new EventHandler(MinuteMinusButton_Click);
                _minuteMinusButtonCell = new ControlCell(_minuteMinusButton, Alignment.Centre, Rectangle.Empty, 70, Consts.Ints["DateTimeQuestionButtonHeight"]);
                _dateTimeList.Controls.Add(_hourMinusButton);
                bottomManager.Add(_hourMinusButtonCell);
                _dateTimeList.Controls.Add(_minuteMinusButton);
                bottomManager.Add(_minuteMinusButtonCell);
                // The same spacer as on the top row, under the AM/PM button.
                bottomManager.Add(new MarginedCell(Alignment.Centre, Rectangle.Empty, 70, 10));
                rowManager.Add(bottomManager);
                _dateTimeList.SetList(new IInformationCell[] { rowManager });
            }
            // Fills the empty text cells and the AM/PM label from the starting value.
            UpdateDisplayTimeControls();
        }

        private void DateMinusButton_Click(object sender, EventArgs e)
        {
            try
            {
                // AddDays throws ArgumentOutOfRangeException if the result would leave DateTime's
                // range; the catch keeps the old value, and the display refresh and the event
                // still run.
                _timeAnswer = _timeAnswer.AddDays(-1);
            }
            catch { }
            UpdateDisplayTimeControls();
            if (OnAnswerChanged != null)
                OnAnswerChanged(this);
        }

        private void HourMinusButton_Click(object sender, EventArgs e)
        {
            try
            {
                // Crosses day boundaries: 00:30 becomes 23:30 on the previous day, and the date
                // text changes with it.
                _timeAnswer = _timeAnswer.AddHours(-1);
            }
            catch { }

            UpdateDisplayTimeControls();
            if (OnAnswerChanged != null)
                OnAnswerChanged(this);
        }

        private void MinuteMinusButton_Click(object sender, EventArgs e)
        {
            try
            {
                // Steps back by one minute; 10:00 becomes 09:59, so the hour display changes too.
                _timeAnswer = _timeAnswer.AddMinutes(-1);
            }
            catch { }
            UpdateDisplayTimeControls();
            if (OnAnswerChanged != null)
                OnAnswerChanged(this);
        }

        private void DatePlusButton_Click(object sender, EventArgs e)
        {
            try
            {
                _timeAnswer = _timeAnswer.AddDays(1);
            }
            catch { }
            UpdateDisplayTimeControls();
            if (OnAnswerChanged != null)
                OnAnswerChanged(this);
        }

        private void MonthPlusButton_Click(object sender, EventArgs e)
        {
            try
            {
                // AddMonths clamps the day to the target month's length, so 31 January becomes the
                // last day of February.
                _timeAnswer = _timeAnswer.AddMonths(1);
            }
            catch { }
            UpdateDisplayTimeControls();
            if (OnAnswerChanged != null)
                OnAnswerChanged(this);
        }

        private void YearPlusButton_Click(object sender, EventArgs e)
        {
            try
            {
                // AddYears from 29 February in a leap year lands on 28 February.
                _timeAnswer = _timeAnswer.AddYears(1);
            }
            catch { }
            UpdateDisplayTimeControls();
            if (OnAnswerChanged != null)
                OnAnswerChanged(this);
        }

        private void MonthMinusButton_Click(object sender, EventArgs e)
        {
            try
            {
                _timeAnswer = _timeAnswer.AddMonths(-1);
            }
            catch { }
            UpdateDisplayTimeControls();
            if (OnAnswerChanged != null)
                OnAnswerChanged(this);
        }

        private void YearMinusButton_Click(object sender, EventArgs e)
        {
            try
            {
                _timeAnswer = _timeAnswer.AddYears(-1);
            }
            catch { }
            UpdateDisplayTimeControls();
            if (OnAnswerChanged != null)
                OnAnswerChanged(this);
        }

        private void HourPlusButton_Click(object sender, EventArgs e)
        {
            _timeAnswer = _timeAnswer.AddHours(1);
            UpdateDisplayTimeControls();
            if (OnAnswerChanged != null)
                OnAnswerChanged(this);
        }

        private void MinutePlusButton_Click(object sender, EventArgs e)
        {
            // Steps forward one minute; 23:59 rolls over to 00:00 of the next day.
            _timeAnswer = _timeAnswer.AddMinutes(1);
            UpdateDisplayTimeControls();
            if (OnAnswerChanged != null)
                OnAnswerChanged(this);
        }

        private void AmPmButton_Click(object sender, EventArgs e)
        {
            // Moves the time 12 hours within the same day: 14:30 becomes 02:30 and 09:00 becomes
            // 21:00, so the date never changes.
            if (_timeAnswer.Hour >= 12)
            {
                _timeAnswer = _timeAnswer.AddHours(-12);
            }
            else
            {
                _timeAnswer = _timeAnswer.AddHours(12);
            }
            UpdateDisplayTimeControls();
            if (OnAnswerChanged != null)
                OnAnswerChanged(this);
        }

        public string QuestionText
        {
            get { return _questionText.Text; }
            set { _questionText.Text = value; }
        }

        public string Answer
        {
            // Converts to UTC before formatting, so on a device whose local time is ahead of UTC
            // the string shows an earlier clock time than the display.
            get { return _timeAnswer.ToUniversalTime().ToString( _dateTimeFormat ); }
            set
            {
                // Null, empty, or a string Convert.ToDateTime cannot parse all reset the value to
                // midnight today rather than throwing.
                if (!string.IsNullOrEmpty(value))
                {
                    try
                    {
                        // ToLocalTime treats a parsed value with no offset as UTC, so a string
                        // produced by the getter converts back to the same local time.
                        _timeAnswer = Convert.ToDateTime(value).ToLocalTime();
                    }
                    catch (Exception)
                    {
                        _timeAnswer = DateTime.Today;
                    }
                }
                else
                {
                    _timeAnswer = DateTime.Today;
                }
                // Refreshes the display only; OnAnswerChanged is not raised here.
                UpdateDisplayTimeControls();
            }
        }

        [DefaultValue(30)]
        public int Increment
        {
            get { return _increment; }
            // Zero or negative values are replaced by the default 30.
            set { _increment = value <= 0 ? 30 : value; }
        }

        private void Control_Resize(object sender, EventArgs e)
        {
            if (_questionText == null)
                return;
            // Example: a question height of 40 puts the question list at 0 to 40 and the date-time
            // list at 40 to 160, both at the full client width.
            int height = Consts.Ints["QuestionsTextHeight"];
            Rectangle rect = ClientRectangle;
            rect.Height = height;
            _questionTextList.Bounds = rect;
            rect = ClientRectangle;
            rect.Y = rect.Top + height;
            rect.Height = height * 3;
            _dateTimeList.Bounds = rect;
        }

        /// <summary>
        /// Empty override: the control paints nothing itself, and the child lists draw everything.
        /// </summary>
        protected override void RenderForeground(PaintEventArgs e)
        {
        }


        private void UpdateDisplayTimeControls()
        {
            // Abbreviated day name, then day, month and four-digit year separated by slashes.
            _displayedDateText.Text = _timeAnswer.ToString("ddd dd/MM/yyyy");
            // " h:" is the 12-hour hour without a leading zero followed by a colon, so 14:05 shows
            // as " 2:" and the AM/PM button carries which half of the day it is.
            _displayedHourText.Text = _timeAnswer.ToString(" h:");
            _displayedMinuteText.Text = _timeAnswer.ToString("mm");
            // "tt" gives the current culture's AM or PM designator.
            _amPmButton.TextObject = _timeAnswer.ToString("tt");
        }

        /// <summary>
        /// The control passes itself, so a listener can read Answer.
        /// </summary>
        public delegate void AnswerChanged(DateTimeQuestion question);
    }
}
