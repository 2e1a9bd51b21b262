namespace MelbeMex.Transport.CE.API
{
	/// <summary>
	/// The mute state changed.
	/// </summary>
	public delegate void MuteChanged(bool mute);
}
