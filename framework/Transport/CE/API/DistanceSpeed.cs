namespace MelbeMex.Transport.CE.API
{
	/// <summary>
	/// Unit used for distances and speeds.
	/// </summary>
	public enum DistanceSpeed
	{
		Kilometres,
		Miles
	}
}
