using MelbeMex.Sys.IO;

namespace MelbeMex.Transport.GenericProtocol.Logistics.Jobs
{
	/// <summary>
	/// Tells the MCC the title and address of a leg the driver changed.
	/// </summary>
	public class UpdateLegInfoSegment : SegmentLayer
	{
		private int _jobDispatchId;
		private int _legId;
		private string _title;
		private string _address;

		public UpdateLegInfoSegment() : base((int)Commands.LogisticsSegmentTypes.UpdateLegInfo)
		{
		}

		/// <summary>
		/// Decodes the received segment at once, so the properties hold its values after
		/// construction.
		/// </summary>
		public UpdateLegInfoSegment(SegmentLayer segment) : base(segment)
		{
			DecodeData();
		}

		public int JobDispatchId { get { return _jobDispatchId; } set { _jobDispatchId = value; } }
		public int LegId { get { return _legId; } set { _legId = value; } }
		public string Title { get { return _title; } set { _title = value; } }
		public string Address { get { return _address; } set { _address = value; } }

		/// <summary>
		/// Two 4-byte ids come before the two strings. Keep this order the same as in Decode.
		/// </summary>
		protected override void Encode(ByteStreamWriter writer)
		{
			writer.Write4ByteInteger(_jobDispatchId);
			writer.Write4ByteInteger(_legId);
			WriteString(writer, _title);
			WriteString(writer, _address);
		}

		protected override void Decode(ByteStreamReader reader)
		{
			_jobDispatchId = reader.Read4ByteInteger();
			_legId = reader.Read4ByteInteger();
			_title = ReadString(reader);
			_address = ReadString(reader);
		}
	}
}
