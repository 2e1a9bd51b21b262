using MelbeMex.Sys.IO;

namespace MelbeMex.Transport.GenericProtocol.Logistics.Message
{
	/// <summary>
	/// Terminal to MCC: a free-form message the driver writes.
	/// </summary>
	public class MessageSendSegment : SegmentLayer
	{
		private string _message;

		public MessageSendSegment()
			: base((int)Commands.LogisticsSegmentTypes.MessageSend)
		{
		}

		public MessageSendSegment(SegmentLayer segment)
			: base(segment)
		{
			DecodeData();
		}

		#region Properties

		public string Message
		{
			get { return _message; }
			set { _message = value; }
		}

		#endregion

		/// <summary>
		/// The message string is the whole payload, and Decode reads back a single string.
		/// </summary>
		protected override void Encode(ByteStreamWriter writer)
		{
			WriteString(writer, _message);
		}

		protected override void Decode(ByteStreamReader reader)
		{
			_message = ReadString(reader);
		}
	}
}
