using System.Collections.Generic;
using MelbeMex.Transport.GenericProtocol.Logistics.Jobs;

namespace MelbeMex.Transport.CE.Core.Security
{
	/// <summary>
	/// Legs the MCC added to jobs (each leg names its job by DispatchId).
	/// </summary>
	public delegate void LegsEvent(List<ILeg> legs);
}
