namespace MelbeMex.Transport.CE.API
{
	/// <summary>
	/// Jobs model state change.
	/// </summary>
	public delegate void IJobsModelEvent(IJobsModel jobsModel);
}
