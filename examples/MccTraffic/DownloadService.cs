using System;
using System.Collections;
using System.Collections.Generic;
using MelbeMex.Services.DownloadUpdates;
using MelbeMex.Sys.Config;
using MelbeMex.Transport.CE.API;

namespace MelbeMex.Examples.MccTraffic
{
	/// <summary>
	/// The terminal's software download service as the data handler finds it ("DownloadUpdates"):
	/// its providers by name (WinCE, NEC, ShellConfig).
	/// </summary>
	public class DownloadService : IDownloadUpdateService
	{
		private string _name;
		/// <summary>
		/// Keyed by each provider's Name.
		/// </summary>
		private readonly Dictionary<string, IDownloadUpdateProvider> _providers = new Dictionary<string, IDownloadUpdateProvider>();

		public string Name { get { return _name; } }

		public IDownloadUpdateProvider this[string providerName]
		{
			get
			{
				IDownloadUpdateProvider provider;
				// An unknown name gives null, not an exception.
				_providers.TryGetValue(providerName, out provider);
				return provider;
			}
		}

		public void Initialise(string name, IConfigSection configSection)
		{
			_name = name;
		}

		public void AddProvider(IDownloadUpdateProvider provider)
		{
			// A provider with a name already held replaces the earlier one.
			_providers[provider.Name] = provider;
		}

		public string VersionNumber { get { return "1.0"; } }
		public int MajorNumber { get { return 1; } }
		public int MinorNumber { get { return 0; } }
		public DateTime Date { get { return DateTime.MinValue; } }

		public IEnumerator GetEnumerator()
		{
			// Lets callers iterate the providers with foreach.
			return _providers.Values.GetEnumerator();
		}

		public void Dispose()
		{
		}
	}
}
