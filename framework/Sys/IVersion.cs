using System;

namespace MelbeMex.Sys
{
	/// <summary>
	/// Version information of a component (service, provider, screen, shell).
	/// </summary>
	public interface IVersion
	{
		string VersionNumber { get; }
		int MajorNumber { get; }
		int MinorNumber { get; }
		DateTime Date { get; }
	}
}
