namespace MelbeMex.Transport.CE.Core.Security
{
	/// <summary>
	/// State of the link to the MCC: not connected, connected, or (when the unit has a satellite
	/// modem and no connection) on the satellite channel, where packets are slow. SLV is the other
	/// name of the satellite state.
	/// </summary>
	public enum CommsState
	{
		Offline = 0,
		Online = 1,
		Satellite = 2,

		SLV = Satellite
	}
}
