namespace MelbeMex.Transport.CE.API
{
	/// <summary>
	/// Login status of a login provider changed.
	/// </summary>
	public delegate void LoginStatusChanged(string providerName, LoginResult result);
}
