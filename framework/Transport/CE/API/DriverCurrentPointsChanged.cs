namespace MelbeMex.Transport.CE.API
{
	/// <summary>
	/// The driver's points changed.
	/// </summary>
	public delegate void DriverCurrentPointsChanged(IDriverPoints driverPoints);
}
