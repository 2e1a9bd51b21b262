using System;

namespace MelbeMex.Sys.IO.Nec
{
	/// <summary>
	/// A packet of the link to the NEC co-processor: a message type and its payload. On the link
	/// it is the type byte, the payload length (2 bytes, most significant first) and the payload.
	/// </summary>
	public class NECPacket
	{
		private MessageType _messageType;
		private byte[] _payload;

		public NECPacket(MessageType messageType, byte[] payload)
		{
			_messageType = messageType;
			_payload = payload ?? new byte[0];
		}

		public MessageType MessageType
		{
			get { return _messageType; }
		}

		public byte[] Payload
		{
			get { return _payload; }
		}

		public byte[] ToByte()
		{
			byte[] frame = new byte[3 + _payload.Length];
			frame[0] = (byte)_messageType;
			frame[1] = (byte)(_payload.Length >> 8);
			frame[2] = (byte)_payload.Length;
			Array.Copy(_payload, 0, frame, 3, _payload.Length);
			return frame;
		}
	}
}
