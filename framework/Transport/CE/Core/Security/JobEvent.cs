using MelbeMex.Transport.GenericProtocol.Logistics.Jobs;

namespace MelbeMex.Transport.CE.Core.Security
{
	/// <summary>
	/// A job arrived from the MCC with its legs and actions; originalDispatchId is the id it was first dispatched under (0 when none).
	/// </summary>
	public delegate void JobEvent(IJob job, int originalDispatchId);
}
