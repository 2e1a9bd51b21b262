using System.Drawing;
using System.Windows.Forms;

namespace MelbeMex.Transport.CE.Gui
{
	/// <summary>
	/// Draws a horizontal line across the cell.
	/// </summary>
	public class HorizontalLineCell : BaseInformationCell
	{
		
		private int _height;
		private Pen _pen;
		/// <summary>
		/// Default constructor
		/// </summary>
		public HorizontalLineCell() : this(5)
		{
		}
		/// <summary>
		/// Constructor with the height of the cell
		/// </summary>
		public HorizontalLineCell(int height) : this(height, Consts.Pens["HorizontalLine", "Blue"])
		{
			
		}
		/// <summary>
		/// Constructor with the height of the cell and the pen to draw with
		/// </summary>
		public HorizontalLineCell(int height, Pen pen)
		{
			_height = height;
			_pen = pen;
		}
		public int Height
		{
			get
			{
				return _height;
			}
			set
			{
				_height = value;
			}
		}


		protected override void draw(System.Drawing.Graphics g, System.Drawing.Rectangle bounds)
		{
			// Only the top edge is drawn; the rest of the cell height is left blank as spacing
			// below the line.
			g.DrawLine(_pen, bounds.Left, bounds.Top, bounds.Right, bounds.Top);
		}

		protected override System.Drawing.Size measureSize(System.Drawing.Graphics g, System.Drawing.Size maxSize)
		{
			// Takes all the width offered, so the line spans the column. The height is the
			// configured value, 5 by default.
			return new Size(maxSize.Width, _height);
		}
		/// <summary>
		/// A divider never takes a number button, so the setter ignores the value and always passes
		/// false to the base.
		/// </summary>
		public override bool IsNumbered
		{
			get
			{
				return false;
			}
			set
			{
				base.IsNumbered = false;
			}
		}
	}
}
