using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Xml;
using MelbeMex.Sys.Loader;

namespace MelbeMex.Sys.Config
{
	/// <summary>
	/// A configuration section held in memory, either built in code (new ConfigurationSection(name))
	/// or read from a &lt;Section&gt; element of a configuration file. In the file a section holds
	/// &lt;Item Key=".." Value=".."/&gt; elements and child &lt;Section Name=".."&gt; elements; its
	/// other attributes (all but Name, Environment and Platform) are items too. An element with an
	/// Environment or Platform attribute that differs from the filter is left out. A later item
	/// with the same key replaces an earlier one; GetConfigSection finds the first section of a name.
	/// </summary>
	public class ConfigurationSection : IConfigSection
	{
		private const string SectionElement = "Section";
		private const string ItemElement = "Item";
		private const string NameAttribute = "Name";
		private const string KeyAttribute = "Key";
		private const string ValueAttribute = "Value";
		private const string EnvironmentAttribute = "Environment";
		private const string PlatformAttribute = "Platform";

		private string _key;
		private NameValueCollection _items = new NameValueCollection();
		private List<IConfigSection> _sections = new List<IConfigSection>();
		private XmlNode _node;

		public ConfigurationSection(string name)
		{
			_key = name;
		}

		/// <summary>
		/// Reads the section from its element, keeping only the elements that pass the filters
		/// (a null filter keeps everything).
		/// </summary>
		private ConfigurationSection(XmlElement element, string environmentFilter, string platformFilter)
		{
			Load(element, environmentFilter, platformFilter);
		}

		protected void Load(XmlElement element, string environmentFilter, string platformFilter)
		{
			_node = element;
			_key = element.GetAttribute(NameAttribute);
			if (_key.Length == 0)
			{
				_key = element.Name;
			}

			foreach (XmlAttribute attribute in element.Attributes)
			{
				if (attribute.Name != NameAttribute && attribute.Name != EnvironmentAttribute && attribute.Name != PlatformAttribute)
				{
					_items[attribute.Name] = attribute.Value;
				}
			}

			foreach (XmlNode child in element.ChildNodes)
			{
				XmlElement childElement = child as XmlElement;
				if (childElement == null || !Passes(childElement, environmentFilter, platformFilter))
				{
					continue;
				}

				if (childElement.Name == ItemElement)
				{
					_items[childElement.GetAttribute(KeyAttribute)] = childElement.GetAttribute(ValueAttribute);
				}
				else if (childElement.Name == SectionElement)
				{
					_sections.Add(new ConfigurationSection(childElement, environmentFilter, platformFilter));
				}
			}
		}

		private static bool Passes(XmlElement element, string environmentFilter, string platformFilter)
		{
			return PassesFilter(element, EnvironmentAttribute, environmentFilter) && PassesFilter(element, PlatformAttribute, platformFilter);
		}

		private static bool PassesFilter(XmlElement element, string attributeName, string filter)
		{
			if (filter == null || !element.HasAttribute(attributeName))
			{
				return true;
			}
			return string.Equals(element.GetAttribute(attributeName), filter, StringComparison.OrdinalIgnoreCase);
		}

		#region IConfigSection Members

		public string Key
		{
			get { return _key; }
		}

		public string this[string key, string defaultValue]
		{
			get
			{
				string value = _items[key];
				return value ?? defaultValue;
			}
		}

		public int this[string key, int defaultValue]
		{
			get
			{
				int value;
				if (int.TryParse(_items[key], NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
				{
					return value;
				}
				return defaultValue;
			}
		}

		public bool this[string key, bool defaultValue]
		{
			get
			{
				bool value;
				if (bool.TryParse(_items[key], out value))
				{
					return value;
				}
				return defaultValue;
			}
		}

		public IConfigSection GetConfigSection(string name)
		{
			foreach (IConfigSection section in _sections)
			{
				if (string.Equals(section.Key, name, StringComparison.OrdinalIgnoreCase))
				{
					return section;
				}
			}
			return null;
		}

		public IConfigSection[] GetSections()
		{
			return _sections.ToArray();
		}

		public NameValueCollection GetStrings()
		{
			return _items;
		}

		public XmlNode CustomNode
		{
			get { return _node; }
		}

		public object CreateInstance(string typeKey)
		{
			return TypeHelper.CreateConfiguredInstance(this, typeKey);
		}

		#endregion
	}
}
