using MelbeMex.Transport.GenericProtocol.Logistics.Jobs.History;

namespace MelbeMex.Transport.CE.Core.Security
{
	/// <summary>
	/// The driver's jobs of the date range asked for (SendRequestJobHistory).
	/// </summary>
	public delegate void JobHistoryEvent(SendJobHistorySegment history);
}
