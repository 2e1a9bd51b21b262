using System.Collections.Generic;
using MelbeMex.Sys.IO;

namespace MelbeMex.Transport.GenericProtocol.Logistics.Jobs
{
	/// <summary>
	/// Legs the MCC adds to jobs on the terminal, each naming its job by dispatch id.
	/// </summary>
	public class AddLegsSegment : JobSegmentLayer
	{
		private int _allocationId;
		private List<ILeg> _legs = new List<ILeg>();

		public AddLegsSegment() : base((int)Commands.LogisticsSegmentTypes.AddLegs)
		{
		}

		public AddLegsSegment(SegmentLayer segment) : base(segment)
		{
			DecodeData();
		}

		public int AllocationId { get { return _allocationId; } set { _allocationId = value; } }
		public List<ILeg> Legs { get { return _legs; } set { _legs = value; } }

		protected override void Encode(ByteStreamWriter writer)
		{
			writer.Write4ByteInteger(_allocationId);
			WriteLegs(writer, _legs);
		}

		protected override void Decode(ByteStreamReader reader)
		{
			_allocationId = reader.Read4ByteInteger();
			_legs = ReadLegs(reader);
		}
	}
}
