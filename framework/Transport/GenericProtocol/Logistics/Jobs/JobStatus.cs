namespace MelbeMex.Transport.GenericProtocol.Logistics.Jobs
{
	/// <summary>
	/// The status of a job.
	/// </summary>
	public enum JobStatus
	{
		Normal = 0,
		Started = 1,
		Completed = 2,
		Cancelled = 3
	}
}
