using MelbeMex.Sys.IO;

namespace MelbeMex.Transport.GenericProtocol.Logistics
{
	/// <summary>
	/// Terminal to MCC: acknowledges a job item by its allocation id.
	/// </summary>
	public class JobItemReceivedSegment : SegmentLayer
	{
		/// <summary>
		/// Echoes the AllocationId of the job item being acknowledged, such as that of a
		/// CreateJobSegment.
		/// </summary>
		private int _allocationId;

		public JobItemReceivedSegment()
			: base((int)Commands.LogisticsSegmentTypes.JobItemReceived)
		{
		}

		public JobItemReceivedSegment(SegmentLayer segment)
			: base(segment)
		{
			DecodeData();
		}

		#region Properties

		public int AllocationId
		{
			get { return _allocationId; }
			set { _allocationId = value; }
		}

		#endregion

		protected override void Encode(ByteStreamWriter writer)
		{
			writer.Write4ByteInteger(_allocationId);
		}

		protected override void Decode(ByteStreamReader reader)
		{
			_allocationId = reader.Read4ByteInteger();
		}
	}
}
