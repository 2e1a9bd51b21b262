namespace MelbeMex.Transport.CE.API
{
	/// <summary>
	/// A user known to a login provider.
	/// </summary>
	public interface IUser
	{
		string UserName { get; }
		string Password { get; }
	}
}
