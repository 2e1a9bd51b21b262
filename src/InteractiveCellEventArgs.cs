using System.Collections;
using System.Windows.Forms;

namespace MelbeMex.Transport.CE.Gui
{
	/// <summary>
	/// Carries one mouse event. Each cell that handles it adds itself to ActionedCells.
	/// </summary>
	public class InteractiveCellEventArgs
	{
		public readonly MouseEventArgs MouseEventArgs;
		public readonly ArrayList ActionedCells = new ArrayList();

		public InteractiveCellEventArgs(MouseEventArgs args)
		{
			MouseEventArgs = args;
		}
	}

}
