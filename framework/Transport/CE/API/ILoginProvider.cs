namespace MelbeMex.Transport.CE.API
{
	/// <summary>
	/// A provider that logs users in and out for the login service.
	/// </summary>
	public interface ILoginProvider
	{
		void Login(string username, string password);
		IUser IsLoggedIn(string username);
		IUser[] UsersLoggedIn();
		void Logout(string username);
		void LogoutAllUsers();

		event LoginStatusChanged OnLoginStatusChanged;

		bool IsLoginInProcess { get; }
		bool SaveLoginStateBetweenReboots { get; set; }
		bool EnforceTimeSyncBeforeLogin { get; }
	}
}
