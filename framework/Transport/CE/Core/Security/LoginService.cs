using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using log4net;
using MelbeMex.Sys.Config;
using MelbeMex.Sys.Services;
using MelbeMex.Transport.CE.API;

namespace MelbeMex.Transport.CE.Core.Security
{
	/// <summary>
	/// The "LoginService" service: the login providers (child sections, e.g. MccLoginProvider)
	/// by name. Callers log in, ask who is logged in and hear every provider's login changes
	/// through OnLoginStatusChanged.
	/// </summary>
	public class LoginService : IService
	{
		private static readonly ILog _log = LogManager.GetLogger(typeof(LoginService));

		private string _name;
		private readonly Dictionary<string, ILoginProvider> _providers = new Dictionary<string, ILoginProvider>();
		private readonly List<IProvider> _providerList = new List<IProvider>();

		public event LoginStatusChanged OnLoginStatusChanged;

		#region IService Members

		public string Name { get { return _name; } }

		public void Initialise(string name, IConfigSection configSection)
		{
			_name = name;
		}

		/// <summary>
		/// Takes a login provider configured as a child section of this service.
		/// </summary>
		public void AddProvider(IProvider provider)
		{
			ILoginProvider loginProvider = provider as ILoginProvider;
			if (loginProvider == null)
			{
				// The provider is checked before anything is registered, so a rejected provider
				// leaves the service unchanged.
				throw new ArgumentException(string.Format("{0} is not a login provider", provider.GetType().FullName));
			}
			// A second provider with the same name replaces the first in the lookup. Both stay in
			// the list, though, so both are enumerated and disposed, and both still raise status
			// changes.
			_providers[provider.Name] = loginProvider;
			_providerList.Add(provider);
			// The service subscribes only after the provider is registered, so a status change it
			// forwards names a provider that GetProvider can find.
			loginProvider.OnLoginStatusChanged += ProviderLoginStatusChanged;
		}

		public string VersionNumber { get { return string.Format("{0}.{1}", MajorNumber, MinorNumber); } }

		/// <summary>
		/// These version numbers come from the assembly of the runtime type, so a subclass in
		/// another assembly reports that assembly's version.
		/// </summary>
		public int MajorNumber { get { return GetType().Assembly.GetName().Version.Major; } }

		public int MinorNumber { get { return GetType().Assembly.GetName().Version.Minor; } }

		public DateTime Date
		{
			get { return new FileInfo(GetType().Assembly.Location).LastWriteTime; }
		}

		public IEnumerator GetEnumerator()
		{
			return _providerList.GetEnumerator();
		}

		public void Dispose()
		{
			// Providers are disposed in the order they were added. Their events stay subscribed
			// and the collections are not cleared.
			foreach (IProvider provider in _providerList)
			{
				provider.Dispose();
			}
		}

		#endregion

		private void ProviderLoginStatusChanged(string providerName, LoginResult result)
		{
			// Copied to a local first, so a handler removed on another thread between the check
			// and the call cannot cause a NullReferenceException.
			LoginStatusChanged handler = OnLoginStatusChanged;
			if (handler != null)
			{
				handler(providerName, result);
			}
		}

		private ILoginProvider GetProvider(string loginProvider)
		{
			ILoginProvider provider;
			// A null or unknown name is logged and gives null. Each caller then falls back: Login
			// does nothing, UsersLoggedIn returns an empty array, and the flags return false.
			if (loginProvider == null || !_providers.TryGetValue(loginProvider, out provider))
			{
				_log.ErrorFormat("No login provider {0}", loginProvider);
				return null;
			}
			return provider;
		}

		/// <summary>
		/// Starts a login with the provider (null user name and password: the provider asks).
		/// </summary>
		public void Login(string loginProvider, object username, object password)
		{
			ILoginProvider provider = GetProvider(loginProvider);
			if (provider != null)
			{
				// A non-string argument becomes null here, the same as passing none.
				provider.Login(username as string, password as string);
			}
		}

		public IUser[] UsersLoggedIn(string loginProvider)
		{
			ILoginProvider provider = GetProvider(loginProvider);
			return provider != null ? provider.UsersLoggedIn() : new IUser[0];
		}

		public bool EnforceTimeSyncBeforeLogin(string loginProvider)
		{
			ILoginProvider provider = GetProvider(loginProvider);
			return provider != null && provider.EnforceTimeSyncBeforeLogin;
		}

		public bool SaveLoginStateBetweenReboots(string loginProvider)
		{
			ILoginProvider provider = GetProvider(loginProvider);
			return provider != null && provider.SaveLoginStateBetweenReboots;
		}

		public void LogoutAllUsersAllProviders()
		{
			// This walks the name lookup, so adding a provider during the loop throws
			// InvalidOperationException.
			foreach (ILoginProvider provider in _providers.Values)
			{
				provider.LogoutAllUsers();
			}
		}
	}
}
