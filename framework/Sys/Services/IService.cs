using System;
using System.Collections;
using MelbeMex.Sys.Config;

namespace MelbeMex.Sys.Services
{
	/// <summary>
	/// A service created from a "Services" configuration section. Enumerating it gives its
	/// providers (IProvider).
	/// </summary>
	public interface IService : IVersion, IDisposable, IEnumerable
	{
		string Name { get; }
		void Initialise(string name, IConfigSection configSection);
	}
}
