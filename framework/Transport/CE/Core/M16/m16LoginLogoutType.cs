namespace MelbeMex.Transport.CE.Core.M16
{
	/// <summary>
	/// How a driver login or logout reported to the M16 came about.
	/// </summary>
	public enum m16LoginLogoutType
	{
		MCC_PROMPTED,
		MCC,
		MCC_MANDATORY_LOG_OUT,
		MCC_FORCED_LOG_OUT
	}
}
