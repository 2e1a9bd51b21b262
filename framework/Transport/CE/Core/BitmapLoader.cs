using System.Drawing;
using System.IO;

namespace MelbeMex.Transport.CE.Core
{
	/// <summary>
	/// IBitmapLoader on GDI+ (System.Drawing).
	/// </summary>
	public class BitmapLoader : IBitmapLoader
	{
		public Bitmap AlphaBlend(Bitmap opaqueBitmap, byte alpha, Color color)
		{
			Bitmap result = new Bitmap(opaqueBitmap.Width, opaqueBitmap.Height);
			using (Graphics g = Graphics.FromImage(result))
			{
				g.DrawImage(opaqueBitmap, 0, 0, opaqueBitmap.Width, opaqueBitmap.Height);
				using (SolidBrush brush = new SolidBrush(Color.FromArgb(alpha, color)))
				{
					g.FillRectangle(brush, 0, 0, result.Width, result.Height);
				}
			}
			return result;
		}

		public Stream LoadFromFile(string fileName)
		{
			return new MemoryStream(File.ReadAllBytes(fileName));
		}

		public void Render(Stream bitmapStream, Bitmap destBitmap, Rectangle destRect)
		{
			// One stream is shared by every user of a cached bitmap, so reads are serialised.
			lock (bitmapStream)
			{
				bitmapStream.Position = 0;
				using (Image image = Image.FromStream(bitmapStream))
				using (Graphics g = Graphics.FromImage(destBitmap))
				{
					g.DrawImage(image, destRect);
				}
			}
		}
	}
}
