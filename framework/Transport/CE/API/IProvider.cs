using System;
using MelbeMex.Sys;
using MelbeMex.Sys.Config;

namespace MelbeMex.Transport.CE.API
{
	/// <summary>
	/// A named provider created from configuration and owned by a service.
	/// </summary>
	public interface IProvider : IVersion, IDisposable
	{
		string Name { get; }

		void Initialise(string name, IConfigSection configSection);
	}
}
