/*
 * Pairs a bitmap with two corner points and a clear-button flag that starts true.
 */
using System.Drawing;

namespace MelbeMex.Transport.CE.Gui.Controls
{
	public class SignatureBitmap
	{
		public readonly Bitmap Bitmap;
		public Point ExtremeTopLeft;
		public Point ExtremeBottomRight;
		public bool ShowClearButton;

		public SignatureBitmap(Bitmap bitmap)
		{
			Bitmap = bitmap;
			ShowClearButton = true;
		}
	}
}
