namespace MelbeMex.Transport.CE.API
{
	/// <summary>
	/// Map that can speak text.
	/// </summary>
	public interface IMap
	{
		void Speak(string speach, int v, bool timeDelayRequired);
	}
}
