using System.Drawing;

namespace MelbeMex.Transport.CE.Core
{
	/// <summary>
	/// Colour arithmetic for picking readable text over a background.
	/// </summary>
	public static class ColorHelper
	{
		/// <summary>
		/// Perceived brightness 0 (black) to 255 (white), ITU-R BT.601 weights.
		/// </summary>
		public static int GetLuminance(Color color)
		{
			return (color.R * 299 + color.G * 587 + color.B * 114) / 1000;
		}
	}
}
