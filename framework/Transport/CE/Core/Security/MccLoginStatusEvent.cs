namespace MelbeMex.Transport.CE.Core.Security
{
	/// <summary>
	/// The login state on the MCC changed (login answered, logout acknowledged, forced logout);
	/// message is the reason or null.
	/// </summary>
	public delegate void MccLoginStatusEvent(bool success, string message);
}
