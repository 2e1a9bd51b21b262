namespace MelbeMex.Transport.CE.API
{
	/// <summary>
	/// The current job state changed.
	/// </summary>
	public delegate void CurrentJobStateChanged(IJobState currentState);
}
