using MelbeMex.Transport.CE.API;
using MelbeMex.Transport.CE.Core.Security;

namespace MelbeMex.Transport.CE.Gui.Security
{
	/// <summary>
	/// This IUser can be put into the login service to indicate
	/// the user has logged in through a seperate process
	/// </summary>
	public class MccUser : IUser
	{
		private LoginResponseData _loginData;
		private string _username;
		private string _password;

		public MccUser(string username, string password, LoginResponseData loginData)
		{
			_username = username;
			_loginData = loginData;
			_password = password;
		}

		public string UserName
		{
			get { return _username; }
		}

		public string Password
		{
			get { return _password; }
		}

		public object AuthenticationCookie
		{
			// The cookie is the LoginResponseData passed to the constructor.
			get { return _loginData; }
		}
	}
}
