using MelbeMex.Transport.GenericProtocol.Logistics.Lists;

namespace MelbeMex.Transport.CE.API
{
	/// <summary>
	/// Asks whether a list is still in use; a handler sets isBeingUsed to keep it.
	/// </summary>
	public delegate void IsListBeingUsed(ListId listId, ref bool isBeingUsed);
}
