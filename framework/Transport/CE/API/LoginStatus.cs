namespace MelbeMex.Transport.CE.API
{
	/// <summary>
	/// Login state of a user or data handler.
	/// </summary>
	public enum LoginStatus
	{
		Error,
		LoggedIn,
		LoggedOut,
		/// <summary>The data handlers' name for a forced or failed cached logout; the same value as Error.</summary>
		NotLoggedIn = Error
	}
}
