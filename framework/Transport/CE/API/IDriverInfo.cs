using System;

namespace MelbeMex.Transport.CE.API
{
	/// <summary>
	/// Details of the driver currently logged in.
	/// </summary>
	public interface IDriverInfo
	{
		int DriverId { get; }
		int LoginId { get; }
		int PinNumber { get; }
		DateTime LastLogin { get; }
		string DriverName { get; }
	}
}
