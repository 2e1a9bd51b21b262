using MelbeMex.Transport.GenericProtocol.Logistics.Lists;

namespace MelbeMex.Transport.CE.API
{
	/// <summary>
	/// Raised when a list has been downloaded.
	/// </summary>
	public delegate void ListDownloaded(IList list);
}
