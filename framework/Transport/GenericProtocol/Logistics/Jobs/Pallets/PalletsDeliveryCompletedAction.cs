using System.Collections.Generic;
using MelbeMex.Transport.GenericProtocol.Logistics.Lists;

namespace MelbeMex.Transport.GenericProtocol.Logistics.Jobs.Pallets
{
	/// <summary>
	/// What was done at a delivery leg: the pallets delivered, rejected (with a reason of RejectListId),
	/// exchanged (with their order number) and returned.
	/// </summary>
	public class PalletsDeliveryCompletedAction : ICompetedAction
	{
		private int _legActionId;
		private bool _isReturnRejectedItemsLeg;
		private ListId _palletListId;
		private ListId _rejectListId;
		private int _rejectReasonId;
		private string _exchangedPalletsOrderNumber;
		/// <summary>
		/// The four lists are created with the object and get-only, so ReadPallets fills them in
		/// place. On the wire they go Pallets, RejectedPallets, ExchangedPallets, ReturnedPallets.
		/// </summary>
		private List<PalletLoad> _pallets = new List<PalletLoad>();
		private List<PalletLoad> _rejectedPallets = new List<PalletLoad>();
		private List<PalletLoad> _exchangedPallets = new List<PalletLoad>();
		private List<PalletLoad> _returnedPallets = new List<PalletLoad>();

		/// <summary>
		/// Always Delivery, so WriteCompletedAction casts this object to
		/// PalletsDeliveryCompletedAction and writes no DivisionId for it.
		/// </summary>
		public LegActionTypes LegActionType { get { return LegActionTypes.Delivery; } }
		public int LegActionId { get { return _legActionId; } set { _legActionId = value; } }
		public bool IsReturnRejectedItemsLeg { get { return _isReturnRejectedItemsLeg; } set { _isReturnRejectedItemsLeg = value; } }
		public ListId PalletListId { get { return _palletListId; } set { _palletListId = value; } }
		public ListId RejectListId { get { return _rejectListId; } set { _rejectListId = value; } }
		public int RejectReasonId { get { return _rejectReasonId; } set { _rejectReasonId = value; } }
		public string ExchangedPalletsOrderNumber { get { return _exchangedPalletsOrderNumber; } set { _exchangedPalletsOrderNumber = value; } }
		public List<PalletLoad> Pallets { get { return _pallets; } }
		public List<PalletLoad> RejectedPallets { get { return _rejectedPallets; } }
		public List<PalletLoad> ExchangedPallets { get { return _exchangedPallets; } }
		public List<PalletLoad> ReturnedPallets { get { return _returnedPallets; } }
	}
}
