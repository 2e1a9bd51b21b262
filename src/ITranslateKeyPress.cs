namespace MelbeMex.Transport.CE.Gui
{
	/// <summary>
	/// Translate keypress interface
	/// </summary>
	public interface ITranslateKeyPress
	{
		/// <summary>
		/// Translate
		/// </summary>
		bool Translate(char keyASCII);
	}
}
