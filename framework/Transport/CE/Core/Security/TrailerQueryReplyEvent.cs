using MelbeMex.Transport.GenericProtocol.Logistics.Lists;

namespace MelbeMex.Transport.CE.Core.Security
{
	/// <summary>
	/// The MCC answered a trailer query with the trailer it knows.
	/// </summary>
	public delegate void TrailerQueryReplyEvent(TrailerItem trailer);
}
