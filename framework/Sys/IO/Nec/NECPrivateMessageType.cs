namespace MelbeMex.Sys.IO.Nec
{
	/// <summary>
	/// The command in payload[0] of a NEC_PRIVATE_COMMAND packet the terminal sends to the NEC.
	/// </summary>
	public enum NECPrivateMessageType : byte
	{
		PING_SLOS = 0x01
	}
}
