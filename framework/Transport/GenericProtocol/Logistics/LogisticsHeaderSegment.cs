using System;
using MelbeMex.Sys.IO;

namespace MelbeMex.Transport.GenericProtocol.Logistics
{
	/// <summary>
	/// Terminal to MCC: the header before every logistics segment: driver, fleet and vehicle, and
	/// the last GPS fix with the seconds between it and the event (DeviceTimer).
	/// </summary>
	public class LogisticsHeaderSegment : SegmentLayer
	{
		private int _driverId;
		private int _fleet;
		private int _vehicle;
		/// <summary>
		/// Defaults to DateTime.MinValue, which is not a real fix time, until a value is set or
		/// decoded.
		/// </summary>
		private DateTime _gpsTime = DateTime.MinValue;
		private int _deviceTimer;
		private double _latitude;
		private double _longitude;
		private int _heading;
		private int _speed;

		public LogisticsHeaderSegment()
			: base((int)Commands.LogisticsSegmentTypes.LogisticsHeader)
		{
		}

		public LogisticsHeaderSegment(SegmentLayer segment)
			: base(segment)
		{
			// The segment is decoded as it is built, so the properties hold the received values as
			// soon as the constructor returns.
			DecodeData();
		}

		#region Properties

		public int DriverId
		{
			get { return _driverId; }
			set { _driverId = value; }
		}

		public int Fleet
		{
			get { return _fleet; }
			set { _fleet = value; }
		}

		public int Vehicle
		{
			get { return _vehicle; }
			set { _vehicle = value; }
		}

		public DateTime GpsTime
		{
			get { return _gpsTime; }
			set { _gpsTime = value; }
		}

		public int DeviceTimer
		{
			get { return _deviceTimer; }
			set { _deviceTimer = value; }
		}

		public double Latitude
		{
			get { return _latitude; }
			set { _latitude = value; }
		}

		public double Longitude
		{
			get { return _longitude; }
			set { _longitude = value; }
		}

		public int Heading
		{
			get { return _heading; }
			set { _heading = value; }
		}

		public int Speed
		{
			get { return _speed; }
			set { _speed = value; }
		}

		#endregion

		/// <summary>
		/// The order here is the wire layout, and Decode reads the same fields in the same order.
		/// Moving one field shifts every field after it.
		/// </summary>
		protected override void Encode(ByteStreamWriter writer)
		{
			writer.Write4ByteInteger(_driverId);
			writer.Write4ByteInteger(_fleet);
			writer.Write4ByteInteger(_vehicle);
			WriteDateTime(writer, _gpsTime);
			writer.Write4ByteInteger(_deviceTimer);
			WriteDouble(writer, _latitude);
			WriteDouble(writer, _longitude);
			writer.Write4ByteInteger(_heading);
			writer.Write4ByteInteger(_speed);
		}

		protected override void Decode(ByteStreamReader reader)
		{
			_driverId = reader.Read4ByteInteger();
			_fleet = reader.Read4ByteInteger();
			_vehicle = reader.Read4ByteInteger();
			_gpsTime = ReadDateTime(reader);
			_deviceTimer = reader.Read4ByteInteger();
			_latitude = ReadDouble(reader);
			_longitude = ReadDouble(reader);
			_heading = reader.Read4ByteInteger();
			_speed = reader.Read4ByteInteger();
		}
	}
}
