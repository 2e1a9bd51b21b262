namespace MelbeMex.Transport.CE.Gui
{
    /// <summary>
    /// A text event that carries no sender; OnText below uses TextEvent instead.
    /// </summary>
    public delegate void StringTextEvent(string text);

    public interface ITextEventProvider
	{
		/// <summary>
		/// Uses TextEvent, which passes the sender along with the text.
		/// </summary>
		event TextEvent OnText;
	}
}
