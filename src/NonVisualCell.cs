/*
 * Implements IInformationCell as a cell that draws nothing and measures as Size.Empty. It reports
 * itself as invisible, unnumbered, unchecked and disabled, and it ignores writes to Checked and
 * Enabled. Only UserTag keeps a value, and Changed is never raised in this class.
 */
using System.Drawing;

namespace MelbeMex.Transport.CE.Gui
{
	public class NonVisualCell : IInformationCell
	{
		private object _userTag;

		#region IInformationCell Members
		public event InformationCellMethod Changed;

		public void Draw(Graphics g, Rectangle bounds)
		{
		}

		public Size MeasureSize(Graphics g, Size maxSize)
		{
			return Size.Empty;
		}

		public bool IsNumbered
		{
			get { return false; }
		}

		public Color NumberColor
		{
			// The number color is fixed at white, even though IsNumbered is always false.
			get { return Color.White; }
		}

		public bool Visible
		{
			get { return false; }
		}

		public  bool Checked
		{
			get
			{
				return false;
			}
			set
			{
			}
		}

		public bool Enabled
		{
			get
			{
				return false;
			}
			set
			{
			}
		}

		public Rectangle LastBounds
		{
			get { return Rectangle.Empty; }
		}

		public object UserTag
		{
			get { return _userTag; }
			set { _userTag = value; }
		}
		#endregion
	}
}
