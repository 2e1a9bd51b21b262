using System;
using MelbeMex.Sys.Config;

namespace MelbeMex.Sys.Loader
{
	/// <summary>
	/// Creates objects whose type a configuration item names, assembly-qualified
	/// ("Namespace.Type, Assembly").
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

			Type type = Type.GetType(typeName.Trim(), false);
			if (type == null)
			{
				throw new TypeLoadException(string.Format("Type '{0}' ({1} of section {2}) not found", typeName, classNameKey, configSection.Key));
			}
			return Activator.CreateInstance(type);
		}
	}
}
