/*
 * Asks a question answered by a pair of Yes and No check boxes, storing the choice as a
 * three-state value exposed as "Y", "N" or an empty string. Clicks arrive through CheckBoxClicked,
 * which updates the state, re-syncs both boxes and raises OnAnswerChanged. The Answer setter
 * updates the state and boxes without raising the event. Control_Resize places the caption band at
 * the top and gives the rest to the list holding the boxes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using log4net;
using MelbeMex.Transport.Gui.Layout;

namespace MelbeMex.Transport.CE.Gui.Controls
{
	public class YesNoQuestion : BaseControl
	{
		public static readonly string YES_RESPONSE = "Y";
		public static readonly string NO_RESPONSE = "N";

		public delegate void AnswerChanged(YesNoQuestion question);

		#region Events
		public event AnswerChanged OnAnswerChanged;
		#endregion

		private enum YesNoAnswer
		{
			/// <summary>
			/// Zero, so a fresh or cleared question reports an empty Answer.
			/// </summary>
			NothingSelected = 0,
			Yes = 1,
			No = 2
		}

		#region Data
		private TextCell _questionText;
		private CheckBoxLayout _yesButton;
		private CheckBoxLayout _noButton;
		private InformationList _YesNoList;
		private InformationList _questionTextList;
		private YesNoAnswer _answer;
		#endregion

		#region Constructor
		public YesNoQuestion(string questionText, bool horizontalLine)
		{
			Resize += new EventHandler(Control_Resize);
			_answer = YesNoAnswer.NothingSelected;
			_questionTextList = new InformationList(1, false, false);

			if (horizontalLine)
			{
				_questionTextList.SetHeader(new IInformationCell[] { new HorizontalLineCell(5) });
			}
			Controls.Add(_questionTextList);

			_questionText = new TextCell(questionText,
				Consts.Fonts["CellHeader"], Consts.Brushes["CellHeader", "White"], Alignment.Centre);
			_questionTextList.SetList(new IInformationCell[] { _questionText });

			_YesNoList = new InformationList(1, false, false);
			Controls.Add(_YesNoList);

			RowLayoutManager rowManager = new RowLayoutManager(Alignment.Centre);
			FlowLayoutManager yesNoManager = new FlowLayoutManager(Alignment.Centre);
			rowManager.Add(yesNoManager);

			_yesButton = new CheckBoxLayout("Yes");
			// Each check box control becomes a child of the list, while the CheckBoxLayout itself
			// goes into the centred flow row that the list displays.
			_YesNoList.Controls.Add(_yesButton.CheckBoxControl);
			_yesButton.OnChecked += new CheckBoxLayout.BoxChecked(CheckBoxClicked);
			yesNoManager.Add(_yesButton);
			// An extra cell separates the Yes and No boxes in the row.
			yesNoManager.Add(new MarginedCell(Alignment.TopLeft, new Rectangle(), 150, -1));

			_noButton = new CheckBoxLayout("No");
			_YesNoList.Controls.Add(_noButton.CheckBoxControl);
			_noButton.OnChecked += new CheckBoxLayout.BoxChecked(CheckBoxClicked);
			yesNoManager.Add(_noButton);

			_YesNoList.SetList(new IInformationCell[] { rowManager });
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
			// The box list takes the remaining height: client height 300 with a 60-pixel caption
			// gives Y 60 and height 240.
			r2.Height -= questionTextHeight;
			_YesNoList.Bounds = r2;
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
			get
			{
				// Any state other than Yes or No maps to an empty string.
				switch (_answer)
				{
					case YesNoAnswer.Yes:
						return YES_RESPONSE;
					case YesNoAnswer.No:
						return NO_RESPONSE;
				}
				return string.Empty;
			}
			set
			{
				// Matching is exact and case-sensitive, so "y" or "Yes" clears the selection;
				// value must not be null.
				if (value.Equals(YES_RESPONSE))
				{
					_answer = YesNoAnswer.Yes;
				}
				else if (value.Equals(NO_RESPONSE))
				{
					_answer = YesNoAnswer.No;
				}
				else
				{
					_answer = YesNoAnswer.NothingSelected;
				}
				UpdateYesNoControls();
			}
		}
		#endregion

		protected override void RenderForeground(PaintEventArgs e)
		{
		}

		private void CheckBoxClicked(CheckBoxLayout checkBox, bool check)
		{
			if (check)
			{
				// The box is identified by its label, so any checked box not labelled "Yes" counts
				// as No.
				if (checkBox.CheckBoxLabel.Equals("Yes"))
				{
					_answer = YesNoAnswer.Yes;
				}
				else
				{
					_answer = YesNoAnswer.No;
				}
			}
			else
			{
				// Unchecking either box clears the answer rather than selecting the other.
				_answer = YesNoAnswer.NothingSelected;
			}

			UpdateYesNoControls();
			
			if (OnAnswerChanged != null)
				OnAnswerChanged(this);
		}

		/// <summary>
		/// Keeps the boxes mutually exclusive: checking Yes while No is checked leaves only Yes
		/// checked.
		/// </summary>
		private void UpdateYesNoControls()
		{
			switch (_answer)
			{
				case YesNoAnswer.NothingSelected:
					_noButton.Check = false;
					_yesButton.Check = false;
					break;
				case YesNoAnswer.Yes:
					_noButton.Check = false;
					_yesButton.Check = true;
					break;
				case YesNoAnswer.No:
					_noButton.Check = true;
					_yesButton.Check = false;
					break;
			}
		}
	}
}
