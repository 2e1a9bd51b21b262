using MelbeMex.Transport.CE.API;
using MelbeMex.Transport.CE.Core;

namespace MelbeMex.Transport.GenericProtocol.Logistics
{
	/// <summary>
	/// The zone of a waypoint: a position is in it when its distance from the location's centre
	/// is no more than the location's radius.
	/// </summary>
	public class Area
	{
		private Location _location;

		public Area(Location location, ICheckWaypoint owner)
		{
			_location = location;
		}

		public Location Location
		{
			get { return _location; }
		}

		public bool InArea(double latitude, double longitude)
		{
			double distance = Utility.DistanceBetweenPoints(_location.CentrePoint.Latitude, _location.CentrePoint.Longitude, latitude, longitude);
			return distance <= _location.Radius;
		}
	}
}
