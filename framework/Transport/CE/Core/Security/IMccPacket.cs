namespace MelbeMex.Transport.CE.Core.Security
{
	/// <summary>
	/// A packet queued to the MCC: its bytes and, when a message was split into parts, the part
	/// number (1-based) and the number of parts (1 for an unsplit message).
	/// </summary>
	public interface IMccPacket
	{
		byte[] Payload { get; set; }
		int PacketNumber { get; set; }
		int PacketTotal { get; set; }
	}
}
