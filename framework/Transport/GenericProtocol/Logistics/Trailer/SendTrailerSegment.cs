using MelbeMex.Sys.IO;
using MelbeMex.Transport.GenericProtocol.Logistics.Lists;

namespace MelbeMex.Transport.GenericProtocol.Logistics.Trailer
{
	/// <summary>
	/// MCC to terminal: the trailer asked for by a TrailerRequestSegment.
	/// </summary>
	public class SendTrailerSegment : SegmentLayer
	{
		private TrailerItem _trailerItem;

		public SendTrailerSegment()
			: base((int)Commands.LogisticsSegmentTypes.TrailerRequestReply)
		{
		}

		public SendTrailerSegment(SegmentLayer segment)
			: base(segment)
		{
			DecodeData();
		}

		#region Properties

		public TrailerItem TrailerItem
		{
			get { return _trailerItem; }
			set { _trailerItem = value; }
		}

		#endregion

		protected override void Encode(ByteStreamWriter writer)
		{
			// TrailerItem must be set before encoding. Its id, name and ESN are written in that
			// order.
			writer.Write4ByteInteger(_trailerItem.ItemId);
			WriteString(writer, _trailerItem.Name);
			WriteBytes(writer, _trailerItem.TrailerEsn);
		}

		protected override void Decode(ByteStreamReader reader)
		{
			int itemId = reader.Read4ByteInteger();
			string name = ReadString(reader);
			// The ESN is read last, to match Encode, and the item is built only once all three
			// fields are read.
			_trailerItem = new TrailerItem(itemId, name, ReadBytes(reader));
		}
	}
}
