using System.Windows.Forms;

namespace MelbeMex.Transport.CE.Gui
{
	/// <summary>
	/// Left in for future compatibility - may not be needed
	/// </summary>
	internal interface IKeyboardConsumer
	{
		/// <summary>
		/// Receives a single key as a Windows Forms Keys value.
		/// </summary>
		void ConsumeKey(System.Windows.Forms.Keys key);
	}
}
