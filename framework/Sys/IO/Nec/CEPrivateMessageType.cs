namespace MelbeMex.Sys.IO.Nec
{
	/// <summary>
	/// The command in payload[0] of a CE_PRIVATE_COMMAND packet the NEC sends to the terminal.
	/// </summary>
	public enum CEPrivateMessageType : byte
	{
		POWER_OFF = 0x01,
		SCREEN_ON = 0x02,
		SCREEN_OFF = 0x03
	}
}
