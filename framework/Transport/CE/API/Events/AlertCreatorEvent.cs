namespace MelbeMex.Transport.CE.API.Events
{
	/// <summary>
	/// An alert creator adds or removes an alert.
	/// </summary>
	public delegate void AlertCreatorEvent(Alert alert);
}
