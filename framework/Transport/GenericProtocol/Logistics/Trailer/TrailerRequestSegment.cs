using MelbeMex.Sys.IO;
using MelbeMex.Transport.GenericProtocol.Logistics.Lists;

namespace MelbeMex.Transport.GenericProtocol.Logistics.Trailer
{
	/// <summary>
	/// Terminal to MCC: asks for a trailer by its id and ESN.
	/// </summary>
	public class TrailerRequestSegment : SegmentLayer
	{
		private TrailerItem _trailerItem;

		public TrailerRequestSegment()
			: base((int)Commands.LogisticsSegmentTypes.TrailerRequest)
		{
		}

		public TrailerRequestSegment(SegmentLayer segment)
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
			writer.Write4ByteInteger(_trailerItem.ItemId);
			WriteString(writer, _trailerItem.Name);
			WriteBytes(writer, _trailerItem.TrailerEsn);
		}

		protected override void Decode(ByteStreamReader reader)
		{
			int itemId = reader.Read4ByteInteger();
			string name = ReadString(reader);
			_trailerItem = new TrailerItem(itemId, name, ReadBytes(reader));
		}
	}
}
