namespace MelbeMex.Transport.CE.API
{
	/// <summary>
	/// The distance unit setting changed.
	/// </summary>
	public delegate void DistanceSettingChanged(DistanceSpeed setting);
}
