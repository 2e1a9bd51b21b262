using System.Windows.Forms;

namespace MelbeMex.Transport.CE.Gui
{
	/// <summary>
	/// Cell events
	/// </summary>
	/// <remarks>
	/// Handles mouse events
	/// </remarks>
	public interface IInteractiveCell
	{
		/// <summary>
		/// A 'mouse down' event occurred
		/// </summary>
		/// <param name="e">Mouse event args</param>
		void MouseDown(InteractiveCellEventArgs e);

		/// <summary>
		/// A 'mouse up' event occurred
		/// </summary>
		/// <param name="e">Mouse event args</param>
		void MouseUp(InteractiveCellEventArgs e);

		/// <summary>
		/// A 'mouse click' event occurred
		/// </summary>
		/// <param name="e">Mouse event args</param>
		void MouseClick(InteractiveCellEventArgs e);
	}
}
