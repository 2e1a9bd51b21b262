namespace MelbeMex.Sys.IO.Nec
{
	/// <summary>
	/// The type byte of a packet on the link to the NEC co-processor.
	/// </summary>
	public enum MessageType : byte
	{
		ACK = 0x01,
		CommandRecord = 0x10,
		CE_PRIVATE_COMMAND = 0x20,
		NEC_PRIVATE_COMMAND = 0x21
	}
}
