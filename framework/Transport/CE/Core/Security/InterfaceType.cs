namespace MelbeMex.Transport.CE.Core.Security
{
	/// <summary>
	/// The kind of interface a data handler speaks to the MCC: the generic protocol of a mobile
	/// unit, or the byte protocol of a data terminal.
	/// </summary>
	public enum InterfaceType
	{
		DataTerminal,
		Mobile
	}
}
