using MelbeMex.Transport.GenericProtocol.Logistics;

namespace MelbeMex.Transport.CE.API
{
	/// <summary>
	/// A waypoint whose approach, arrival and departure the check-waypoint model reports.
	/// </summary>
	public interface ICheckWaypoint
	{
		void Approach();
		void Arrived();
		void Departed();

		ApproachNotification ApproachRequired { get; }
		Area ApproachArea { get; }
		Area ArrivedArea { get; }
		double Latitude { get; }
		double Longitude { get; }
		int ApproachDistance { get; }
		string WaypointName { get; }
	}
}
