using MelbeMex.Sys.IO;
using MelbeMex.Transport.GenericProtocol.Logistics.Lists;

namespace MelbeMex.Transport.GenericProtocol.Logistics
{
	/// <summary>
	/// Terminal to MCC: a fuel purchase at a station of the fuel station list.
	/// </summary>
	public class FuelReportSegment : SegmentLayer
	{
		/// <summary>
		/// The station id names an entry of this list.
		/// </summary>
		private ListId _fuelStationListId;
		private int _fuelStationId;
		private float _pricePerLitre;
		private float _numberOfLitres;
		private float _totalCost;
		private int _odometer;
		private int _totalFuel;

		public FuelReportSegment()
			: base((int)Commands.LogisticsSegmentTypes.FuelReport)
		{
		}

		public FuelReportSegment(SegmentLayer segment)
			: base(segment)
		{
			DecodeData();
		}

		#region Properties

		public ListId FuelStationListId
		{
			get { return _fuelStationListId; }
			set { _fuelStationListId = value; }
		}

		public int FuelStationId
		{
			get { return _fuelStationId; }
			set { _fuelStationId = value; }
		}

		public float PricePerLitre
		{
			get { return _pricePerLitre; }
			set { _pricePerLitre = value; }
		}

		public float NumberOfLitres
		{
			get { return _numberOfLitres; }
			set { _numberOfLitres = value; }
		}

		/// <summary>
		/// The total is sent as set and is not derived here. A price of 1.5 for 40 litres does not
		/// make it 60.
		/// </summary>
		public float TotalCost
		{
			get { return _totalCost; }
			set { _totalCost = value; }
		}

		public int Odometer
		{
			get { return _odometer; }
			set { _odometer = value; }
		}

		public int TotalFuel
		{
			get { return _totalFuel; }
			set { _totalFuel = value; }
		}

		#endregion

		/// <summary>
		/// The wire order is list id, station id, price, litres, cost, odometer, then fuel total.
		/// Decode mirrors this order.
		/// </summary>
		protected override void Encode(ByteStreamWriter writer)
		{
			WriteListId(writer, _fuelStationListId);
			writer.Write4ByteInteger(_fuelStationId);
			WriteFloat(writer, _pricePerLitre);
			WriteFloat(writer, _numberOfLitres);
			WriteFloat(writer, _totalCost);
			writer.Write4ByteInteger(_odometer);
			writer.Write4ByteInteger(_totalFuel);
		}

		protected override void Decode(ByteStreamReader reader)
		{
			_fuelStationListId = ReadListId(reader);
			_fuelStationId = reader.Read4ByteInteger();
			_pricePerLitre = ReadFloat(reader);
			_numberOfLitres = ReadFloat(reader);
			_totalCost = ReadFloat(reader);
			_odometer = reader.Read4ByteInteger();
			_totalFuel = reader.Read4ByteInteger();
		}
	}
}
