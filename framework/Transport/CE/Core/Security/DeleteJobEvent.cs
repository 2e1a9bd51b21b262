namespace MelbeMex.Transport.CE.Core.Security
{
	/// <summary>
	/// The MCC cancelled a job; message is its text for the driver (null when none; protocol 2 sends the job reference).
	/// </summary>
	public delegate void DeleteJobEvent(int dispatchId, string message);
}
