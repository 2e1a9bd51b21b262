using System.Collections.Generic;

namespace MelbeMex.Transport.GenericProtocol.Logistics.Jobs.Pallets
{
	/// <summary>
	/// The action of a delivery leg: the pallets to deliver and the pallets to take in exchange.
	/// </summary>
	public class PalletsDeliveryAction : ILegAction
	{
		private int _legActionId;
		private int _legId;
		private ActionStatus _status;
		private int _divisionId;
		private List<PalletLoad> _pallets = new List<PalletLoad>();
		private List<PalletLoad> _exchangePallets = new List<PalletLoad>();

		public LegActionTypes LegActionType { get { return LegActionTypes.Delivery; } }
		public int LegActionId { get { return _legActionId; } set { _legActionId = value; } }
		public int LegId { get { return _legId; } set { _legId = value; } }
		public ActionStatus Status { get { return _status; } set { _status = value; } }
		public int DivisionId { get { return _divisionId; } set { _divisionId = value; } }
		public List<PalletLoad> Pallets { get { return _pallets; } }
		public List<PalletLoad> ExchangePallets { get { return _exchangePallets; } }
	}
}
