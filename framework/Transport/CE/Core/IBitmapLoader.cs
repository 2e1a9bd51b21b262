using System.Drawing;
using System.IO;

namespace MelbeMex.Transport.CE.Core
{
	/// <summary>
	/// Loads, draws and tints bitmaps for the theme and the bitmap cache; the configuration names
	/// the implementation (Consts "BitmapLoaderType").
	/// </summary>
	public interface IBitmapLoader
	{
		/// <summary>
		/// A new bitmap: the given one with the colour laid over it at the given alpha.
		/// </summary>
		Bitmap AlphaBlend(Bitmap opaqueBitmap, byte alpha, Color color);

		/// <summary>
		/// The file's encoded image as an in-memory stream; throws FileNotFoundException or
		/// DirectoryNotFoundException when it is missing.
		/// </summary>
		Stream LoadFromFile(string fileName);

		/// <summary>
		/// Decodes the stream and draws it scaled into destRect of destBitmap.
		/// </summary>
		void Render(Stream bitmapStream, Bitmap destBitmap, Rectangle destRect);
	}
}
