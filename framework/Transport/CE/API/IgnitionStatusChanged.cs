namespace MelbeMex.Transport.CE.API
{
	/// <summary>
	/// The ignition state changed.
	/// </summary>
	public delegate void IgnitionStatusChanged(TriStateStatus ignition);
}
