namespace MelbeMex.Transport.GenericProtocol.Logistics.Jobs
{
	/// <summary>
	/// The kind of a leg; it goes on the wire as one byte before the leg.
	/// </summary>
	public enum LegTypes
	{
		Pickup = 0,
		Delivery = 1
	}
}
