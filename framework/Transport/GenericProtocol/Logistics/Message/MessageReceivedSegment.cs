using MelbeMex.Sys.IO;

namespace MelbeMex.Transport.GenericProtocol.Logistics.Message
{
	/// <summary>
	/// Terminal to MCC: a message has reached the terminal.
	/// </summary>
	public class MessageReceivedSegment : SegmentLayer
	{
		private int _messageId;

		public MessageReceivedSegment()
			: base((int)Commands.LogisticsSegmentTypes.MessageReceived)
		{
		}

		public MessageReceivedSegment(SegmentLayer segment)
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

		#endregion

		/// <summary>
		/// This is the same layout as MessageReadSegment. Only the segment type tells the two
		/// apart.
		/// </summary>
		protected override void Encode(ByteStreamWriter writer)
		{
			writer.Write4ByteInteger(_messageId);
		}

		protected override void Decode(ByteStreamReader reader)
		{
			_messageId = reader.Read4ByteInteger();
		}
	}
}
