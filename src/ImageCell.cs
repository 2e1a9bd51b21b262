using System.Drawing;
using System.Drawing.Imaging;

namespace MelbeMex.Transport.CE.Gui
{
	/// <summary>
	/// Prints an image
	/// </summary>
	public class ImageCell : MarginedCell
	{
		protected object _dynamicImageName;
		protected Image _image;
		protected ImageAttributes _imageAttributes;
		protected bool _transparent = true;


		public ImageCell(Image image, Alignment alignment, Rectangle margin, int fixedWidth, int fixedHeight, bool transparent)
			:base(alignment, margin, fixedWidth, fixedHeight)
		{
			_image = image;
			_transparent = transparent;
		}
		public ImageCell(Image image, Alignment alignment, Rectangle margin, int fixedWidth, int fixedHeight)
			:base(alignment, margin, fixedWidth, fixedHeight)
		{
			_image = image;
		}
		public ImageCell(Image image, Alignment alignment)
			:this(image, alignment, Rectangle.Empty, -1, -1)
		{
		}
		public ImageCell(Image image, Alignment alignment, Rectangle margin)
			:this(image, alignment, margin, -1, -1)
		{
		}
		public ImageCell(Image image) : this(image, Alignment.Left)
		{
		}
		/// <summary>
		/// Set this object to return an image from the name
		/// eg. country flags
		/// </summary>
		public object DynamicImageName
		{
			get{ return _dynamicImageName;}
			set
			{
				// From now on, each read of Image looks the name up in Consts.Images by
				// ToString(). The fixed image is dropped.
				_dynamicImageName = value;
				_image = null;
				_imageAttributes = null;
			}
		}

		public Image Image
		{
			get
			{
				Image image = _image;
				if(_dynamicImageName != null)
				{
					image = Consts.Images[_dynamicImageName.ToString()];
					// A different image from the lookup needs its own colour key, so the cached
					// attributes are dropped.
					if(!ReferenceEquals(image, _image))
					{
						_imageAttributes = null;
					}
				}

				if(image != null && _imageAttributes == null)
				{
					_imageAttributes = new ImageAttributes();
					// With transparent false, the attributes carry no colour key and the image is
					// drawn opaque. The shorter constructors leave it true.
					if(_transparent)
					{
						Bitmap bitmap = image as Bitmap;
						if(bitmap != null)
						{
							Color colorFirstPixel = bitmap.GetPixel(0,0);
							_imageAttributes.SetColorKey(colorFirstPixel, colorFirstPixel);
						}
					}
				}
				return image;
			}
			set
			{
				// Assigning the same instance raises no change event.
				if(!ReferenceEquals(_image, value))
				{
					_image = value;
					_imageAttributes = null;
					raiseChanged();
				}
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
		}

		protected override System.Drawing.Size measureSize(System.Drawing.Graphics g, System.Drawing.Size maxSize)
		{
			selectAppearance();
			Image image = Image;
			// Same sizing rule as ImageButtonCell: -1 is unset, a fixed width is clamped to
			// maxSize, and a fixed height is used without the margin.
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

	}
}
