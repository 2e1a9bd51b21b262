namespace MelbeMex.Transport.GenericProtocol.Logistics.PreDefinedFunction
{
	/// <summary>
	/// The functions the MCC can start on the terminal.
	/// </summary>
	public enum PredefinedFunction
	{
		RebootWinCE = 1,
		SendConfigFile = 2,
		SendLogFile = 3,
		SendDataUsageLogFile = 4,
		RunScript = 5,
		RetrieveFile = 6,
		ClearCachedLogin = 7
	}
}
