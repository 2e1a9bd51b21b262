/*
 * Wraps another information cell in a border that can have any mix of the four edges, drawn with
 * the given pen. The inner cell draws inside the bounds, shrunk by one pixel on every side. Its
 * Changed event is passed on as this cell's own change. Measuring adds one pixel for each selected
 * edge, capped at the available size.
 */
using System;
using System.Drawing;

namespace MelbeMex.Transport.CE.Gui
{
	/// <summary>
	/// Surrounds a cell with a border
	/// </summary>
	public class BorderCell : BaseInformationCell
	{
		#region BorderType enum

		/// <summary>
		/// The values are bit flags, so edges combine: Left | Top is 0x3, and All is 0xF.
		/// </summary>
		[Flags]
		public enum Border
		{
			Left = 0x1,
			Top = 0x2,
			Right = 0x4,
			Bottom = 0x8,
			All = Left | Top | Right | Bottom,
			LeftRight = Left | Right,
			TopBottom = Top | Bottom,
		}
		#endregion

		private IInformationCell _informationCell;
		private Pen _pen;
		private Border _border;


		public BorderCell(IInformationCell informationCell, Pen pen, Border border)
		{
			_informationCell = informationCell;
			// Subscribing here makes any change in the wrapped cell raise Changed on the border
			// cell too.
			_informationCell.Changed += new InformationCellMethod(_informationCell_Changed);
			_pen = pen;
			_border = border;
		}

		private void _informationCell_Changed(IInformationCell informationCell)
		{
			raiseChanged();
		}

		/// <summary>
		/// The inner cell's area always shrinks by one pixel on each side, whichever edges are
		/// drawn.
		/// </summary>
		protected override void draw(Graphics g, Rectangle bounds)
		{
			// Draw border
			if ((_border & Border.Left) != 0)
				g.DrawLine(_pen, bounds.Left, bounds.Bottom, bounds.Left, bounds.Top);
			if ((_border & Border.Top) != 0)
				g.DrawLine(_pen, bounds.Left,bounds.Top, bounds.Right, bounds.Top);
			if ((_border & Border.Right) != 0)
				g.DrawLine(_pen, bounds.Right, bounds.Top, bounds.Right, bounds.Bottom);
			if ((_border & Border.Bottom) != 0)
				g.DrawLine(_pen, bounds.Right, bounds.Bottom, bounds.Left, bounds.Bottom);
			
			// Shrink bounds to accommodate border width
			bounds.Inflate(-1, -1);
			
			// Let internal cell draw
			_informationCell.Draw(g, bounds);
		}

		protected override Size measureSize(Graphics g, Size maxSize)
		{
			// The border adds one pixel per selected edge to the inner cell's measured size.
			Size size = _informationCell.MeasureSize(g, maxSize);

			// Add hte size of a border
			if ((_border & Border.Left) != 0)
				size.Width ++;
			if ((_border & Border.Top) != 0)
				size.Height ++;
			if ((_border & Border.Right) != 0)
				size.Width ++;
			if ((_border & Border.Bottom) != 0)
				size.Height ++;

			// Not bigger than the maximum available
			size.Width = Math.Min(size.Width, maxSize.Width);
			size.Height = Math.Min(size.Height, maxSize.Height);

			return size;
		}
	}
}
