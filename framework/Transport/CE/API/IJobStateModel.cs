namespace MelbeMex.Transport.CE.API
{
	/// <summary>
	/// Model holding the current job state.
	/// </summary>
	public interface IJobStateModel : IModel
	{
		event CurrentJobStateChanged OnJobStateChanged;

		IJobState CurrentState { get; }
	}
}
