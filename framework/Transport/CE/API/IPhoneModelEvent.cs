namespace MelbeMex.Transport.CE.API
{
	/// <summary>
	/// Phone model state change.
	/// </summary>
	public delegate void IPhoneModelEvent(IPhoneModel phoneModel);
}
