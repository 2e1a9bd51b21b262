using MelbeMex.Sys.IO;

namespace MelbeMex.Transport.GenericProtocol.Logistics.Jobs
{
	/// <summary>
	/// The MCC cancels a job, with a message for the driver (empty for none).
	/// </summary>
	public class CancelJobSegment : SegmentLayer
	{
		private int _allocationId;
		private int _dispatchId;
		private string _message;

		public CancelJobSegment() : base((int)Commands.LogisticsSegmentTypes.CancelJob)
		{
		}

		public CancelJobSegment(SegmentLayer segment) : base(segment)
		{
			DecodeData();
		}

		public int AllocationId { get { return _allocationId; } set { _allocationId = value; } }
		public int DispatchId { get { return _dispatchId; } set { _dispatchId = value; } }
		public string Message { get { return _message; } set { _message = value; } }

		/// <summary>
		/// AllocationId comes before DispatchId, and Decode reads them in the same order.
		/// </summary>
		protected override void Encode(ByteStreamWriter writer)
		{
			writer.Write4ByteInteger(_allocationId);
			writer.Write4ByteInteger(_dispatchId);
			WriteString(writer, _message);
		}

		protected override void Decode(ByteStreamReader reader)
		{
			_allocationId = reader.Read4ByteInteger();
			_dispatchId = reader.Read4ByteInteger();
			_message = ReadString(reader);
		}
	}
}
