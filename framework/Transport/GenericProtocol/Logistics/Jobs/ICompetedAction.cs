namespace MelbeMex.Transport.GenericProtocol.Logistics.Jobs
{
	/// <summary>
	/// What was done in one leg action; LegActionType is the kind of the action it completes.
	/// </summary>
	public interface ICompetedAction
	{
		int LegActionId { get; }
		LegActionTypes LegActionType { get; }
	}
}
