using System.Collections.Generic;

namespace MelbeMex.Transport.CE.Core.Security
{
	/// <summary>
	/// The MCC deleted legs of a job; message is its text for the driver (null when none; protocol 2 sends the leg reference).
	/// </summary>
	public delegate void DeleteLegEvent(int dispatchId, List<int> legIds, string message);
}
