using MelbeMex.Sys.IO;

namespace MelbeMex.Transport.GenericProtocol.Logistics.Message
{
	/// <summary>
	/// Terminal to MCC: the driver's reply to a message.
	/// </summary>
	public class MessageReplySegment : SegmentLayer
	{
		private int _messageId;
		private string _message;

		public MessageReplySegment()
			: base((int)Commands.LogisticsSegmentTypes.MessageReply)
		{
		}

		public MessageReplySegment(SegmentLayer segment)
			: base(segment)
		{
			DecodeData();
		}

		#region Properties

		public int MessageId
		{
			get { return _messageId; }
			set { _messageId = value; }
		}

		public string Message
		{
			get { return _message; }
			set { _message = value; }
		}

		#endregion

		/// <summary>
		/// The id comes before the text, and Decode reads them in that order. Swapping them would
		/// read the text's bytes as the id.
		/// </summary>
		protected override void Encode(ByteStreamWriter writer)
		{
			writer.Write4ByteInteger(_messageId);
			WriteString(writer, _message);
		}

		protected override void Decode(ByteStreamReader reader)
		{
			_messageId = reader.Read4ByteInteger();
			_message = ReadString(reader);
		}
	}
}
