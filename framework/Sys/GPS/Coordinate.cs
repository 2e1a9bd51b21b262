using System;

namespace MelbeMex.Sys.GPS
{
	/// <summary>
	/// A latitude or longitude, held in decimal degrees (south and west negative).
	/// </summary>
	public class Coordinate
	{
		private double _decimalDegrees;

		public Coordinate(double decimalDegrees)
		{
			_decimalDegrees = decimalDegrees;
		}

		/// <summary>
		/// The value in the NMEA form ddmm.mmmm (degrees * 100 + minutes), sign kept:
		/// -37.5 gives -3730.0.
		/// </summary>
		public double DegreesDecimalMinutes
		{
			get
			{
				double value = Math.Abs(_decimalDegrees);
				double degrees = Math.Floor(value);
				double minutes = (value - degrees) * 60.0;
				return Math.Sign(_decimalDegrees) * (degrees * 100.0 + minutes);
			}
		}
	}
}
