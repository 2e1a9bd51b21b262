namespace MelbeMex.Transport.GenericProtocol.Logistics.Jobs
{
	/// <summary>
	/// An action of a whole job (not of one leg).
	/// </summary>
	public interface IJobAction
	{
		int DispatchId { get; }
		int JobActionId { get; }
		int JobActionType { get; }
		ActionStatus Status { get; }
	}
}
