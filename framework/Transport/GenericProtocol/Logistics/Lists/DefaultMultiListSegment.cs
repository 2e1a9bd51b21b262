using MelbeMex.Sys.IO;

namespace MelbeMex.Transport.GenericProtocol.Logistics.Lists
{
	/// <summary>
	/// MCC to terminal: the fleet's default lists. Type, then a 2-byte count and each list id.
	/// </summary>
	public class DefaultMultiListSegment : SegmentLayer
	{
		private ListDefaultList _defaultMultiList = new ListDefaultList();

		public DefaultMultiListSegment() : base((int)Commands.LogisticsSegmentTypes.SendMultiList)
		{
		}

		public DefaultMultiListSegment(SegmentLayer segment) : base(segment)
		{
			DecodeData();
		}

		public ListDefaultList DefaultMultiList
		{
			get { return _defaultMultiList; }
			set { _defaultMultiList = value; }
		}

		/// <summary>
		/// Layout: one type byte, a 2-byte count, then each id. Decode reads it back in that order.
		/// </summary>
		protected override void Encode(ByteStreamWriter writer)
		{
			writer.WriteByte((byte)_defaultMultiList.Type);
			writer.Write2ByteInteger(_defaultMultiList.Lists.Count);
			foreach (ListId listId in _defaultMultiList.Lists)
			{
				WriteListId(writer, listId);
			}
		}

		protected override void Decode(ByteStreamReader reader)
		{
			// Decode builds a new ListDefaultList, so an instance set earlier through
			// DefaultMultiList is left unchanged.
			_defaultMultiList = new ListDefaultList();
			_defaultMultiList.Type = (ListFleetDefaultsMultiTypes)reader.ReadByte();
			int count = reader.Read2ByteInteger();
			for (int i = 0; i < count; i++)
			{
				_defaultMultiList.Lists.Add(ReadListId(reader));
			}
		}
	}
}
