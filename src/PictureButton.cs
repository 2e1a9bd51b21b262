using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

using MelbeMex.Sys.Services;
using MelbeMex.Transport.Core.UI;
using MelbeMex.Transport.CE.API;
using Alignment=System.Drawing.StringAlignment;

using log4net;

namespace MelbeMex.Transport.CE.Gui 
{
	/// <summary>
	/// Touch button drawn from pressed, unpressed and disabled bitmaps, with centred text lines, an
	/// optional note and optional check-box state. Translate fires the button when its accelerator
	/// key arrives.
	/// </summary>
	public class PictureButton : BaseControl, ITranslateKeyPress 
	{
		public const int PRESS_TIME_MS = 50;
		protected const int DEFAULT_TEXT_SIZE = 15;
		protected const string DEFAULT_FONT_HEADING = "Berlin Sans FB Demi";

		/// <summary>
		/// The click sound, speaker flag and speaker timer are static, so every button shares one
		/// speaker-on period.
		/// </summary>
		private static Sound		_buttonClickSound;
		protected int _textSize = DEFAULT_TEXT_SIZE;
		private static bool      _speakerOn = false;
		private static Timer     _buttonClickTimer = null;
		private bool             _playClickSound;
		private KeyCodesASCII    _acceleratorKey;
		protected Bitmap         _unpressedImage;
		protected Bitmap         _pressedImage;
		protected Bitmap         _disabledImage;
		protected Bitmap         _additionalImage;
		protected ImageAttributes _imageAttributes;
		protected ImageAttributes _additionalImageAttributes;
		protected bool           _pressed;
		protected string		 _oldText;
		protected object         _text;
		protected string		 _textFontStyle;
		protected Size[]		 _cachedMeasuredText;
		protected int            _index;
		protected SolidBrush     _textPressedBrush = new SolidBrush(Color.White);
		protected SolidBrush     _textUnpressedBrush = new SolidBrush(Color.Black);
		protected SolidBrush     _textDisabledBrush = new SolidBrush(Color.Gray);
		protected string			  _note = String.Empty;
		protected string		 _noteFontStyle;
		protected int _noteSize = 16;
		protected bool			 _checkable;
		protected bool			 _checked;
		protected ImageAttributes _checkImageAttributes;

		private static ILog _log = LogManager.GetLogger(typeof(PictureButton));
		private static readonly bool _logIsDebugEnabled = _log.IsDebugEnabled;
		private static readonly bool _logIsErrorEnabled = _log.IsErrorEnabled;
		private static readonly bool _logIsFatalEnabled = _log.IsFatalEnabled;
		private static readonly bool _logIsInfoEnabled = _log.IsInfoEnabled;
		private static readonly bool _logIsWarnEnabled = _log.IsWarnEnabled;


		public int Index 
		{
			get
			{
				return _index;
			}
			set
			{
				if (value != _index)
				{
					_index = value;
				}
			}
		}

		public object TextObject 
		{
			get 
			{
				return _text;
			}
			set 
			{
				string valueStr = String.Empty;
				if (value != null)
				{
					valueStr = value.ToString();
				}
				// Both the string form and the object reference are compared, so a new object with
				// the same text still counts as a change.
				if ((_oldText != valueStr) ||
					(_text != value))
				{
					_oldText = valueStr;
					_text = value;

					// Null or empty text disables the button and shows it pressed, so a blank slot
					// cannot be clicked.
					if (value != null && value.ToString().Length > 0)
					{
						Enabled = true;
						_pressed = false;
					}
					else
					{
						Enabled = false;
						_pressed = true;
					}
					Invalidate();
					// Line sizes are measured again on the next paint, because the number and
					// width of lines may have changed.
					_cachedMeasuredText = null;
				}
			}
		}

		public string TextFontStyle
		{
			get { return _textFontStyle; }
			set
			{
				if (_textFontStyle != value)
				{
					_textFontStyle = value;
					_cachedMeasuredText = null;
					Invalidate();
				}
			}
		}

		public string Note
		{
			get
			{
				return _note;
			}
			set
			{
				if(_note != value)
				{
					_note = value;
					Invalidate();
				}
			}
		}

		public string NoteFontStyle
		{
			get { return _noteFontStyle; }
			set
			{
				if (_noteFontStyle != value)
				{
					_noteFontStyle = value;
					Invalidate();
				}
			}
		}

		public virtual Color TextColorUnpressed
		{
			get
			{
				if (_textUnpressedBrush == null)
				{
					_textUnpressedBrush = new SolidBrush(Color.Black);
				}
				return _textUnpressedBrush.Color;
			}
			set
			{
				if (_textUnpressedBrush == null)
				{
					_textUnpressedBrush = new SolidBrush(value);
				}
				else
					if (_textUnpressedBrush.Color != value)
				{
					_textUnpressedBrush.Dispose();
					_textUnpressedBrush = new SolidBrush(value);
				}
			}
		}

		public Color TextColorPressed
		{
			get
			{
				if (_textPressedBrush == null)
				{
					_textPressedBrush = new SolidBrush(Color.White);
				}
				return _textPressedBrush.Color;
			}
			set
			{
				if (_textPressedBrush == null)
				{
					_textPressedBrush = new SolidBrush(value);
				}
				else
					if (_textPressedBrush.Color != value)
				{
					_textPressedBrush.Dispose();
					_textPressedBrush = new SolidBrush(value);
				}
			}
		}

		public Color TextColorDisabled
		{
			get
			{
				if (_textDisabledBrush == null)
				{
					_textDisabledBrush = new SolidBrush(Color.Gray);
				}
				return _textDisabledBrush.Color;
			}
			set
			{
				if (_textDisabledBrush == null)
				{
					_textDisabledBrush = new SolidBrush(value);
				}
				else
					if (_textDisabledBrush.Color != value)
				{
					_textDisabledBrush.Dispose();
					_textDisabledBrush = new SolidBrush(value);
				}
			}
		}

		public KeyCodesASCII AcceleratorKey
		{
			get {return _acceleratorKey;}
			set {_acceleratorKey = value;}
		}

		public int TextSize
		{
			get
			{
				return _textSize;
			}
			set
			{
				if (value != _textSize)
				{
					_textSize = value;
					// The size cache is cleared but no repaint is asked for; the new size shows at
					// the next Invalidate.
					_cachedMeasuredText = null;
				}
			}
		}
		public int NoteSize // 16 for normal buttons
		{
			get
			{
				return _noteSize;
			}
			set
			{
				if(_noteSize != value)
				{
					_noteSize = value;
					Invalidate();
				}
			}
		}
		public bool Checkable
		{
			get
			{
				return _checkable;
			}
			set
			{
				if(_checkable != value)
				{
					_checkable = value;
					Invalidate();
				}
			}
		}
		public bool Checked
		{
			get
			{
				return _checked;
			}
			set
			{
				if(_checked != value)
				{
					_checked = value;
					if(_checkable)
						Invalidate();
				}
			}
		}

		public Bitmap ImageButton
		{
			get
			{
				return _additionalImage;
			}
			set
			{
				if (_additionalImage != value)
				{
					_additionalImage = value;
					_additionalImageAttributes = null;
					Invalidate();
				}
			}
		}

		public Bitmap ImageUnpressed
		{
			get
			{
				return _unpressedImage;
			}
			set
			{
				if (_unpressedImage != value)
				{
					_unpressedImage = value;
					_imageAttributes = null;
					Invalidate();
				}
			}
		}

		public Bitmap ImagePressed
		{
			get
			{
				return _pressedImage;
			}
			set
			{
				if (_pressedImage != value)
				{
					_pressedImage = value;
					// The pressed image doubles as the disabled image until a disabled image is
					// set explicitly.
					if (_disabledImage == null)
					{
						_disabledImage = value;
					}
					Invalidate();
				}
			}
		}

		public Bitmap ImageDisabled
		{
			get
			{
				return _disabledImage;
			}
			set
			{
				if (_disabledImage != value)
				{
					_disabledImage = value;
					Invalidate();
				}
			}
		}

		public bool PlayClickSound
		{
			get { return _playClickSound; }
			set 
			{ 
				_playClickSound = value; 
			}
		}

		public PictureButton(KeyCodesASCII acceleratorKey)
		{
			_acceleratorKey = acceleratorKey;
			// Buttons paint straight to the screen; OnPaintBackground is also suppressed, so the
			// image must cover the whole control.
			_renderOffscreen = false;
			_playClickSound = true;
			Click +=new EventHandler(PictureButton_Click);

			// The sound is looked up only once and shared; if it is missing, clicks stay silent
			// for every button.
			if(_buttonClickSound == null)
			{
				_buttonClickSound = Consts.Sounds["Button.Click"];
				if(_buttonClickSound != null)
				{
					_buttonClickSound.UseTCPSoundDriver = false;
				}

			}
		}

		private void PictureButton_Click(object sender, EventArgs e)
		{
			if(_playClickSound && _buttonClickSound != null)
			{
				// The first click turns the speaker on and starts a 10-second timer. Later clicks
				// inside that period only restart the timer, so the speaker goes off 10 seconds
				// after the last click.
				if(!_speakerOn)
				{
					_speakerOn = true;
					_buttonClickTimer = new Timer();
					_buttonClickTimer.Interval = 10000; //10 seconds
					_buttonClickTimer.Tick += new EventHandler(ButtonClickTimer_Tick);
					_buttonClickTimer.Enabled = true;
					ISpeakerService speaker = ServicesList.Instance["Speaker"] as ISpeakerService;
					if(speaker != null)
						speaker.SpeakerOn();
				}
				else
				{
					// Disabling and then re-enabling the timer restarts its countdown from zero.
					_buttonClickTimer.Enabled = false;
					_buttonClickTimer.Enabled = true;
				}
				_buttonClickSound.Play();
			}

		}

		/// <summary>
		/// Turns the speaker off and drops the timer, so the next click starts a new speaker-on
		/// period.
		/// </summary>
		private void ButtonClickTimer_Tick(object sender, EventArgs e)
		{
			ISpeakerService speaker = ServicesList.Instance["Speaker"] as ISpeakerService;
			if(speaker != null)
				speaker.SpeakerOff();
			
			_buttonClickTimer.Tick -= new EventHandler(ButtonClickTimer_Tick);
			_buttonClickTimer.Enabled = false;
			_buttonClickTimer = null;
			_speakerOn = false;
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

		private void Deinit()
		{
			// The bitmaps are only released here, not disposed; they come from a shared store. The
			// disabled brush is not freed here.
			_unpressedImage = null;
			_pressedImage = null;						
			if (_textPressedBrush != null)
			{
				_textPressedBrush.Dispose();
				_textPressedBrush = null;
			}
			if (_textUnpressedBrush != null)
			{
				_textUnpressedBrush.Dispose();
				_textUnpressedBrush = null;
			}
		}

		protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs e)
		{
			base.OnMouseDown(e);
			try
			{
				// Only an enabled button shows as pressed, but release always clears the pressed
				// state.
				if (Enabled)
				{
					_pressed = true;
					Invalidate();
				}
			}
			catch(Exception ex)
			{
				if(_logIsErrorEnabled)
					_log.ErrorFormat("OnMouseDown() Failed {0}", ex.Message);
			}
		}

		protected override void OnMouseUp(System.Windows.Forms.MouseEventArgs e)
		{
			base.OnMouseUp(e);
			try
			{
				{
					_pressed = false;
					Invalidate();
				}
			}
			catch(Exception ex)
			{
				if(_logIsErrorEnabled)
					_log.ErrorFormat("OnMouseUp() Failed {0}", ex.Message);
			}
		}

		protected override void RenderForeground(PaintEventArgs e)
		{
			try
			{
				// Nothing is drawn, not even text, until both the pressed and the unpressed images
				// are set.
				if (_pressedImage == null || _unpressedImage == null)
				{
					return; //this item is mandatory
				}

				/*images must be set*/
				{
					// The top-left pixel of the unpressed image becomes the transparent colour key
					// for all three state images. The key is cached; the ImageUnpressed setter
					// resets it.
					if (_imageAttributes == null)
					{
						_imageAttributes = new ImageAttributes();
						Color color = _unpressedImage.GetPixel(0,0);
						_imageAttributes.SetColorKey(color, color);

					}

					if (Enabled)
					{
						if (_pressed && _pressedImage != null)
						{
							e.Graphics.DrawImage(_pressedImage, 
								new Rectangle(0, 0, _pressedImage.Width, _pressedImage.Height),
								0, 0, _pressedImage.Width, _pressedImage.Height, GraphicsUnit.Pixel, _imageAttributes);
						}
						else
							if (_unpressedImage != null)
						{
							e.Graphics.DrawImage(_unpressedImage, 
								new Rectangle(0, 0, _unpressedImage.Width, _unpressedImage.Height),
								0, 0, _unpressedImage.Width, _unpressedImage.Height, GraphicsUnit.Pixel, _imageAttributes);
						}
					}
					else
						if (_disabledImage != null)
					{
						e.Graphics.DrawImage(_disabledImage, 
							new Rectangle(0, 0, _disabledImage.Width, _disabledImage.Height),
							0, 0, _disabledImage.Width, _disabledImage.Height, GraphicsUnit.Pixel, _imageAttributes);
					}
					if (_additionalImage != null)
					{
						// The overlay image has its own colour key, taken from its own top-left
						// pixel. The ImageButton setter resets it.
						if (_additionalImageAttributes == null)
						{
							_additionalImageAttributes = new ImageAttributes();
							Color color = _additionalImage.GetPixel(0,0);
							_additionalImageAttributes.SetColorKey(color, color);
						}
						e.Graphics.DrawImage(_additionalImage, 
							new Rectangle(0, 0, _additionalImage.Width, _additionalImage.Height),
							0, 0, _additionalImage.Width, _additionalImage.Height, GraphicsUnit.Pixel, _additionalImageAttributes);
					}
				}
				Brush brush = Enabled 
					? (_pressed ? _textPressedBrush : _textUnpressedBrush) 
					: _textDisabledBrush;
				int left, top;
				Font font;
				if (_textFontStyle != null)
				{
					font = Consts.Fonts[_textFontStyle, DEFAULT_FONT_HEADING + ";" + _textSize.ToString() + ";Bold"];
				}
				else
				{
					font = Consts.Fonts["Button" + _textSize.ToString(), DEFAULT_FONT_HEADING + ";" + _textSize.ToString() + ";Bold"];
				}
				
				if(_checkable)
				{
					Bitmap check;
					if(_checked)
					{
						if(_pressed)
						{
							check = (Bitmap)Consts.Images["ButtonCheckBoxTrue_Press"];
						}
						else
						{
							check = (Bitmap)Consts.Images["ButtonCheckBoxTrue"];
						}
					}
					else
					{
						if(_pressed)
						{
							check = (Bitmap)Consts.Images["ButtonCheckBoxFalse_Press"];
						}
						else
						{
							check = (Bitmap)Consts.Images["ButtonCheckBoxFalse"];
						}
					}
					if(check != null)
					{
						Size size = check.Size;
						left = (Width - size.Width) /2;
						top = (Height - size.Height) /2;
						
						// One cached colour key is used for all four check images, taken from
						// whichever image is drawn first.
						if (_checkImageAttributes == null)
						{
							_checkImageAttributes = new ImageAttributes();
							Color color = check.GetPixel(0,0);
							_checkImageAttributes.SetColorKey(color, color);
						}
						e.Graphics.DrawImage(check, 
							new Rectangle(left, top, size.Width, size.Height),
							0, 0, size.Width, size.Height, GraphicsUnit.Pixel, _checkImageAttributes);
					}
					else
					{
						string s = _checked? "ON" : "OFF";
						Size size = e.Graphics.MeasureString(s, font).ToSize();
						left = (Width - size.Width) /2;
						// Placed two thirds down rather than centred, leaving space above it for
						// the button text.
						top = (Height - size.Height) *2/3;	// note different to allow room for more text on two lines
						e.Graphics.DrawString(s, font, brush, left, top);
					}
				}

				RenderText(e);

				// The note is skipped on check buttons, because the check mark uses the same lower
				// area.
				if(!_checkable && _note.Length > 0)
				{
					if (_noteFontStyle != null)
					{
						font = Consts.Fonts[_noteFontStyle, _noteFontStyle];
					}
					else
					{
						font = Consts.Fonts["ButtonNote" + _noteSize.ToString(), DEFAULT_FONT_HEADING + ";" + _noteSize.ToString() + ";Bold"];
					}
					SizeF size = e.Graphics.MeasureString(_note, font);
					left = (int) ((Width - size.Width) /2);
					// The note is centred on the line two thirds down the button. For example,
					// Height 60 and a note 20 high give top = 40 - 10 = 30.
					top = (int) (Height*2/3 - size.Height / 2);
					e.Graphics.DrawString(_note, font, brush, left, top);
				}

			}
			catch(Exception ex)
			{
				if(_logIsErrorEnabled)
					_log.ErrorFormat("RenderForeground() Failed {0}", ex.Message);
			}
		}

		protected virtual void RenderText(System.Windows.Forms.PaintEventArgs e)
		{
			int left, top;
			Font font;
			if (_textFontStyle != null)
			{
				font = Consts.Fonts[_textFontStyle, DEFAULT_FONT_HEADING + ";" + _textSize.ToString() + ";Bold"];
			}
			else
			{
				font = Consts.Fonts["Button" + _textSize.ToString(), DEFAULT_FONT_HEADING + ";" + _textSize.ToString() + ";Bold"];
			}
			Brush brush = Enabled 
				? (_pressed ? _textPressedBrush : _textUnpressedBrush) 
				: _textDisabledBrush;
			string text = _text == null? string.Empty : _text.ToString();

			if (text.Length > 0)
			{
				string[] textLines = text.Split('\n');
				// The cache is sized by the first paint after it is cleared. It is indexed per
				// line, so a change in line count must clear it, as TextObject does.
				if (_cachedMeasuredText == null)
				{
					_cachedMeasuredText = new Size[textLines.Length];
				}
				int count = 0;
				int height = Height;
				int divisions = 1 + textLines.Length;
				int note;
				if(_note.Length>0 || _checkable)
					note=1;
				else
					note=0;
				// The height is split into lines + 1 slots, plus one more when a note or check
				// mark is shown. For example, 2 lines with a note on a button 80 high give top =
				// 80 / 4 = 20.
				top = height / (divisions + note);
				foreach (string textLine in textLines)
				{
					if (_cachedMeasuredText[count].IsEmpty)
					{
						_cachedMeasuredText[count] = e.Graphics.MeasureString(textLine, font).ToSize();
					}
					left = (Width - _cachedMeasuredText[count].Width) /2;
					if (count == 0)
					{
						// Only the first line is shifted up by half its height, so that it is
						// centred on the first division.
						top -= _cachedMeasuredText[count].Height/2;
					}
					e.Graphics.DrawString(textLine, font, brush, left, top);
					// Lines step by 4/5 of their measured height, which tightens the spacing
					// between them.
					top += _cachedMeasuredText[count].Height*4/5;
					count++;
				}
			}


		}

		protected override void OnPaintBackground(System.Windows.Forms.PaintEventArgs pevent)
		{
			// don't draw the background
		}

		/// <summary>
		/// A quick second tap raises another Click instead of being lost as a double-click.
		/// </summary>
		protected override void OnDoubleClick(EventArgs e)
		{
			OnClick(e);
		}

		/// <summary>
		/// Simulates a full tap by firing down, up and click in order. It passes null mouse
		/// arguments, so overrides must not read e.
		/// </summary>
		public void Press()
		{
			if (!Enabled) return;
			try
			{
				// allow external parties to hook in when user interface is used (for things like idle timers)
				if(UserInterfaceActive != null)
					UserInterfaceActive(this, new EventArgs());
				OnMouseDown(null);
				OnMouseUp(null);
				OnClick(new EventArgs());
			}
			catch(Exception ex)
			{
				if(_logIsErrorEnabled)
					_log.ErrorFormat("Press() Failed {0}", ex.Message);
			}
		}

		public bool Translate(char keyASCII)
		{
			if (!this.IsVisible || !Enabled) return false;
			if ((int) _acceleratorKey == (int) keyASCII)
			{
				Press();
				return true;
			}
			return false;
		}

	}
}
