namespace MelbeMex.Transport.CE.Core.Security
{
	/// <summary>
	/// A list arrived from the MCC (data is the list).
	/// </summary>
	public delegate void ListReceivedEvent(object data);
}
