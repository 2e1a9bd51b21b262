using System.IO;
using MelbeMex.Sys.IO;

namespace MelbeMex.Transport.GenericProtocol.Logistics.Lists
{
	/// <summary>
	/// MCC to terminal: one list. DefaultList marks one of the fleet's standard lists (handled by
	/// its type); OwnerId is the fleet or driver an address, phone or email book belongs to. The
	/// list goes as its encoded bytes (length-prefixed); a question or POI list comes back as
	/// QuestionList or PoiList.
	/// </summary>
	public class SendListSegment : SegmentLayer
	{
		private IList _list;
		private bool _defaultList;
		private int _ownerId;

		public SendListSegment() : base((int)Commands.LogisticsSegmentTypes.SendList)
		{
		}

		public SendListSegment(SegmentLayer segment) : base(segment)
		{
			DecodeData();
		}

		public IList List
		{
			get { return _list; }
			set { _list = value; }
		}

		public bool DefaultList
		{
			get { return _defaultList; }
			set { _defaultList = value; }
		}

		public int OwnerId
		{
			get { return _ownerId; }
			set { _ownerId = value; }
		}

		protected override void Encode(ByteStreamWriter writer)
		{
			WriteBool(writer, _defaultList);
			writer.Write4ByteInteger(_ownerId);
			using (MemoryStream stream = new MemoryStream())
			{
				_list.Encode(stream);
				WriteBytes(writer, stream.ToArray());
			}
		}

		protected override void Decode(ByteStreamReader reader)
		{
			_defaultList = ReadBool(reader);
			_ownerId = reader.Read4ByteInteger();
			byte[] rawData = ReadBytes(reader);
			switch (Lists.List.PeekListType(rawData, 0))
			{
				case ListTypes.Question:
					_list = new QuestionList();
					break;
				case ListTypes.Poi:
					_list = new PoiList();
					break;
				default:
					_list = new List();
					break;
			}
			int offset = 0;
			_list.Decode(rawData, ref offset);
		}
	}
}
