/*
 * Builds a numeric answer field: a one-column list showing the question, optionally under a
 * horizontal line, then a multiline text box for the answer, then a keypad panel that is given
 * that text box, with its decimal point button switched on. All layout happens in Control_Resize,
 * which stacks the three from top to bottom. On its first run it replaces any height passed as -1
 * with a value from Consts.Ints. Every change to the text box, typed or set through Answer, is
 * reported through OnAnswerChanged. The remaining properties pass through to the text box or the
 * keypad.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MelbeMex.Transport.CE.Gui.Controls
{
	public class NumericQuestion : BaseControl
	{
		private TextCell _questionText;
		private TextBox _textAnswer;
		private StringNumberPanel _numberKeyboard;

		private InformationList _questionTextList;
		private int _questionTextHeight;
		private int _answerTextHeight;

		#region Constructors
		public NumericQuestion(string questionText, bool horizontalLine)
			: this(questionText, horizontalLine, -1, -1)
		{ }

		/// <summary>
		/// A height of -1 for either argument means the value is read from Consts.Ints on the first
		/// resize and then kept in the field.
		/// </summary>
		public NumericQuestion(string questionText, bool horizontalLine, int questionTextHeight, int answerTextHeight)
		{
			this.Resize += new EventHandler(Control_Resize);
			this._questionTextHeight = questionTextHeight;
			this._answerTextHeight = answerTextHeight;

			this._questionTextList = new InformationList(1, false, false);

			if (horizontalLine)
			{ 
				this._questionTextList.SetHeader(new IInformationCell[]{
					 new HorizontalLineCell(5),
				});
			}

			this.Controls.Add(this._questionTextList);

			this._questionText = new TextCell(questionText, Consts.Fonts["CellHeader"], Consts.Brushes["CellHeader","White"], Alignment.Centre);
			this._questionTextList.SetList(new IInformationCell[]{this._questionText});
			this._textAnswer = new TextBox();
			this._textAnswer.Multiline = true;
			this._textAnswer.TextChanged += new EventHandler(AnswerTextChanged);
			this.Controls.Add(this._textAnswer);
			this._numberKeyboard = new StringNumberPanel(this._textAnswer, string.Empty, -1, 0, 670, false);
			this._numberKeyboard.UseDecimalPointButton = true;

			this._textAnswer.Font = Consts.Fonts["InputTextBox", "Arial;24"];
			this.Controls.Add(this._numberKeyboard);
		}
		#endregion

		#region Screen events
		private void Control_Resize(object sender, EventArgs e)
		{
			// Skips layout until the constructor has created the question cell.
			if (this._questionText == null)
			{
				return;
			}
			if (this._questionTextHeight == -1)
			{ 
				this._questionTextHeight = Consts.Ints["QuestionsTextHeight"];
			}

			Rectangle bounds = this.ClientRectangle;
			bounds.Height = this._questionTextHeight;

			this._questionTextList.Bounds = bounds;

			this._textAnswer.Left = 10;
			this._textAnswer.Top = bounds.Bottom;

			if (this._answerTextHeight == -1)
			{ 
				this._answerTextHeight = Consts.Ints["PanelTextBoxHeight"];
			}
			this._textAnswer.Height = this._answerTextHeight;

			// make slightly smaller to allow a blank line
			Rectangle numberButtonBounds = this.ClientRectangle;
			// The keypad starts 10 pixels below the answer box and fills to the bottom, in a fixed
			// column 350 wide at x 170. With a question height of 60, an answer height of 40 and a
			// client height of 400, it gets Y 110 and height 290.
			numberButtonBounds.Y = bounds.Bottom + this._answerTextHeight + 10;
			numberButtonBounds.Height = this.ClientRectangle.Bottom - numberButtonBounds.Y;
			numberButtonBounds.X = 170;
			numberButtonBounds.Width = 350;
			this._numberKeyboard.Bounds = numberButtonBounds;
			this._textAnswer.TextAlign = HorizontalAlignment.Left;
		}

		protected override void RenderForeground(PaintEventArgs e)
		{
		}
		#endregion

		#region Answer events
		public delegate void AnswerChanged(NumericQuestion question);
		public event AnswerChanged OnAnswerChanged;

		private void AnswerTextChanged(object sender, EventArgs e)
		{
			if (this.OnAnswerChanged != null)
			{
				this.OnAnswerChanged(this);
			}
		}
		#endregion

		#region Public properties
		public string QuestionText
		{
			get
			{
				return this._questionText.Text;
			}
			set
			{
				this._questionText.Text = value;
			}
		}

		public string Answer
		{
			get
			{
				return this._textAnswer.Text;
			}
			set
			{
				this._textAnswer.Text = value;
				// Moving the caret to the end lets further input append to the new value.
				this._textAnswer.SelectionStart = value.Length;
			}
		}

		public bool UseDecimalPoint
		{
			get
			{
				return this._numberKeyboard.UseDecimalPointButton;
			}
			set
			{
				this._numberKeyboard.UseDecimalPointButton = value;
			}
		}
				
		public int MaxLength
		{
			get
			{
				return this._textAnswer.MaxLength;
			}
			set
			{
				// Writes only on a change, so assigning the current value leaves the text box
				// untouched.
				if (this._textAnswer.MaxLength != value)
				{ 
					this._textAnswer.MaxLength = value;
				}
			}
		}

		public int Digits
		{
			get
			{
				return this._numberKeyboard.Digits;
			}
			set
			{
				if (this._numberKeyboard.Digits != value)
				{
					this._numberKeyboard.Digits = value;
				}
			}
		}

		public int DecimalPlaces
		{
			get
			{
				return this._numberKeyboard.DecimalPlaces;
			}
			set
			{
				if (this._numberKeyboard.DecimalPlaces != value)
				{
					this._numberKeyboard.DecimalPlaces = value;
				}
			}
		}
		#endregion
	}
}
