namespace MelbeMex.Transport.CE.Core.Security
{
	/// <summary>
	/// The MCC reported an error: its code, text and the data it concerns.
	/// </summary>
	public delegate void ErrorMessageEvent(int errorCode, string errorMessage, string associatedData);
}
