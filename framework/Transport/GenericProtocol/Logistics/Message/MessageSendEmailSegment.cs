using MelbeMex.Sys.IO;

namespace MelbeMex.Transport.GenericProtocol.Logistics.Message
{
	/// <summary>
	/// Terminal to MCC: an email the driver writes.
	/// </summary>
	public class MessageSendEmailSegment : SegmentLayer
	{
		private string _emailAddress;
		private string _message;

		public MessageSendEmailSegment()
			: base((int)Commands.LogisticsSegmentTypes.MessageSendEmail)
		{
		}

		public MessageSendEmailSegment(SegmentLayer segment)
			: base(segment)
		{
			DecodeData();
		}

		#region Properties

		public string EmailAddress
		{
			get { return _emailAddress; }
			set { _emailAddress = value; }
		}

		public string Message
		{
			get { return _message; }
			set { _message = value; }
		}

		#endregion

		/// <summary>
		/// Two strings go back to back, address first and then the message. Nothing on the wire
		/// marks which is which, so Decode must keep this order.
		/// </summary>
		protected override void Encode(ByteStreamWriter writer)
		{
			WriteString(writer, _emailAddress);
			WriteString(writer, _message);
		}

		protected override void Decode(ByteStreamReader reader)
		{
			_emailAddress = ReadString(reader);
			_message = ReadString(reader);
		}
	}
}
