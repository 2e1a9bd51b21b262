/*
 * Lays out a question caption above a signature capture area with a Clear button beneath it. It
 * passes signature get, set and clear calls straight through to the SignatureControl. The
 * constructor builds the three child controls and hooks Resize, and all positioning happens in
 * Control_Resize, which reads heights from Consts when it runs. The Clear button's visibility
 * follows the last SignatureBitmap given to SetSignature, and ClearSignature makes it visible
 * again.
 */
using System;
using log4net;
using System.Drawing;
using System.Windows.Forms;
using MelbeMex.Transport.Gui.Layout;

namespace MelbeMex.Transport.CE.Gui.Controls
{
	public class SignaturePanel : BaseControl
	{
		InformationList _questionList;
		private int _questionTextHeight;

		private static readonly ILog _log = LogManager.GetLogger(typeof(SignaturePanel));
		private TextCell _textCell;
		private PictureButton _clearButton;
		private SignatureControl _signature;

		public SignaturePanel(string questionText, bool horizontalLine)
			: this(questionText, horizontalLine, -1)
		{
		}

		public SignaturePanel(string questionText, bool horizontalLine, int questionTextHeight)
		{
			Resize += new EventHandler(Control_Resize);
			// -1 means use Consts.Ints["QuestionsTextHeight"]; it is resolved on the first resize
			// and stored back here.
			_questionTextHeight = questionTextHeight;	// this can be -1
			_questionList = new InformationList(1, false, false);

			if (horizontalLine)
			{
				_questionList.SetHeader(new IInformationCell[] { new HorizontalLineCell(5) });
			}
			Controls.Add(_questionList);

			_textCell = new TextCell(questionText, Consts.Fonts["CellHeader"], Consts.Brushes["CellHeader", "White"], Alignment.Centre);
			_questionList.SetList(new IInformationCell[] { _textCell });

			_signature = new SignatureControl();
			Controls.Add(_signature);

			_clearButton = new PictureButtonColor(KeyCodesASCII.OK, PictureButtonColor.ButtonColor.White, "Clear");
			_clearButton.Click += new EventHandler(ClearClick);
			Controls.Add(_clearButton);
		}

		public string QuestionText
		{
			get { return _textCell.Text; }
			set { _textCell.Text = value; }
		}

		public void ClearSignature()
		{
			_signature.Clear();
			_clearButton.Visible = true;
		}

		public bool HasSignature
		{
			get { return _signature.HasSignature(); }
		}

		public void SetSignature(SignatureBitmap signatureBitmap)
		{
			_signature.SetSignature(signatureBitmap);
			// A loaded signature may hide the Clear button, and ClearSignature shows it again; the
			// button's own click handler only clears the drawing and leaves visibility as it is.
			_clearButton.Visible = signatureBitmap.ShowClearButton;
		}

		public SignatureBitmap GetSignature()
		{
			return _signature.GetSignature();
		}

		private void Control_Resize(object sender, EventArgs e)
		{
			// Skips layout if Resize fires before the constructor has created the text cell.
			if (_textCell == null)
			{
				return;
			}
			int buttonHeight = Consts.Ints["PanelButtonsHeight"];
			if (_questionTextHeight == -1)
			{
				_questionTextHeight = Consts.Ints["QuestionsTextHeight"];
			}

			Rectangle rect = ClientRectangle;
			rect.Height = _questionTextHeight;
			_questionList.Bounds = rect;

			// The signature box has a fixed 490-pixel width starting 100 pixels from the left. It
			// fills the height between the caption and the button row, less a 10-pixel gap. For
			// example, client height 400, caption 60 and button height 50 give Y 60 and height
			// 280.
			Rectangle rect2 = ClientRectangle;
			rect2.Width = 490;
			rect2.X = (100);
			rect2.Y = rect.Bottom;
			rect2.Height = ClientRectangle.Bottom - rect2.Y - buttonHeight - 10;
			_signature.Bounds = rect2;

			// The button sits 10 pixels below the signature box (at 350 in the example) and is
			// centred horizontally.
			_clearButton.Top = rect2.Bottom + 10;
			_clearButton.Left = (ClientRectangle.Width - _clearButton.Width) / 2;
		}

		private void ClearClick(object sender, EventArgs e)
		{
			_signature.Clear();
		}

		protected override void RenderForeground(PaintEventArgs e)
		{
		}
	}
}
