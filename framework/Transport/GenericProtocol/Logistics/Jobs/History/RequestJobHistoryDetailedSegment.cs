using MelbeMex.Sys.IO;

namespace MelbeMex.Transport.GenericProtocol.Logistics.Jobs.History
{
	/// <summary>
	/// Asks the MCC for one job of the history in full.
	/// </summary>
	public class RequestJobHistoryDetailedSegment : SegmentLayer
	{
		/// <summary>
		/// The dispatch id of one job, such as one taken from a SendJobHistorySegment list.
		/// </summary>
		private int _dispatchId;

		public RequestJobHistoryDetailedSegment() : base((int)Commands.LogisticsSegmentTypes.RequestDetailedJobHistory)
		{
		}

		public RequestJobHistoryDetailedSegment(SegmentLayer segment) : base(segment)
		{
			DecodeData();
		}

		public int DispatchId { get { return _dispatchId; } set { _dispatchId = value; } }

		protected override void Encode(ByteStreamWriter writer)
		{
			writer.Write4ByteInteger(_dispatchId);
		}

		protected override void Decode(ByteStreamReader reader)
		{
			_dispatchId = reader.Read4ByteInteger();
		}
	}
}
