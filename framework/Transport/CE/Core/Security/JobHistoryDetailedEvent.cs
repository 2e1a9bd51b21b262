using MelbeMex.Transport.GenericProtocol.Logistics.Jobs.History;

namespace MelbeMex.Transport.CE.Core.Security
{
	/// <summary>
	/// One past job in full, as asked for (SendRequestDetailedJobHistory).
	/// </summary>
	public delegate void JobHistoryDetailedEvent(SendJobHistoryDetailedSegment history);
}
