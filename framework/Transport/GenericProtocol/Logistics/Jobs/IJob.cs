namespace MelbeMex.Transport.GenericProtocol.Logistics.Jobs
{
	/// <summary>
	/// A job the MCC dispatched to the vehicle (or the driver created), named by its dispatch id.
	/// </summary>
	public interface IJob
	{
		int DispatchId { get; }
		int JobReferenceInt { get; }
		string JobReference { get; }
		string Title { get; }
		string DocketNumber { get; }
	}
}
