using System;

namespace MelbeMex.Transport.CE.Core.Security
{
	/// <summary>
	/// A message for the driver arrived from the MCC: its id and text, whether a reply is wanted,
	/// the sender's name, address and phone, a position (0 when none) and its expiry
	/// (DateTime.MinValue when none).
	/// </summary>
	public delegate void DriverMessageEvent(int messageId, string message, bool replyRequired, string name, string address, string phoneNumber, double latitude, double longitude, DateTime expiryDate);
}
