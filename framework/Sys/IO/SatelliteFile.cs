using System;
using System.IO;

namespace MelbeMex.Sys.IO
{
	/// <summary>
	/// Finds the files that lie beside the program (configuration, theme, fonts, images).
	/// </summary>
	public class SatelliteFile
	{
		/// <summary>
		/// A rooted path is returned as it is; a bare or relative name is taken relative to the
		/// program's folder. Windows-style '\' separators are turned into the platform's.
		/// </summary>
		public static string ResolveFileName(string s)
		{
			string path = s.Replace('\\', Path.DirectorySeparatorChar);
			if (Path.IsPathRooted(path))
			{
				return path;
			}
			return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path);
		}
	}
}
