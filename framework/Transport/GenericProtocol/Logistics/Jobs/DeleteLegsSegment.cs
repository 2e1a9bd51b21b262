using System.Collections.Generic;
using MelbeMex.Sys.IO;

namespace MelbeMex.Transport.GenericProtocol.Logistics.Jobs
{
	/// <summary>
	/// The MCC deletes legs of a job.
	/// </summary>
	public class DeleteLegsSegment : JobSegmentLayer
	{
		private int _allocationId;
		private int _dispatchId;
		private List<int> _legIds = new List<int>();

		public DeleteLegsSegment() : base((int)Commands.LogisticsSegmentTypes.DeleteLegs)
		{
		}

		public DeleteLegsSegment(SegmentLayer segment) : base(segment)
		{
			DecodeData();
		}

		public int AllocationId { get { return _allocationId; } set { _allocationId = value; } }
		public int DispatchId { get { return _dispatchId; } set { _dispatchId = value; } }
		/// <summary>
		/// These leg ids all belong to the one job named by DispatchId.
		/// </summary>
		public List<int> LegIds { get { return _legIds; } set { _legIds = value; } }

		protected override void Encode(ByteStreamWriter writer)
		{
			writer.Write4ByteInteger(_allocationId);
			writer.Write4ByteInteger(_dispatchId);
			// Written as a single int list after the two ids, and Decode reads it back in the same
			// place.
			WriteIntList(writer, _legIds);
		}

		protected override void Decode(ByteStreamReader reader)
		{
			_allocationId = reader.Read4ByteInteger();
			_dispatchId = reader.Read4ByteInteger();
			_legIds = ReadIntList(reader);
		}
	}
}
