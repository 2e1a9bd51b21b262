using MelbeMex.Sys.IO;
using MelbeMex.Transport.GenericProtocol.Logistics.Lists;

namespace MelbeMex.Transport.GenericProtocol.Logistics.Message
{
	/// <summary>
	/// Terminal to MCC: a predefined message, by its list and item id.
	/// </summary>
	public class MessageSendPreDefinedSegment : SegmentLayer
	{
		private ListId _predefinedListId;
		private int _messageId;

		public MessageSendPreDefinedSegment()
			: base((int)Commands.LogisticsSegmentTypes.MessageSendPreDefined)
		{
		}

		public MessageSendPreDefinedSegment(SegmentLayer segment)
			: base(segment)
		{
			DecodeData();
		}

		#region Properties

		public ListId PredefinedListId
		{
			get { return _predefinedListId; }
			set { _predefinedListId = value; }
		}

		public int MessageId
		{
			get { return _messageId; }
			set { _messageId = value; }
		}

		#endregion

		/// <summary>
		/// The list id is written before the item id, and Decode reads them in the same order. The
		/// item id identifies a message only together with its list.
		/// </summary>
		protected override void Encode(ByteStreamWriter writer)
		{
			WriteListId(writer, _predefinedListId);
			writer.Write4ByteInteger(_messageId);
		}

		protected override void Decode(ByteStreamReader reader)
		{
			_predefinedListId = ReadListId(reader);
			_messageId = reader.Read4ByteInteger();
		}
	}
}
