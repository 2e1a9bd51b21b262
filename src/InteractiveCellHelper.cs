using System.Collections;
using System.Drawing;

namespace MelbeMex.Transport.CE.Gui
{
	/// <summary>
	/// The interaction cells helper class
	/// </summary>
	public class InteractiveCellHelper
	{
		/// <summary>
		/// The mouse action delegate
		/// </summary>
		public delegate void InteractiveMouseAction(IInteractiveCell cell, InteractiveCellEventArgs args);

		/// <summary>
		/// The MouseDown interation
		/// </summary>
		public static void MouseDown(IInteractiveCell cell, InteractiveCellEventArgs args)
		{
			cell.MouseDown(args);
		}
		/// <summary>
		/// The MouseUp interation
		/// </summary>
		public static void MouseUp(IInteractiveCell cell, InteractiveCellEventArgs args)
		{
			cell.MouseUp(args);
		}
		/// <summary>
		/// The MouseClick interation
		/// </summary>
		public static void MouseClick(IInteractiveCell cell, InteractiveCellEventArgs args)
		{
			cell.MouseClick(args);
		}
		/// <summary>
		/// Adds to the list of cells which have been actioned
		/// </summary>
		public static void Include(IInteractiveCell cell, InteractiveCellEventArgs args)
		{
			// Only records the cell as handling this event; the cell itself is not called.
			args.ActionedCells.Add(cell);
		}
		/// <summary>
		/// Iterates through a set of IInformationCells and calls the given methods for the
		/// "interactive cells" only
		/// </summary>
		public static void Iterate(IEnumerable enumerable, InteractiveMouseAction callback, InteractiveCellEventArgs args, Point testPt)
		{
			IInteractiveCell interactiveCell;
			// foreach casts every element to IInformationCell, so an element of another type
			// throws InvalidCastException. Cells that are not interactive are skipped.
			foreach(IInformationCell cell in enumerable)
			{
				interactiveCell = cell as IInteractiveCell;
				if(interactiveCell != null)
				{
					// Hit testing uses LastBounds, so testPt must be in the same coordinates as
					// those bounds.
					if(cell.LastBounds.Contains(testPt.X, testPt.Y))
					{
						callback(interactiveCell, args);
					}
				}
			}
		}
		/// <summary>
		/// Iterates through a set of IInformationCells and calls the given methods for the
		/// "interactive cells" only
		/// </summary>
		public static void Iterate(IEnumerable enumerable, InteractiveMouseAction callback, InteractiveCellEventArgs args)
		{
			// Same as the other overload but with no hit test: every interactive cell gets the
			// callback.
			IInteractiveCell interactiveCell;
			foreach(IInformationCell cell in enumerable)
			{
				interactiveCell = cell as IInteractiveCell;
				if(interactiveCell != null)
				{
					callback(interactiveCell, args);
				}
			}
		}
	}

}
