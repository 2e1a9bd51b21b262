/*
 * Shows a question caption, a multiline answer TextBox and an on-screen keyboard panel bound to
 * that TextBox, and raises OnAnswerChanged on every text change. The constructor creates the
 * children and resolves the text box height from Consts at once, because the keyboard panel needs
 * it. The caption height is resolved later, on the first resize. Control_Resize stacks caption,
 * text box and keyboard from top to bottom.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using log4net;
using MelbeMex.Transport.Gui.Layout;

namespace MelbeMex.Transport.CE.Gui.Controls
{
	public class TextQuestion : BaseControl
	{
		public delegate void AnswerChanged(TextQuestion question);

		#region Events
		public event AnswerChanged OnAnswerChanged;
		#endregion

		#region Data
		private TextCell _questionText;
		private TextBox _textAnswer;
		private StringTextPanel _textKeyboard;
		private InformationList _questionTextList;
		private int _questionTextHeight;
		private int _textBoxHeight;
		#endregion

		#region Constructor
		public TextQuestion(string questionText, bool horizontalLine)
			: this(questionText, horizontalLine, -1, -1)
		{
		}

		public TextQuestion(string questionText, bool horizontalLine, int questionTextHeight)
			: this(questionText, horizontalLine, questionTextHeight, -1)
		{
		}

		public TextQuestion(string questionText, bool horizontalLine, int questionTextHeight, int textBoxHeight)
		{
			Resize += new EventHandler(Control_Resize);
			_questionTextHeight = questionTextHeight; // this can be -1
			_textBoxHeight = textBoxHeight; // this can be -1, so don't use directly.
			_questionTextList = new InformationList(1, false, false);

			if (horizontalLine)
			{
				_questionTextList.SetHeader(new IInformationCell[] { new HorizontalLineCell(5) });
			}
			Controls.Add(_questionTextList);

			_questionText = new TextCell(questionText,
				Consts.Fonts["CellHeader"], Consts.Brushes["CellHeader", "White"], Alignment.Centre);
			_questionTextList.SetList(new IInformationCell[] { _questionText });

			_textAnswer = new TextBox();
			_textAnswer.Multiline = true;
			_textAnswer.TextChanged += new EventHandler(AnswerTextChanged);
			Controls.Add(_textAnswer);

			// now handle textBoxHeight getting its value from the Const bag
			// (after doing the init above)
			if (_textBoxHeight == -1)
			{
				_textBoxHeight = Consts.Ints["PanelTextBoxHeight"];
			}

			// The keyboard panel is handed the answer TextBox, the same one that Answer reads and
			// writes.
			_textKeyboard = new StringTextPanel(_textAnswer, string.Empty, 670, _textBoxHeight);
			Controls.Add(_textKeyboard);
		}
		#endregion

		#region Control Event Handlers
		private void Control_Resize(object sender, EventArgs e)
		{
			// Skips layout if Resize fires before the caption cell exists.
			if (_questionText == null)
			{
				return;
			}
			if (_questionTextHeight == -1)
			{
				_questionTextHeight = Consts.Ints["QuestionsTextHeight"];
			}

			Rectangle r = ClientRectangle;
			r.Height = _questionTextHeight;
			_questionTextList.Bounds = r;

			// Only the text box position is set here: 10 pixels from the left, directly under the
			// caption band.
			_textAnswer.Left = 10;
			_textAnswer.Top = r.Bottom;

			Rectangle r2 = ClientRectangle;
			// The keyboard starts below the text box height plus a 10-pixel gap and takes the
			// rest; e.g. caption 60 and box height 100 put it at Y 170.
			r2.Y = r.Bottom + _textBoxHeight + 10;
			r2.Height = ClientRectangle.Bottom - r2.Y;
			_textKeyboard.Bounds = r2;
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
			get { return _textAnswer.Text; }
			set
			{
				_textAnswer.Text = value;
				// Puts the caret after the new text; value must not be null because its Length is
				// read.
				_textAnswer.SelectionStart = value.Length;
			}
		}
		public bool Multiline
		{
			get { return _textAnswer.Multiline; }
			set { _textAnswer.Multiline = value; }
		}

		public int MaxLength
		{
			get { return _textAnswer.MaxLength; }
			set
			{
				if (_textAnswer.MaxLength != value)
				{
					_textAnswer.MaxLength = value;
				}
			}
		}

		#endregion

		protected override void RenderForeground(PaintEventArgs e)
		{
		}

		private void AnswerTextChanged(object sender, EventArgs e)
		{
			// Fires for typing and for assignments through Answer alike, since both change the
			// TextBox text.
			if (OnAnswerChanged != null)
			{
				OnAnswerChanged(this);
			}
		}
	}
}
