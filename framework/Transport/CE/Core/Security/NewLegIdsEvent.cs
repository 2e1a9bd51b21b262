using MelbeMex.Transport.GenericProtocol.Logistics.Jobs;

namespace MelbeMex.Transport.CE.Core.Security
{
	/// <summary>
	/// The MCC's id for a leg the unit created (the reply names the unit's id and the MCC's).
	/// </summary>
	public delegate void NewLegIdsEvent(SendCreatedLegIdSegment reply);
}
