namespace MelbeMex.Transport.CE.Core.Security
{
	/// <summary>
	/// A list that belongs to an owner (a fleet or a driver) arrived from the MCC.
	/// </summary>
	public delegate void OwnerListReceivedEvent(object data, int ownerId);
}
