using MelbeMex.Sys.IO;

namespace MelbeMex.Transport.GenericProtocol.Logistics.Message
{
	/// <summary>
	/// Terminal to MCC: the driver has read a message.
	/// </summary>
	public class MessageReadSegment : SegmentLayer
	{
		private int _messageId;

		public MessageReadSegment()
			: base((int)Commands.LogisticsSegmentTypes.MessageRead)
		{
		}

		public MessageReadSegment(SegmentLayer segment)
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
		/// The 4-byte message id is the whole payload, and Decode reads back exactly that.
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
