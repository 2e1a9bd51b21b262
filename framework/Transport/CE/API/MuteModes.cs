namespace MelbeMex.Transport.CE.API
{
	/// <summary>
	/// Audio mute mode of the terminal.
	/// </summary>
	public enum MuteModes
	{
		None,
		iMute,
		iMuteWithUISocket
	}
}
