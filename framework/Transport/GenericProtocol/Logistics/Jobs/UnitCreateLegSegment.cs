using MelbeMex.Sys.IO;
using MelbeMex.Transport.GenericProtocol.Logistics.Lists;

namespace MelbeMex.Transport.GenericProtocol.Logistics.Jobs
{
	/// <summary>
	/// Sends the MCC a leg the driver created on the terminal, with the customer it goes to.
	/// </summary>
	public class UnitCreateLegSegment : JobSegmentLayer
	{
		private ILeg _leg;
		private int _customerId;
		private ListId _customerListId;
		private int _odometer;
		private int _totalFuel;

		public UnitCreateLegSegment() : base((int)Commands.LogisticsSegmentTypes.UnitCreateLeg)
		{
		}

		/// <summary>
		/// Decodes the received segment at once, so the properties hold its values after
		/// construction.
		/// </summary>
		public UnitCreateLegSegment(SegmentLayer segment) : base(segment)
		{
			DecodeData();
		}

		public ILeg Leg { get { return _leg; } set { _leg = value; } }
		public int CustomerId { get { return _customerId; } set { _customerId = value; } }
		public ListId CustomerListId { get { return _customerListId; } set { _customerListId = value; } }
		public int Odometer { get { return _odometer; } set { _odometer = value; } }
		public int TotalFuel { get { return _totalFuel; } set { _totalFuel = value; } }

		/// <summary>
		/// The leg is written first by the shared leg helper, and its length decides where the
		/// customer starts. Keep this order the same as in Decode.
		/// </summary>
		protected override void Encode(ByteStreamWriter writer)
		{
			WriteLeg(writer, _leg);
			writer.Write4ByteInteger(_customerId);
			WriteListId(writer, _customerListId);
			writer.Write4ByteInteger(_odometer);
			writer.Write4ByteInteger(_totalFuel);
		}

		protected override void Decode(ByteStreamReader reader)
		{
			_leg = ReadLeg(reader);
			_customerId = reader.Read4ByteInteger();
			_customerListId = ReadListId(reader);
			_odometer = reader.Read4ByteInteger();
			_totalFuel = reader.Read4ByteInteger();
		}
	}
}
