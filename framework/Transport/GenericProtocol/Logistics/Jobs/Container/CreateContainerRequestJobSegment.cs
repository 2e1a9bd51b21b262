using System.Collections.Generic;
using MelbeMex.Sys.IO;
using MelbeMex.Transport.GenericProtocol.Logistics.Lists;

namespace MelbeMex.Transport.GenericProtocol.Logistics.Jobs.Container
{
	/// <summary>
	/// Asks the MCC to create a job to fetch the given containers from a customer.
	/// </summary>
	public class CreateContainerRequestJobSegment : SegmentLayer
	{
		private int _customerId;
		private ListId _customerListId;
		private List<string> _containers = new List<string>();

		public CreateContainerRequestJobSegment() : base((int)Commands.LogisticsSegmentTypes.CreateContainerRequestJob)
		{
		}

		public CreateContainerRequestJobSegment(SegmentLayer segment) : base(segment)
		{
			DecodeData();
		}

		public int CustomerId { get { return _customerId; } set { _customerId = value; } }
		public ListId CustomerListId { get { return _customerListId; } set { _customerListId = value; } }
		/// <summary>
		/// There is no setter, so callers fill this list in place.
		/// </summary>
		public List<string> Containers { get { return _containers; } }

		protected override void Encode(ByteStreamWriter writer)
		{
			writer.Write4ByteInteger(_customerId);
			WriteListId(writer, _customerListId);
			// The count is written in two bytes, so no more containers than that field holds can
			// be sent.
			writer.Write2ByteInteger(_containers.Count);
			foreach (string container in _containers)
			{
				WriteString(writer, container);
			}
		}

		protected override void Decode(ByteStreamReader reader)
		{
			_customerId = reader.Read4ByteInteger();
			_customerListId = ReadListId(reader);
			// Appends to the existing list, which is empty on a newly built segment.
			int count = reader.Read2ByteInteger();
			for (int i = 0; i < count; i++)
			{
				_containers.Add(ReadString(reader));
			}
		}
	}
}
