using System.Collections.Generic;

namespace MelbeMex.Transport.GenericProtocol.Logistics.Jobs.Pallets
{
	/// <summary>
	/// A pallets job: a pickup leg and its delivery legs, the trailers and load type of the job.
	/// </summary>
	public class PalletsJob : IJob
	{
		private int _dispatchId;
		private int _jobReferenceInt;
		private string _jobReference;
		private string _title;
		private string _docketNumber;
		private string _loadType;
		private JobStatus _status;
		private bool _createRejectItemsLeg;
		private List<int> _trailerIds = new List<int>();
		private List<ILeg> _legs = new List<ILeg>();

		public int DispatchId { get { return _dispatchId; } set { _dispatchId = value; } }
		public int JobReferenceInt { get { return _jobReferenceInt; } set { _jobReferenceInt = value; } }
		public string JobReference { get { return _jobReference; } set { _jobReference = value; } }
		public string Title { get { return _title; } set { _title = value; } }
		public string DocketNumber { get { return _docketNumber; } set { _docketNumber = value; } }
		public string LoadType { get { return _loadType; } set { _loadType = value; } }
		public JobStatus Status { get { return _status; } set { _status = value; } }
		public bool CreateRejectItemsLeg { get { return _createRejectItemsLeg; } set { _createRejectItemsLeg = value; } }
		/// <summary>
		/// TrailerIds and Legs have getters only, so fill them in place. Legs keeps the order in
		/// which AddLeg was called.
		/// </summary>
		public List<int> TrailerIds { get { return _trailerIds; } }
		public List<ILeg> Legs { get { return _legs; } }

		/// <summary>
		/// Appends with no check for null, duplicates or leg type.
		/// </summary>
		public void AddLeg(ILeg leg)
		{
			_legs.Add(leg);
		}
	}
}
