using System;
using System.IO;
using System.Reflection;
using MelbeMex.Sys.Config;

namespace MelbeMex.Sys.Loader
{
	/// <summary>
	/// Creates objects whose type a configuration item names, either assembly-qualified
	/// ("Namespace.Type, Assembly") or as a bare full name searched in the loaded assemblies. An
	/// assembly that is not loaded yet is loaded from the program folder.
	/// </summary>
	public class TypeHelper
	{
		/// <summary>
		/// Creates the type named by the item classNameKey of the section with its parameterless
		/// constructor. No type name gives null; a name that cannot be resolved throws.
		/// </summary>
		public static object CreateConfiguredInstance(IConfigSection configSection, string classNameKey)
		{
			string typeName = configSection[classNameKey, (string)null];
			if (string.IsNullOrEmpty(typeName))
			{
				return null;
			}

			Type type = FindType(typeName.Trim());
			if (type == null)
			{
				throw new TypeLoadException(string.Format("Type '{0}' ({1} of section {2}) not found", typeName, classNameKey, configSection.Key));
			}
			return Activator.CreateInstance(type);
		}

		private static Type FindType(string typeName)
		{
			Type type = Type.GetType(typeName, false);
			if (type != null)
			{
				return type;
			}

			string fullName = typeName;
			string assemblyName = null;
			int comma = typeName.IndexOf(',');
			if (comma >= 0)
			{
				fullName = typeName.Substring(0, comma).Trim();
				assemblyName = typeName.Substring(comma + 1).Trim();
				comma = assemblyName.IndexOf(',');
				if (comma >= 0)
				{
					// Version, Culture, ... are not compared.
					assemblyName = assemblyName.Substring(0, comma).Trim();
				}
			}

			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				if (assemblyName == null || string.Equals(assembly.GetName().Name, assemblyName, StringComparison.OrdinalIgnoreCase))
				{
					type = assembly.GetType(fullName, false);
					if (type != null)
					{
						return type;
					}
				}
			}

			if (assemblyName != null)
			{
				foreach (string extension in new string[] { ".dll", ".exe" })
				{
					string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, assemblyName + extension);
					if (File.Exists(path))
					{
						return Assembly.LoadFrom(path).GetType(fullName, false);
					}
				}
			}
			return null;
		}
	}
}
