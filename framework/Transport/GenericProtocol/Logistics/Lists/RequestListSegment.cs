using MelbeMex.Sys.IO;

namespace MelbeMex.Transport.GenericProtocol.Logistics.Lists
{
	/// <summary>
	/// Terminal to MCC: asks for a list by id and version (version -1 for the latest).
	/// </summary>
	public class RequestListSegment : SegmentLayer
	{
		private ListId _id;

		public RequestListSegment() : base((int)Commands.LogisticsSegmentTypes.RequestList)
		{
		}

		public RequestListSegment(SegmentLayer segment) : base(segment)
		{
			DecodeData();
		}

		public ListId Id
		{
			get { return _id; }
			set { _id = value; }
		}

		protected override void Encode(ByteStreamWriter writer)
		{
			WriteListId(writer, _id);
		}

		protected override void Decode(ByteStreamReader reader)
		{
			_id = ReadListId(reader);
		}
	}
}
