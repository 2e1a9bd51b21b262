namespace MelbeMex.Transport.CE.API
{
	/// <summary>
	/// How a waypoint's approach is notified.
	/// </summary>
	public enum ApproachNotification
	{
		/// <summary>No approach notification (0, what PoiWayPoint returns).</summary>
		NeverApproach = 0,
		/// <summary>Approach reported when closer than ApproachDistance.</summary>
		ApproachDistance
	}
}
