namespace MelbeMex.Transport.GenericProtocol.Downloads
{
	/// <summary>
	/// What a download holds: a WinCE image, NEC co-processor firmware or the shell configuration.
	/// </summary>
	public enum DownloadTypes
	{
		WinCE = 1,
		NEC = 2,
		ShellConfig = 3
	}
}
