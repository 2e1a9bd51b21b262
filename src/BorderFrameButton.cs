using System;
using System.Windows.Forms;
using System.Drawing;

using MelbeMex.Sys.Services;
using MelbeMex.Transport.Core.UI;
using MelbeMex.Transport.CE.API;
using Alignment=System.Drawing.StringAlignment;

using log4net;

namespace MelbeMex.Transport.CE.Gui 
{
	public class BorderFrameButton : PictureButton
	{

		private string        _imageNamePressed;
		private string        _imageNameUnpressed;
		private string        _imageNameDisabled;
		byte _alpha = 128;
		Color _alphaColor = Color.White;

		private static ILog _log = LogManager.GetLogger(typeof(BorderFrameButton));
		private static readonly bool _logIsDebugEnabled = _log.IsDebugEnabled;
		private static readonly bool _logIsErrorEnabled = _log.IsErrorEnabled;
		private static readonly bool _logIsFatalEnabled = _log.IsFatalEnabled;
		private static readonly bool _logIsInfoEnabled = _log.IsInfoEnabled;
		private static readonly bool _logIsWarnEnabled = _log.IsWarnEnabled;

		public BorderFrameButton(KeyCodesASCII acceleratorKey, Color boarderColor, string note)
			: this(acceleratorKey, boarderColor, note, "", 0)
		{}

		public BorderFrameButton(KeyCodesASCII acceleratorKey, Color boarderColor, string note, string sText)
			: this(acceleratorKey, boarderColor, note, sText, 0)
		{}

		public BorderFrameButton(KeyCodesASCII acceleratorKey, Color boarderColor, string note, string sText, int iTextSize)
			: this(acceleratorKey, boarderColor, note, sText, iTextSize, null)
		{}

		public BorderFrameButton(KeyCodesASCII acceleratorKey, Color boarderColor, string note, string sText, int iTextSize, string imageKey)
			: this(acceleratorKey, boarderColor, Color.White, note, sText, iTextSize, imageKey)
		{}

		public BorderFrameButton(KeyCodesASCII acceleratorKey, Color boarderColor, Color textColor, string note, string sText, int iTextSize, string imageKey)
			: base(acceleratorKey)
		{
			try
			{
				InitButton(boarderColor, textColor, sText, iTextSize, imageKey);
				Note = note;
			}
			catch (Exception ex)
			{
				Deinit();
				// Rethrowing with "throw ex" resets the stack trace to this line.
				throw ex;
			}
		}

		protected override void Dispose(bool disposing)
		{
			try
			{
				Deinit();
			}
			finally
			{
				base.Dispose(disposing);
			}
		}

		protected void Deinit() 
		{
		}

		public Color AlphaColor 
		{
			get 
			{
				return _alphaColor;
			}
			set 
			{
				if (_alphaColor != value)
				{
					_alphaColor = value;
				}
				// Images are rebuilt even when the colour is unchanged.
				setImages();
			}
		}

		protected void setImages()
		{
			// Transparent uses the stored images as they are. Any other colour asks the store for
			// a version blended with that colour at alpha 128.
			if(_alphaColor == Color.Transparent)
			{
				ImagePressed = Consts.Images[this._imageNamePressed] as Bitmap;
				ImageUnpressed = Consts.Images[this._imageNameUnpressed] as Bitmap;
				ImageDisabled = Consts.Images[this._imageNameDisabled] as Bitmap;
			}
			else
			{
				ImagePressed = Consts.Images[this._imageNamePressed, _alpha, _alphaColor];
				ImageUnpressed = Consts.Images[this._imageNameUnpressed, _alpha, _alphaColor];
				ImageDisabled = Consts.Images[this._imageNameDisabled, _alpha, _alphaColor];
			}
			// The control is resized to the unpressed image, so image size decides button size.
			// This fails if the image is missing.
			Size = ImageUnpressed.Size;
			// Clears the cached colour key so it is taken again from the new unpressed image.
			this._imageAttributes = null; //reset cached values
		}

		protected void InitButton(Color boarderColor, Color textColor, string sText, int iTextSize, string imageKey)
		{
			{
				// The border colour is stored as the alpha blend colour used by setImages.
				_alphaColor = boarderColor;
				this._imageNamePressed = imageKey != null? imageKey : "Images.Keys.WhiteBoarder_Transparent";
				this._imageNameUnpressed = imageKey != null? imageKey : "Images.Keys.WhiteBoarder_Transparent";
				this._imageNameDisabled = imageKey != null? imageKey : "Images.Keys.WhiteBoarder_Transparent";
				this.TextColorPressed = Color.Gray;
				this.TextColorUnpressed = textColor;
				this.TextColorDisabled = Color.Gray;
				setImages();
				// sText must not be null. Text is set only when non-empty, because empty text
				// would disable the button.
				if (sText.Length > 0)
					this.TextObject = sText;
				if (iTextSize > 0)
					this.TextSize = iTextSize;
			}
		}

	}

	public class BorderDigitalFrameButton : BorderFrameButton
	{
		// Created before the base constructor, whose InitButton sets the text colour on the digits.
		System.Collections.Generic.List<SevenSegment> segments = new System.Collections.Generic.List<SevenSegment>();

		private static ILog _log = LogManager.GetLogger(typeof(BorderDigitalFrameButton));
		private static readonly bool _logIsDebugEnabled = _log.IsDebugEnabled;
		private static readonly bool _logIsErrorEnabled = _log.IsErrorEnabled;
		private static readonly bool _logIsFatalEnabled = _log.IsFatalEnabled;
		private static readonly bool _logIsInfoEnabled = _log.IsInfoEnabled;
		private static readonly bool _logIsWarnEnabled = _log.IsWarnEnabled;

		public BorderDigitalFrameButton(KeyCodesASCII acceleratorKey, Color boarderColor, Color textColor, int digits, string note, string sText, int iTextSize, string imageKey)
			: base(acceleratorKey, boarderColor, textColor, note, sText, iTextSize, imageKey)
		{
			segments = new System.Collections.Generic.List<SevenSegment> ();
			// Each digit is 20 wide on a 24-pixel pitch, starting at x 24. RenderText indexes
			// digits 0 to 2, so fewer than three digits will throw.
			if (digits > 0)
			{
				for (int i = 0; i < digits; i++)
				{
					SevenSegment segment = new SevenSegment ();
					segment.Size = new Size (20, 40);
					segment.Left = 24 + (24 * i);
					segment.Top = 14;
					segment.ColorDark = Color.Transparent;
					segment.ElementWidth = 6;
					segment.GridHeight = 40;
					segment.GridWidth = 20;
					segment.DecimalShow = false;
					segment.ColorLight = textColor;
					segments.Add (segment);
				}
			}
		}

		public override Color TextColorUnpressed
		{
			get
			{
				if (_textUnpressedBrush == null)
				{
					_textUnpressedBrush = new SolidBrush (Color.Black);
				}
				return _textUnpressedBrush.Color;
			}
			set
			{
				if (_textUnpressedBrush == null)
				{
					_textUnpressedBrush = new SolidBrush (value);
					// The digit colour follows the unpressed text colour. The base constructor
					// sets this colour before the digits exist, so the constructor colours them.
					foreach (SevenSegment seg in segments)
					{
						seg.ColorLight = value;
					}
				}
				else if (_textUnpressedBrush.Color != value)
				{
					_textUnpressedBrush.Dispose ();
					_textUnpressedBrush = new SolidBrush (value);
					foreach (SevenSegment seg in segments)
					{
						seg.ColorLight = value;
					}

				}
			}
		}

		protected override void RenderText(PaintEventArgs e)
		{
			string text = _text == null? string.Empty : _text.ToString();
			bool bRepositionSegments = false;

 			// Only the last three characters are shown. Shorter values are shifted right by half a
 			// pitch per missing digit to stay centred: 24/48/72, then 36/60, then 48.
 			if (text.Length > 2)
			{
				segments[0].Value = text[text.Length - 3].ToString ();
				if(segments[0].Left != 24)
				{
					segments[0].Left = 24;
					bRepositionSegments = true;
				}
				segments[1].Value = text[text.Length - 2].ToString ();
				if(segments[1].Left != 48)
				{
					segments[1].Left = 48;
					bRepositionSegments = true;
				}
				segments[2].Value = text[text.Length - 1].ToString ();
				if(segments[2].Left != 72)
				{
					segments[2].Left = 72;
					bRepositionSegments = true;
				}
			}
			else if ( text.Length > 1 )
			{
				segments[0].Value = null;
				segments[1].Value = text[text.Length - 2].ToString ();
				if(segments[1].Left != 36)
				{
					segments[1].Left = 36;
					bRepositionSegments = true;
				}
				segments[2].Value = text[text.Length - 1].ToString ();
				if(segments[2].Left != 60)
				{
					segments[2].Left = 60;
					bRepositionSegments = true;
				}
			}
			else if ( text.Length > 0)
			{
				segments[0].Value = null;
				segments[1].Value = null;
				segments[2].Value = text[text.Length - 1].ToString ();
				if(segments[2].Left != 48)
				{
					segments[2].Left = 48;
					bRepositionSegments = true;
				}
			}
			else
			{
				segments[0].Value = null;
				segments[1].Value = null;
				segments[2].Value = null;
			}
			foreach(SevenSegment seg in segments)
			{
				// Segment geometry is recalculated only after a move, so that repaints which do
				// not move a digit do not pay for it.
				if(bRepositionSegments)
					seg.RecalculatePoints();
				seg.SevenSegment_Paint (this, e);
			}
		}

	}
}
