namespace MelbeMex.Transport.GenericProtocol.Logistics.Jobs.Pallets
{
	/// <summary>
	/// A number of pallets of one pallet type (an item id of the pallet types list).
	/// </summary>
	public class PalletLoad
	{
		private int _palletType;
		private int _count;

		public int PalletType { get { return _palletType; } set { _palletType = value; } }
		public int Count { get { return _count; } set { _count = value; } }
	}
}
