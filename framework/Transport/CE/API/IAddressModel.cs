using MelbeMex.Transport.GenericProtocol.Logistics.Lists;

namespace MelbeMex.Transport.CE.API
{
	/// <summary>
	/// Address books model.
	/// </summary>
	public interface IAddressModel : IModel
	{
		/// <summary>
		/// The driver's own address list, separate from FleetAddressListId below.
		/// </summary>
		ListId GetDriverAddressListId(int driverId);

		ListId FleetAddressListId { get; }
	}
}
