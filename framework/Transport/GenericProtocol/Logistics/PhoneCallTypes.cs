namespace MelbeMex.Transport.GenericProtocol.Logistics
{
	/// <summary>
	/// The kind of a call log entry.
	/// </summary>
	public enum PhoneCallTypes
	{
		InboundCallStarted = 0,
		Pending = 1,
		OutboundCall = 2,
		TimeAddedQuickDial = 3,
		SMSSent = 4
	}
}
