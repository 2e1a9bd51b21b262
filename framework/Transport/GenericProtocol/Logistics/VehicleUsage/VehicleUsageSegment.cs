using MelbeMex.Sys.IO;
using MelbeMex.Transport.GenericProtocol.Logistics.Lists;

namespace MelbeMex.Transport.GenericProtocol.Logistics.VehicleUsage
{
	/// <summary>
	/// Terminal to MCC: the start or end of a vehicle usage from the vehicle usage list.
	/// </summary>
	public class VehicleUsageSegment : SegmentLayer
	{
		private ListId _vehicleUsageListId;
		private int _vehicleUsageId;
		private bool _startVehicleUsage;
		private int _odometer;
		private int _totalFuel;

		public VehicleUsageSegment()
			: base((int)Commands.LogisticsSegmentTypes.VehicleUsage)
		{
		}

		public VehicleUsageSegment(SegmentLayer segment)
			: base(segment)
		{
			DecodeData();
		}

		#region Properties

		public ListId VehicleUsageListId
		{
			get { return _vehicleUsageListId; }
			set { _vehicleUsageListId = value; }
		}

		public int VehicleUsageId
		{
			get { return _vehicleUsageId; }
			set { _vehicleUsageId = value; }
		}

		public bool StartVehicleUsage
		{
			get { return _startVehicleUsage; }
			set { _startVehicleUsage = value; }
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

		protected override void Encode(ByteStreamWriter writer)
		{
			WriteListId(writer, _vehicleUsageListId);
			writer.Write4ByteInteger(_vehicleUsageId);
			WriteBool(writer, _startVehicleUsage);
			writer.Write4ByteInteger(_odometer);
			writer.Write4ByteInteger(_totalFuel);
		}

		protected override void Decode(ByteStreamReader reader)
		{
			_vehicleUsageListId = ReadListId(reader);
			_vehicleUsageId = reader.Read4ByteInteger();
			_startVehicleUsage = ReadBool(reader);
			_odometer = reader.Read4ByteInteger();
			_totalFuel = reader.Read4ByteInteger();
		}
	}
}
