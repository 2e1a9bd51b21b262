using System;
using System.Collections.Specialized;
using System.Xml;

namespace MelbeMex.Sys.Config
{
	/// <summary>
	/// A named section of configuration: key/value items and child sections. A missing key or a
	/// value that does not parse gives the default passed to the indexer.
	/// </summary>
	public interface IConfigSection
	{
		string Key { get; }
		string this[string key, string defaultValue] { get; }
		int this[string key, int defaultValue] { get; }
		bool this[string key, bool defaultValue] { get; }

		/// <summary>The child section of that name, or null.</summary>
		IConfigSection GetConfigSection(string name);

		/// <summary>The child sections in file order.</summary>
		IConfigSection[] GetSections();

		/// <summary>The section's own items (the live collection, not a copy).</summary>
		NameValueCollection GetStrings();

		/// <summary>The XML element the section was read from (null for an in-memory section).</summary>
		XmlNode CustomNode { get; }

		/// <summary>Creates the type named by the item typeKey with its parameterless constructor.</summary>
		object CreateInstance(string typeKey);
	}
}
