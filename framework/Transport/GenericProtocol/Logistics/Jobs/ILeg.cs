using System.Collections.Generic;

namespace MelbeMex.Transport.GenericProtocol.Logistics.Jobs
{
	/// <summary>
	/// One leg of a job: a site the vehicle goes to, the actions to do there and what was done.
	/// </summary>
	public interface ILeg
	{
		int DispatchId { get; }
		int LegId { get; }
		int LegNumber { get; }
		LegTypes LegType { get; }
		string Title { get; }
		LegStatus Status { get; }
		bool AutoComplete { get; }
		string Notes { get; }
		LegLocation Location { get; }
		LegTime Time { get; }
		List<ILegAction> LegActions { get; }
		List<ICompetedAction> CompletedActions { get; }
	}
}
