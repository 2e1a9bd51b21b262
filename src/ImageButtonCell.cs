using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using MelbeMex.Transport.CE.Core;

namespace MelbeMex.Transport.CE.Gui
{
	/// <summary>
	/// A button cell drawn with a pressed and an unpressed image.
	/// </summary>
	public class ImageButtonCell : MarginedCell, IInteractiveCell, IVariableConsumer, System.IDisposable
	{
		protected Image _unpressedImage;
		protected Image _pressedImage;
		protected ImageAttributes _imageAttributes;
		protected bool _isMouseDown;
		protected string _text;
		protected Font _font;
		protected Point _textCenterOffset;
		protected Keys _key;
		protected IVariableProvider _variableProvider;
		protected string _refClick;

		public ImageButtonCell(Image unpressedImage, Image pressedImage, string text, Font font, Alignment alignment, Rectangle margin, int fixedWidth, int fixedHeight)
			:base(alignment, margin, fixedWidth, fixedHeight)
		{
			_unpressedImage = unpressedImage;
			_pressedImage = pressedImage;
			_text = text;
			_font = font;
			// The text must not be null. A single digit maps to its digit key: "7" gives Keys.D0 +
			// 7 = Keys.D7. Other text goes through EnumHelper.Parse against the Keys names, with
			// Keys.None passed as the fallback.
			if(text.Length == 1 && char.IsDigit(text[0]))
			{
				_key = (Keys)(Keys.D0 + (text[0] - '0'));
			}
			else
			{
				_key = (Keys)EnumHelper.Parse(typeof(Keys), text, true, Keys.None);
			}
		}
		public string RefClick
		{
			get{ return _refClick;}
			set{ _refClick = value;}
		}
		public Keys Key
		{
			get{ return _key;}
			set{ _key = value;}
		}

		public Image Image
		{
			get
			{
				// The pressed image shows while the touch is down. The attributes are built once,
				// from whichever image is current on the first read.
				Image image = _isMouseDown ? _pressedImage : _unpressedImage;
				if(image != null && _imageAttributes == null)
				{
					_imageAttributes = new ImageAttributes();
					Bitmap bitmap = image as Bitmap;
					// A non-bitmap image gets attributes with no colour key, so it is drawn
					// opaque.
					if(bitmap != null)
					{
						Color colorFirstPixel = bitmap.GetPixel(0,0);
						_imageAttributes.SetColorKey(colorFirstPixel, colorFirstPixel);
					}
				}
				return image;
			}
			
		}

		public Image PressedImage
		{
			get
			{
				return _pressedImage;
			}
			set
			{
				_pressedImage = value;
			}
		}
		public Image UnpressedImage
		{
			get
			{
				return _unpressedImage;
			}
			set
			{
				_unpressedImage = value;
			}
		}

		protected override System.Drawing.Size getSize(System.Drawing.Graphics g, System.Drawing.Size size)
		{
			Image image = Image;
			if(image != null)
			{
				return image.Size;
			}
			else
			{
				return Size.Empty;
			}
		}

		protected override void drawCell(System.Drawing.Graphics g, System.Drawing.Rectangle bounds, System.Drawing.Rectangle layoutRectangle)
		{
			Image image = Image;
			if(image != null)
			{
				g.DrawImage(image, layoutRectangle, 
					0,0,image.Width, image.Height, GraphicsUnit.Pixel, 
					_imageAttributes);
    		}
			if(_text != null && _text.Length > 0)
			{
				// The offset is measured on the first draw and cached. A zero-size measurement
				// counts as empty, so it is measured again on every draw.
				if(_textCenterOffset.IsEmpty)
				{
					SizeF measuredSize = g.MeasureString(_text, _font);
					// Half the text size: text measuring 30x14 gives (15,7), which centres the
					// text on the middle of the layout rectangle.
					_textCenterOffset = new Point((int)(measuredSize.Width/2), (int)(measuredSize.Height/2));
				}
				// White text on the pressed image, black otherwise.
				g.DrawString(_text, _font, 
					_isMouseDown ? Brushes.White : Brushes.Black, 
					(float)((layoutRectangle.Left + layoutRectangle.Right)/2 - _textCenterOffset.X),
					(float)((layoutRectangle.Top + layoutRectangle.Bottom)/2 - _textCenterOffset.Y)
					);
			}
		}
		protected override System.Drawing.Size measureSize(System.Drawing.Graphics g, System.Drawing.Size maxSize)
		{
			selectAppearance();
			Image image = Image;
			// -1 means not fixed. With neither fixed, the size is the image plus the right and
			// bottom margins. A fixed width is clamped to the space offered: 200 in 150 gives 150.
			// When both are fixed, the width branch wins and the fixed height is ignored.
			if(_fixedWidth == -1 && _fixedHeight == -1)
			{
				return new Size((image!=null?image.Width:0) + _margin.Right, (image!=null?image.Height:0) + _margin.Bottom);
			}
			else if(_fixedWidth != -1)
			{
				return new Size(System.Math.Min(_fixedWidth, maxSize.Width), ( image!=null?image.Height:0) + _margin.Bottom);
			}
			else
			{
				return new Size((image!=null?image.Width:0) + _margin.Right, _fixedHeight);
			}		
		}

		public void MouseDown(InteractiveCellEventArgs e)
		{
			// The cell is always recorded as actioned, but raiseChanged fires only on a real
			// change of state, so a repeated down does not redraw.
			e.ActionedCells.Add(this);
			if(!_isMouseDown)
			{
				_isMouseDown = true;
				raiseChanged();
			}
		}

		public void MouseUp(InteractiveCellEventArgs e)
		{
			e.ActionedCells.Add(this);
			if(_isMouseDown)
			{
				_isMouseDown = false;
				raiseChanged();
			}
		}

		public void MouseClick(InteractiveCellEventArgs e)
		{
			e.ActionedCells.Add(this);
			// Key goes only to the object named by RefClick, and only if it is an
			// IKeyboardConsumer. Otherwise the click is recorded and nothing is sent.
			if(_refClick != null && _variableProvider != null)
			{
				IKeyboardConsumer keyboardConsumer = _variableProvider[_refClick] as IKeyboardConsumer;
				if(keyboardConsumer != null)
				{
					keyboardConsumer.ConsumeKey(_key);
				}
			}
		}
		public IVariableProvider Provider
		{
			get{ return _variableProvider;}
			set{ _variableProvider = value;}
		}

		/// <summary>
		/// Reached only through IDisposable. The images and font are dropped, not disposed.
		/// </summary>
		void System.IDisposable.Dispose()
		{
			_unpressedImage = null;
			_pressedImage = null;
			_imageAttributes = null;
			_font = null;
			_variableProvider = null;
			base.Dispose();
		}
	}
}
