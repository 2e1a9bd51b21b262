namespace MelbeMex.Transport.CE.API.Events
{
	/// <summary>
	/// State of an alert: Start (created, not yet shown), AcknowledgedStart (the creator took the
	/// start), Showing (on screen), Stopped (finished).
	/// </summary>
	public enum AlertStatus
	{
		Start,
		AcknowledgedStart,
		Showing,
		Stopped
	}
}
