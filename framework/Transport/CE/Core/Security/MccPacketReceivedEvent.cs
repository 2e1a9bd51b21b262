using System;

namespace MelbeMex.Transport.CE.Core.Security
{
	/// <summary>
	/// A packet from the MCC has been handled (when, and which kind); the only notice of the
	/// packets that go elsewhere, such as version numbers and downloads.
	/// </summary>
	public delegate void MccPacketReceivedEvent(DateTime received, MCCPacketType packetType);
}
