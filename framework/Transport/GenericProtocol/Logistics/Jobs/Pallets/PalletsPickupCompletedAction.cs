using System.Collections.Generic;
using MelbeMex.Transport.GenericProtocol.Logistics.Lists;

namespace MelbeMex.Transport.GenericProtocol.Logistics.Jobs.Pallets
{
	/// <summary>
	/// What was picked up at a pickup leg: the pallets (of the pallet types list PalletListId) and the
	/// division.
	/// </summary>
	public class PalletsPickupCompletedAction : ICompetedAction
	{
		private int _legActionId;
		private int _divisionId;
		private ListId _palletListId;
		private List<PalletLoad> _pallets = new List<PalletLoad>();

		public LegActionTypes LegActionType { get { return LegActionTypes.Pickup; } }
		public int LegActionId { get { return _legActionId; } set { _legActionId = value; } }
		public int DivisionId { get { return _divisionId; } set { _divisionId = value; } }
		public ListId PalletListId { get { return _palletListId; } set { _palletListId = value; } }
		public List<PalletLoad> Pallets { get { return _pallets; } }
	}
}
