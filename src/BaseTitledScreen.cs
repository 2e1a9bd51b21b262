using System;
using System.Drawing;
using System.Windows.Forms;

using MelbeMex.Transport.CE.Core;

namespace MelbeMex.Transport.CE.Gui
{
	public class BaseTitledScreen : Screen
	{
		private string _title;
		private Font _titleFont;
		private Brush _titleBrush;
		private bool _centerTitle;

		public BaseTitledScreen(string title)
		{
			_title = title;
			// The second argument is the default used when "Screen.Title" is not configured.
			_titleFont = Consts.Fonts["Screen.Title", "Berlin Sans FB Demi;20;Bold"];
			_titleBrush = Consts.Brushes["Screen.Title", "255,204,102"];
			_centerTitle = false;
		}

		protected override void RenderForeground(PaintEventArgs e)
		{
			ShowTitle(e.Graphics, _title);
		}

		protected virtual string Title
		{
			get { return _title; }
			set
			{
				if (_title != value)
				{
					_title = value;
					SafeInvalidate();
				}
			}
		}

		protected Font TitleFont
		{
			get { return _titleFont; }
			set
			{
				if (_titleFont != value)
				{
					_titleFont = value;
					SafeInvalidate();
				}
			}
		}

		protected Brush TitleBrush
		{
			get { return _titleBrush; }
			set
			{
				if (_titleBrush != value)
				{
					_titleBrush = value;
					SafeInvalidate();
				}
			}
		}

		protected bool CenterTitle
		{
			get { return _centerTitle; }
			set
			{
				if (_centerTitle != value)
				{
					_centerTitle = value;
					SafeInvalidate();
				}
			}
		}

		// the area below the title
		public new Rectangle ClientRectangle
		{
			get
			{
				Rectangle rect = base.ClientRectangle;
				// The title band, "ScreenTitleHeight" high, is left out of the area only when
				// there is a title; e.g. a 600-high screen with a 40 band gives Y=40, Height=560.
				if (Title.Length > 0)
				{
					int titleHeight = Consts.Ints["ScreenTitleHeight"];
					rect.Y += titleHeight;
					rect.Height -= titleHeight;
				}
				return rect;
			}
		}

		private void ShowTitle(Graphics gx, string sText)
		{
			int x = 0;
			int y = 0;
			try
			{
				x = DEFAULT_X_START;
				y = DEFAULT_Y_START;
				if (_centerTitle)
				{
					Size size = GraphicsHelper.MeasureString(gx, _title, _titleFont, Width);
					// Centering replaces only X; Y stays DEFAULT_Y_START.
					x = (Width - size.Width) / 2;
				}
				GraphicsHelper.ShowText(gx, sText, x, y, (int)_titleFont.Size, _titleFont.Style, _titleFont, _titleBrush, Width);
			}
			catch (Exception)
			{
			}
		}
	}
}
