namespace MelbeMex.Transport.GenericProtocol.Logistics
{
	/// <summary>
	/// A position: latitude and longitude in the units the GPS fixes give (DegreesDecimalMinutes).
	/// </summary>
	public class LatLong
	{
		private double _latitude;
		private double _longitude;

		public LatLong(double latitude, double longitude)
		{
			_latitude = latitude;
			_longitude = longitude;
		}

		public double Latitude
		{
			get { return _latitude; }
		}

		public double Longitude
		{
			get { return _longitude; }
		}
	}
}
