using MelbeMex.Sys.Services;

namespace MelbeMex.Sys.IO.Nec
{
	/// <summary>
	/// The link to the NEC co-processor (service "NEC"): packets it receives, acknowledgements of
	/// the packets the terminal sent, and sending.
	/// </summary>
	public interface INECComs : IService
	{
		event PacketHandler PacketReceived;
		event PacketHandler AckPacketReceived;
		void SendPacket(NECPacket necPacket, int retries);
	}
}
