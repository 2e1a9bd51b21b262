/*
 * Asks for a whole number, shown as text between a minus and a plus button under the question.
 * Each click moves the stored count by Increment, clamping at zero on the way down. It then
 * refreshes the displayed number and raises OnAnswerChanged. Answer reads and writes the count as
 * a string; setting it refreshes the display without raising the event. Layout is done in
 * Control_Resize, which centres the number row and places the buttons on either side of it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MelbeMex.Transport.CE.Gui.Controls
{
	public class QuantityQuestion : BaseControl
	{
		private TextCell _questionText;
		private InformationList _YesNoList;

		private InformationList _questionTextList;
		private TextCell _displayedTimeText;
		private PictureButton _plusButton;
		private PictureButton _minusButton;


		private int _quantity;
		private int _textBoxHeight;

		[System.ComponentModel.DefaultValue(1)]
		public int Increment
		{
			get
			{
				return _increment;
			}
			set
			{
				// Zero or negative values are replaced with 1, so each step is at least 1.
				_increment = value <= 0 ? 1 : value;
			} 
		}
		private int _increment = 1;

		#region Constructors
		public QuantityQuestion(string questionText)
		{
			this.Resize += new EventHandler(Control_Resize);
			this._quantity = 0;
			this._textBoxHeight = Consts.Ints["PanelTextBoxHeight"];

			this._questionTextList = new InformationList(1, false, false);

			this.Controls.Add(this._questionTextList);

			this._questionText = new TextCell(questionText, Consts.Fonts["CellHeader"], Consts.Brushes["CellHeader","White"], Alignment.Centre);
			this._questionTextList.SetList(new IInformationCell[]{this._questionText});

			this._YesNoList = new InformationList(1, false, false);
			this.Controls.Add(this._YesNoList);

			RowLayoutManager rowLayout = new RowLayoutManager(Alignment.Centre);
			FlowLayoutManager flowLayout = new FlowLayoutManager(Alignment.Centre);
			rowLayout.Add(flowLayout);

			this._minusButton = new PictureButtonColor(KeyCodesASCII.Left, PictureButtonColor.ButtonColor.White, "-", Consts.Ints["NumberPadSpecialTextSize"] );
			this._minusButton.Click += new EventHandler(MinusButton_Click);
			this.Controls.Add(this._minusButton);

			this._displayedTimeText = new TextCell(string.Empty, Consts.Fonts["CellHeader"], Consts.Brushes["CellHeader","White"], Alignment.Centre);
			flowLayout.Add(_displayedTimeText);

			this._plusButton = new PictureButtonColor(KeyCodesASCII.Left, PictureButtonColor.ButtonColor.White, "+", Consts.Ints["NumberPadSpecialTextSize"]);
			this._plusButton.Click += new EventHandler(PlusButton_Click);
			this.Controls.Add(this._plusButton);

			this._YesNoList.SetList(new IInformationCell[]{rowLayout});
		}
		#endregion

		#region Screen events
		private void MinusButton_Click(object sender, System.EventArgs e)
		{
			// Example: with Increment 5 and a count of 3, the count goes to -2 and is clamped to
			// 0.
			this._quantity -= this._increment;
			if (this._quantity < 0)
			{
				this._quantity = 0;
			}
			UpdateDisplayTimeControls();

			if (this.OnAnswerChanged != null)
			{
				this.OnAnswerChanged(this);
			}
		}

		private void PlusButton_Click(object sender, System.EventArgs e)
		{
			this._quantity +=  this._increment;
			UpdateDisplayTimeControls();

			if (this.OnAnswerChanged != null)
			{
				this.OnAnswerChanged(this);
			}
		}

		private void Control_Resize(object sender, EventArgs e)
		{
			if (this._questionText == null)
			{
				return;
			}
			int textHeight = Consts.Ints["QuestionsTextHeight"];

			Rectangle questionBounds = this.ClientRectangle;
			questionBounds.Height = textHeight;

			this._questionTextList.Bounds = questionBounds;

			Rectangle yesnoBounds = this.ClientRectangle;
			yesnoBounds.Y = questionBounds.Bottom;
			yesnoBounds.Height = textHeight;
			
			// The row is at most 250 wide and shrinks so both buttons plus 120 pixels of gaps
			// still fit. With a control 480 wide and buttons 60 wide it is min(250, 480 - 240) =
			// 240, centred at X 120.
			yesnoBounds.Width = System.Math.Min(250, this.Width - (this._plusButton.Width+this._minusButton.Width+120));
			yesnoBounds.X = (this.Width-yesnoBounds.Width)/2 ;

			this._YesNoList.Bounds = yesnoBounds;
			// The buttons sit 30 pixels outside each end of the row, level with its top.
			this._minusButton.Left = yesnoBounds.Left -30 - this._minusButton.Width;
			this._minusButton.Top = yesnoBounds.Top;
			this._plusButton.Left = yesnoBounds.Right + 30;
			this._plusButton.Top = yesnoBounds.Top;
		}

		protected override void RenderForeground(PaintEventArgs e)
		{
		}
		#endregion

		#region private methods
		private void UpdateDisplayTimeControls()
		{
			// Until Answer is set or a button is clicked, the number text stays empty even though
			// the count starts at 0.
			this._displayedTimeText.Text = this._quantity.ToString();
		}
		#endregion

		#region Public properties
		#region Answer events
		public delegate void AnswerChanged(QuantityQuestion question);
		public event AnswerChanged OnAnswerChanged;
		#endregion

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
				return this._quantity.ToString();
			}
			set
			{
				// Empty, null or unparsable input sets the count to 0; for example, "abc" makes
				// Convert.ToInt32 throw and the catch resets the count. A value such as "-4" is
				// kept as it is.
				if (!string.IsNullOrEmpty(value))
				{
					try
					{
						this._quantity = Convert.ToInt32(value);
					}
					catch (Exception)
					{
						this._quantity = 0;
					}
				}
				else
				{
					this._quantity = 0;
				}
				UpdateDisplayTimeControls();
			}
		}
		#endregion
	}
}
