using System;

namespace MelbeMex.Sys.GPS
{
	/// <summary>
	/// One position fix as an NMEA $GPRMC sentence gives it.
	/// </summary>
	public class GPRMCPosition
	{
		/// <summary>
		/// The NMEA mode indicator of the fix.
		/// </summary>
		public enum ModeIndicatorTypes
		{
			Autonomous,
			Differential,
			Estimated,
			Manual,
			Simulator,
			DataNotValid
		}

		private DateTime _utcDateTime;
		private Coordinate _latitude;
		private Coordinate _longitude;
		private double _speedAsKnots;
		private double _heading;
		private ModeIndicatorTypes _modeIndicator;

		public GPRMCPosition(DateTime utcDateTime, Coordinate latitude, Coordinate longitude, double speedAsKnots, double heading, ModeIndicatorTypes modeIndicator)
		{
			_utcDateTime = utcDateTime;
			_latitude = latitude;
			_longitude = longitude;
			_speedAsKnots = speedAsKnots;
			_heading = heading;
			_modeIndicator = modeIndicator;
		}

		public DateTime UTCDateTime { get { return _utcDateTime; } }
		public Coordinate Latitude { get { return _latitude; } }
		public Coordinate Longitude { get { return _longitude; } }
		public double SpeedAsKnots { get { return _speedAsKnots; } }
		/// <summary>Course over ground in degrees true.</summary>
		public double Heading { get { return _heading; } }
		public ModeIndicatorTypes ModeIndicator { get { return _modeIndicator; } }
	}
}
