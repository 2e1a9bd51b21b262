namespace MelbeMex.Transport.CE.API
{
	/// <summary>
	/// A provider that can tell who the current driver is.
	/// </summary>
	public interface IDriverInfoProvider
	{
		IDriverInfo GetDriverInfo();
	}
}
