using System.Collections.Generic;

namespace MelbeMex.Transport.GenericProtocol.Logistics.Jobs.Pallets
{
	/// <summary>
	/// A leg where pallets of a job are delivered: a delivery action and a question action. A return-
	/// rejected-items leg takes rejected pallets back.
	/// </summary>
	public class PalletsDeliveryLeg : ILeg
	{
		private int _dispatchId;
		private int _legId;
		private int _legNumber;
		private string _title;
		private LegStatus _status;
		private bool _autoComplete;
		private string _notes;
		/// <summary>
		/// Location and Time start as empty objects, so they are not null unless a setter assigns
		/// null.
		/// </summary>
		private LegLocation _location = new LegLocation();
		private LegTime _time = new LegTime();
		private bool _isReturnRejectedItemsLeg;
		private string _exchangePalletOrderNo;
		private List<int> _previousCompletedLegs = new List<int>();
		private List<ILegAction> _legActions = new List<ILegAction>();
		private List<ICompetedAction> _completedActions = new List<ICompetedAction>();

		/// <summary>
		/// The leg type is fixed to Delivery and cannot be set. A return-rejected-items leg reports
		/// Delivery too, so tell it apart by IsReturnRejectedItemsLeg.
		/// </summary>
		public LegTypes LegType { get { return LegTypes.Delivery; } }
		public int DispatchId { get { return _dispatchId; } set { _dispatchId = value; } }
		public int LegId { get { return _legId; } set { _legId = value; } }
		public int LegNumber { get { return _legNumber; } set { _legNumber = value; } }
		public string Title { get { return _title; } set { _title = value; } }
		public LegStatus Status { get { return _status; } set { _status = value; } }
		public bool AutoComplete { get { return _autoComplete; } set { _autoComplete = value; } }
		public string Notes { get { return _notes; } set { _notes = value; } }
		public LegLocation Location { get { return _location; } set { _location = value; } }
		public LegTime Time { get { return _time; } set { _time = value; } }
		public bool IsReturnRejectedItemsLeg { get { return _isReturnRejectedItemsLeg; } set { _isReturnRejectedItemsLeg = value; } }
		public string ExchangePalletOrderNo { get { return _exchangePalletOrderNo; } set { _exchangePalletOrderNo = value; } }
		/// <summary>
		/// The three lists have getters only. Callers fill them in place, and the leg keeps the
		/// same list instances for its life.
		/// </summary>
		public List<int> PreviousCompletedLegs { get { return _previousCompletedLegs; } }
		public List<ILegAction> LegActions { get { return _legActions; } }
		public List<ICompetedAction> CompletedActions { get { return _completedActions; } }

		/// <summary>
		/// Appends in call order. It does not check for null or for an action already in the list.
		/// </summary>
		public void AddLegAction(ILegAction legAction)
		{
			_legActions.Add(legAction);
		}
	}
}
