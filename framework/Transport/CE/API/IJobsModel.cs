using MelbeMex.Transport.GenericProtocol.Logistics.Lists;

namespace MelbeMex.Transport.CE.API
{
	/// <summary>
	/// Jobs and the lists they use.
	/// </summary>
	public interface IJobsModel : IModel
	{
		event IJobsModelEvent OnDriverMessageReadChanged;
		event IJobsModelEvent OnJobReadChanged;

		/// <summary>
		/// The driver's own email list, separate from FleetEmailAddressList below.
		/// </summary>
		ListId GetDriversEmailAddressListId(int driverId);

		/// <summary>
		/// Reference lists that job screens choose from.
		/// </summary>
		IList DelayReasons { get; }
		IList DeliveryQuestions { get; }
		IList Divisions { get; }
		IList DriverEmailAddressList { get; }
		IList FleetEmailAddressList { get; }
		IList FuelStations { get; }
		IList JobTemplates { get; }
		IList PalletTypes { get; }
		IList PickupQuestions { get; }
		IList PredefinedMessages { get; }
		IList RejectReasons { get; }
		IList Trailers { get; }
		IList VehicleUsages { get; }
		/// <summary>
		/// Read flags, whose changes OnJobReadChanged and OnDriverMessageReadChanged report.
		/// </summary>
		bool UnreadJobs { get; }
		bool UnreadMessages { get; }
		string JobsScreenName { get; }
	}
}
