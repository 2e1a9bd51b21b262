namespace MelbeMex.Transport.GenericProtocol.Logistics.Jobs
{
	/// <summary>
	/// The kind of a leg action (and of its completed action); it goes on the wire as one byte
	/// before the action.
	/// </summary>
	public enum LegActionTypes
	{
		Pickup = 0,
		Delivery = 1,
		Question = 2
	}
}
