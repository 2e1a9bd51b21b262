namespace MelbeMex.Transport.CE.API
{
	/// <summary>
	/// Model that checks GPS fixes against waypoints.
	/// </summary>
	public interface ICheckWaypointModel : IModel
	{
		void AddCheckWaypoint(ICheckWaypoint waypoint);
		void RemoveAll<T>();
	}
}
