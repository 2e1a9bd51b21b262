using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;

namespace MelbeMex.Transport.CE.Gui
{
    /// <summary>
    /// Picture button whose images and tint come from a ButtonColor value.
    /// </summary>
    public sealed class PictureButtonColor : PictureButton 
    {
        private string _imageNamePressed;
        private string _imageNameUnpressed;
        private string _imageNameDisabled;

		/// <summary>
		/// The low 24 bits hold an RGB tint and the top byte selects the image set: 0 for plain, 1
		/// for small number, 2 for large number, 3 for large, 4 for small.
		/// </summary>
		public enum ButtonColor : uint
		{
			Red = 0xFF0000,
			Green = 0x00FF00,
			Blue = 0x0000FF,
			Grey = 0x7F7F7F,
			Yellow = 0xFFFF00,
			White = 0xFFFFFF,
			Number = 0x1000000,
			LargeNumber = 0x2000000,
			LargeRed = 0x3FF0000,
			LargeGreen = 0x300FF00,
			LargeBlue = 0x30000FF,
			LargeGrey = 0x37F7F7F,
			LargeYellow = 0x3FFFF00,
			LargeWhite = 0x3FFFFFF,
			Small = 0x4000000
		}

		public PictureButtonColor(KeyCodesASCII acceleratorKey, PictureButtonColor.ButtonColor tButtonColor) : this(acceleratorKey, tButtonColor, "", 0) { }
		public PictureButtonColor(KeyCodesASCII acceleratorKey, PictureButtonColor.ButtonColor tButtonColor, string sText) : this(acceleratorKey, tButtonColor, sText, 0) { }
		public PictureButtonColor(KeyCodesASCII acceleratorKey, 
									  PictureButtonColor.ButtonColor tButtonColor, 
									  string sText,
									  int iTextSize)
			: base(acceleratorKey)
		{
			try
			{
				InitButton(tButtonColor, sText, iTextSize);
			}
			catch (Exception exc)
			{
				// Deinit is run before the exception goes back to the caller.
				Deinit();
				throw exc;
			}
		}

		// Standard dispose method to clean up resources.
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

        private byte _alpha = 128;
        private Color _alphaColor = Color.White;

        private void Deinit()
		{
		}

        public Color AlphaColor
        {
            get { return _alphaColor; }
            set
            {
                _alphaColor = value;
                setImages();
            }
        }

        private void setImages()
        {
            // Each image is looked up by name and blended with the alpha colour, and the button
            // takes the size of the unpressed image.
            ImagePressed = Consts.Images[_imageNamePressed, _alpha, _alphaColor];
            ImageUnpressed = Consts.Images[_imageNameUnpressed, _alpha, _alphaColor];
            ImageDisabled = Consts.Images[_imageNameDisabled, _alpha, _alphaColor];
            Size = ImageUnpressed.Size;
            _imageAttributes = null;
        }

		private void InitButton(PictureButtonColor.ButtonColor tButtonColor, string sText, int iTextSize)
		{
			{
				switch(tButtonColor)
				{
					case ButtonColor.Number:
                        _alphaColor = Color.White;
                        _imageNamePressed = "Images.Keys.SmallNumber_Press";
                        _imageNameUnpressed = "Images.Keys.SmallNumber_Unpress";
                        _imageNameDisabled = "Images.Keys.SmallNumber_Disabled";
						break;
					case ButtonColor.LargeNumber:
                        _alphaColor = Color.White;
                        _imageNamePressed = "Images.Keys.Number_Press";
                        _imageNameUnpressed = "Images.Keys.Number_Unpress";
                        _imageNameDisabled = "Images.Keys.Number_Disabled";
						break;
					default:
						if((uint)tButtonColor == (uint)ButtonColor.Small)
						{
                            _alphaColor = Color.White;
                            _imageNamePressed = "Images.Keys.White_Press_small";
                            _imageNameUnpressed = "Images.Keys.White_Unpress_small";
                            _imageNameDisabled = "Images.Keys.White_Disabled_small";
						}
						else if(((uint)tButtonColor & 0xFF000000UL) == 0)
						{
                            // A value with no top byte is a plain RGB tint. Because the top byte
                            // is zero, the colour's alpha also comes out as 0.
                            _alphaColor = Color.FromArgb((int)(uint)tButtonColor);
                            _imageNamePressed = "Images.Keys.White_Press";
                            _imageNameUnpressed = "Images.Keys.White_Unpress";
                            _imageNameDisabled = "Images.Keys.White_Disabled";
						}
						else
						{
                            // Large colours clear the selector byte to get the RGB. Example:
                            // LargeRed 0x3FF0000 gives 0xFF0000.
                            _alphaColor = Color.FromArgb((int)(uint)tButtonColor & 0x00FFFFFF);
                            _imageNamePressed = "Images.Keys.Super_Press";
                            _imageNameUnpressed = "Images.Keys.Super_Unpress";
                            _imageNameDisabled = "Images.Keys.Super_Disabled";
						}
						break;
				}

				this.TextColorPressed   = Color.White;
				this.TextColorUnpressed = Color.Black;
				this.TextColorDisabled	= Color.Gray;


                setImages();

                
				if(sText.Length > 0) 
				{
					TextObject = sText;
				}

				if(iTextSize > 0) 
				{
					TextSize = iTextSize;
				}
			}
        }
    }
}
