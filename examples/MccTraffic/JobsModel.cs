using MelbeMex.Sys.Config;
using MelbeMex.Transport.CE.API;
using MelbeMex.Transport.CE.Gui;
using MelbeMex.Transport.GenericProtocol.Logistics.Lists;

namespace MelbeMex.Examples.MccTraffic
{
	/// <summary>
	/// The part of the terminal's jobs model the vehicle usage report reads: the id of its vehicle
	/// usage list (items VehicleUsageListId, VehicleUsageListVersion). It holds no jobs, and its
	/// other lists are empty, with id 0 version 0 (protocol 2's login reads every list's id).
	/// </summary>
	public class JobsModel : BaseModel, IJobsModel
	{
		private List _vehicleUsages = new List(ListTypes.VehicleUsages);
		private List _none = new List();

		// Nothing is ever read here, so these never fire.
		public event IJobsModelEvent OnDriverMessageReadChanged { add { } remove { } }
		public event IJobsModelEvent OnJobReadChanged { add { } remove { } }

		public override void Initialise(string name, IConfigSection configSection)
		{
			base.Initialise(name, configSection);
			_vehicleUsages.Id = new ListId(configSection["VehicleUsageListId", 0], configSection["VehicleUsageListVersion", 0]);
			_none.Id = new ListId(0, 0);
		}

		public ListId GetDriversEmailAddressListId(int driverId) { return null; }

		public IList VehicleUsages { get { return _vehicleUsages; } }
		public IList DelayReasons { get { return _none; } }
		public IList DeliveryQuestions { get { return _none; } }
		public IList Divisions { get { return _none; } }
		public IList DriverEmailAddressList { get { return _none; } }
		public IList FleetEmailAddressList { get { return _none; } }
		public IList FuelStations { get { return _none; } }
		public IList JobTemplates { get { return _none; } }
		public IList PalletTypes { get { return _none; } }
		public IList PickupQuestions { get { return _none; } }
		public IList PredefinedMessages { get { return _none; } }
		public IList RejectReasons { get { return _none; } }
		public IList Trailers { get { return _none; } }
		public bool UnreadJobs { get { return false; } }
		public bool UnreadMessages { get { return false; } }
		public string JobsScreenName { get { return null; } }
	}
}
