namespace MelbeMex.Sys.IO.Nec
{
	/// <summary>
	/// Handles a packet; sets handled to true when it dealt with it.
	/// </summary>
	public delegate void PacketHandler(NECPacket necPacket, ref bool handled);
}
