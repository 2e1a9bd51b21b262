namespace MelbeMex.Transport.CE.Core.Security
{
	/// <summary>
	/// Where a data handler is in a login: no login outstanding, login packet sent and not yet
	/// acknowledged, or login packet acknowledged and the response awaited (keep-alives count the
	/// wait). The two handlers spell the states differently; each pair is one value.
	/// </summary>
	public enum MccDataHandlerLoginStatus
	{
		NotInProgress = 0,
		LoginPacketPending = 1,
		LoginPacketLatched = 2,

		NOT_LOGIN = NotInProgress,
		AWAITNG_LOGIN_REPLY = LoginPacketPending,
		AWAITING_KEEPALIVE_ACK = LoginPacketLatched
	}
}
