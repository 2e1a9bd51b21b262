namespace MelbeMex.Transport.GenericProtocol.Logistics.Jobs
{
	/// <summary>
	/// One action the driver does at a leg; LegActionType tells which kind it is.
	/// </summary>
	public interface ILegAction
	{
		int LegActionId { get; }
		int LegId { get; }
		LegActionTypes LegActionType { get; }
		ActionStatus Status { get; }
	}
}
