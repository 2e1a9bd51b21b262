using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using log4net;

namespace MelbeMex.Transport.CE.Gui
{
	/// <summary>
	/// Displays an image with its first pixel colour as transparent
	/// </summary>
	public sealed class ImageBox : BaseControl
	{
		private Bitmap _buttonImage;
		private Color _alphaColor = Color.White;
		private ImageAttributes _imageAttributes;
		private static ILog _log = LogManager.GetLogger(typeof (WinCEProcess));

		/// <summary>
		/// The default constructor
		/// </summary>
		public ImageBox(Bitmap buttonImage)
		{
			// If setting the image throws, Deinit runs before the exception is passed on.
			try
			{
				ImageButton = buttonImage;
			}
			catch(Exception e)
			{
				Deinit();
				throw e;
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
		private void Deinit()
		{
		}

		public Color AlphaColor
		{
			get{ return _alphaColor;}
			set
			{ 
				_alphaColor = value;
			}
		}

		public Bitmap ImageButton
		{
			get{ return _buttonImage;}
			set
			{ 
				// A new bitmap resizes the control to its own size. The value must not be null,
				// because Width is read straight from it.
				if(!object.ReferenceEquals(_buttonImage, value))
				{
					_buttonImage = value;
					_imageAttributes = null;
					Width = _buttonImage.Width;
					Height = _buttonImage.Height;
					Invalidate();
				}
			}
		}

		protected override void RenderForeground(PaintEventArgs e)
		{
			try
			{
				if(_buttonImage == null) return;
				
				// Pixel (0,0) is read on the first paint of each image, and every pixel of that
				// colour is drawn transparent.
				if(_imageAttributes == null)
				{
					_imageAttributes = new ImageAttributes();
					_imageAttributes.SetColorKey(_buttonImage.GetPixel(0,0),_buttonImage.GetPixel(0,0));
				}
				e.Graphics.DrawImage(_buttonImage, 
					new Rectangle(0,0,_buttonImage.Width, _buttonImage.Height), 
					0,0,_buttonImage.Width, _buttonImage.Height, GraphicsUnit.Pixel, 
					_imageAttributes);
    		}
			catch(Exception x)
			{
				// Paint errors are logged, not rethrown, so a bad image does not stop the paint of
				// the whole form.
				if (_log.IsErrorEnabled)
					_log.ErrorFormat("RenderForeground() Failed {0}", x.Message);
			}
		}

		/// <summary>
		/// The background is left unpainted, so only the image's non-key pixels cover the area.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs pevent)
		{

		}
	}
}
