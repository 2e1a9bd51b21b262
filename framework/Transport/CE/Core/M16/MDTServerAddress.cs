using System.Net;

namespace MelbeMex.Transport.CE.Core.M16
{
	/// <summary>
	/// The M16 reported the MDT server address.
	/// </summary>
	public delegate void MDTServerAddress(IPEndPoint address);
}
