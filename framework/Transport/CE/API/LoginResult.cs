namespace MelbeMex.Transport.CE.API
{
	/// <summary>
	/// Outcome of a login or logout: the user, the resulting status and, when the change failed,
	/// the reason.
	/// </summary>
	public class LoginResult
	{
		private string _failedMessage;
		private IUser _user;
		private LoginStatus _status;

		/// <summary>
		/// A successful status change.
		/// </summary>
		public LoginResult(IUser user, LoginStatus status)
			: this(null, user, status)
		{
		}

		/// <summary>
		/// A failed status change; failedMessage says why.
		/// </summary>
		public LoginResult(string failedMessage, IUser user, LoginStatus status)
		{
			_failedMessage = failedMessage;
			_user = user;
			_status = status;
		}

		public string FailedMessage
		{
			get { return _failedMessage; }
		}

		public IUser User
		{
			get { return _user; }
		}

		public LoginStatus Status
		{
			get { return _status; }
		}

		/// <summary>
		/// True when there is no failed message.
		/// </summary>
		public bool IsStatusChangeSuccessful
		{
			get { return _failedMessage == null; }
		}
	}
}
