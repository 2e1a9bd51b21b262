using System;
using System.Collections.Specialized;
using System.Xml;

namespace MelbeMex.Sys.Config
{
	/// <summary>
	/// A configuration file, itself the root section. The file is
	/// &lt;Configuration ConfigName=".." VersionMajor=".." VersionMinor=".."&gt; holding the
	/// sections (see ConfigurationSection for their form). The first one created (the shell's
	/// configuration) is the Singleton; later ones (the theme file) do not replace it.
	/// </summary>
	public class ConfigurationSettings : ConfigurationSection
	{
		private static ConfigurationSettings _singleton;

		private NameValueCollection _filter = new NameValueCollection();
		private string _configName;
		private int? _versionMajor;
		private int? _versionMinor;

		public ConfigurationSettings(string fileName, string environmentFilter, string platformFilter)
			: base(fileName)
		{
			_filter["environment"] = environmentFilter;
			_filter["platform"] = platformFilter;

			XmlDocument document = new XmlDocument();
			document.Load(fileName);
			XmlElement root = document.DocumentElement;
			Load(root, environmentFilter, platformFilter);

			_configName = root.HasAttribute("ConfigName") ? root.GetAttribute("ConfigName") : null;
			_versionMajor = ReadInt(root, "VersionMajor");
			_versionMinor = ReadInt(root, "VersionMinor");

			if (_singleton == null)
			{
				_singleton = this;
			}
		}

		private static int? ReadInt(XmlElement element, string attributeName)
		{
			int value;
			if (int.TryParse(element.GetAttribute(attributeName), out value))
			{
				return value;
			}
			return null;
		}

		public static ConfigurationSettings Singleton
		{
			get { return _singleton; }
		}

		/// <summary>
		/// The filters the file was read with: "environment" and "platform" (null when none).
		/// </summary>
		public NameValueCollection Filter
		{
			get { return _filter; }
		}

		public string ConfigName
		{
			get { return _configName; }
		}

		public int? VersionMajor
		{
			get { return _versionMajor; }
		}

		public int? VersionMinor
		{
			get { return _versionMinor; }
		}
	}
}
