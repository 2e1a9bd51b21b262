using System.Collections.Generic;

namespace MelbeMex.Transport.GenericProtocol.Logistics.Jobs.Pallets
{
	/// <summary>
	/// The action of a pickup leg: the pallets to pick up for a division.
	/// </summary>
	public class PalletsPickupAction : ILegAction
	{
		private int _legActionId;
		private int _legId;
		private ActionStatus _status;
		private int _divisionId;
		private List<PalletLoad> _pallets = new List<PalletLoad>();

		public LegActionTypes LegActionType { get { return LegActionTypes.Pickup; } }
		public int LegActionId { get { return _legActionId; } set { _legActionId = value; } }
		public int LegId { get { return _legId; } set { _legId = value; } }
		public ActionStatus Status { get { return _status; } set { _status = value; } }
		public int DivisionId { get { return _divisionId; } set { _divisionId = value; } }
		public List<PalletLoad> Pallets { get { return _pallets; } }
	}
}
