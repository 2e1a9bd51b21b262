using MelbeMex.Transport.GenericProtocol.Logistics.Jobs;

namespace MelbeMex.Transport.CE.Core.Security
{
	/// <summary>
	/// The MCC's id for a leg action the unit created.
	/// </summary>
	public delegate void NewLegActionIdsEvent(SendCreatedLegActionIdSegment reply);
}
