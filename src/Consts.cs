using System;
using System.Collections;
using System.Collections.Specialized;
using System.Drawing;
using System.Xml;
using System.IO;

using log4net;

using MelbeMex.Sys.Config;
using MelbeMex.Sys.IO;

using MelbeMex.Transport.CE.Core;
using MelbeMex.Transport.Core.UI;

namespace MelbeMex.Transport.CE.Gui
{
	public class Consts
	{
		private static log4net.ILog _log = log4net.LogManager.GetLogger( typeof(Consts) );
		private static readonly bool _logIsDebugEnabled = _log.IsDebugEnabled;
		private static readonly bool _logIsErrorEnabled = _log.IsErrorEnabled;
		private static readonly bool _logIsFatalEnabled = _log.IsFatalEnabled;
		private static readonly bool _logIsInfoEnabled = _log.IsInfoEnabled;
		private static readonly bool _logIsWarnEnabled = _log.IsWarnEnabled;

		private static event ChangeEvent  _changeEventHandlers;
		private static IConfigSection _constSection;

		private static ArrayList _impls;
		private static ColorImpl _colorImpl;
		private static BrushesImpl _brushesImpl;
		private static PensImpl _pensImpl;
		private static FontsImpl _fontsImpl;
		private static ImagesImpl _imagesImpl;
		private static BitmapCache _bitmapCache;
		private static StringImpl _stringImpl;
		private static IntImpl _intImpl;
		private static SoundImpl _soundImpl;
		private static CustomNodeImpl _screenImpl;
		private static CustomNodeImpl _reportImpl;

		private static IBitmapLoader _bitmapLoader;
		private static bool _rebootViaNec;
		private static string _rebootCommand;
		private static string _rebootArgs;
		private static string _timeZoneFileName;
		private static string _rootDir;
		private static DateTime? _minValidDateTime;
		private static Size _screenSize;

		public delegate void ChangeEvent();

		public static event ChangeEvent ThemeChanged
		{
			add
			{
				_changeEventHandlers += value;
			}
			remove
			{
				_changeEventHandlers -= value;
			}
		}

		/// <summary>
		/// Sets up the bitmap loader, bitmap cache and reboot, time zone and minimum-date settings
		/// only the first time they are still null, so a second call keeps those values. The reboot
		/// flag, root folder, screen size and theme are reread on every call.
		/// </summary>
		public static void  Initialise( IConfigSection configSection )
		{
			_constSection = configSection;

			if( _bitmapCache == null )
			{
				_bitmapLoader = (IBitmapLoader)configSection.CreateInstance( "BitmapLoaderType" );
				_bitmapCache = new BitmapCache(_bitmapLoader);
				_bitmapCache.MaxCacheSize = configSection["BitmapCache.Size", 8];
			}

			_rebootViaNec = configSection["RebootViaNec", false];
			if( _rebootCommand == null )
			{
				_rebootCommand = configSection["RebootCommand", ""];
			}
			if( _rebootArgs == null )
			{
				_rebootArgs = configSection["RebootArgs", ""];
			}

			if( _timeZoneFileName == null )
			{
				_timeZoneFileName = configSection["TimeZoneFileName", ""];
			}

			if( _minValidDateTime == null )
			{
				try
				{
					// A missing or unparsable value leaves MinValidDateTime null, so callers must
					// treat null as "no lower bound".
					_minValidDateTime = Convert.ToDateTime( configSection["MinValidDateTime", null] );
				}
				catch
				{
					_minValidDateTime = null;
				}
			}

			_rootDir = @"\Storage Card";

			if( Utility.HardwareType == Utility.HardwareTypes.BarCodeScanner && Utility.WinCeImageVersion >= 6.55 )
			{
				_rootDir = @"\FlashDisk";
			}

			// The setting must be in the form "WIDTHxHEIGHT"; a value without 'x' or with
			// non-numbers throws out of Initialise.
			string screenString = configSection["ScreenSize", @"800x480"];
			int idx = screenString.IndexOf( 'x');
			// Adds 2 to the width and 37 to the height, so "800x480" gives a size of 802x517.
			int scrWidth = int.Parse(screenString.Substring(0, idx)) + 2;
			int scrHeight = int.Parse(screenString.Substring(idx+1)) + 37;

			_screenSize = new Size( scrWidth, scrHeight );

			// The theme file name is built from the raw setting, so "800x480" loads
			// "Default800x480.theme.config".
			ChooseTheme("Default" + screenString );
		}

		public static void Dispose()
		{
			(_bitmapLoader as IDisposable)?.Dispose();
			_bitmapCache?.Dispose();
		}

		public static IBitmapLoader BitmapLoader
		{
			get
			{
				return _bitmapLoader;
			}
		}

		/// <summary>
		/// Reboot command to stop the application.
		/// </summary>
		public static string RebootCommand
		{
			get
			{
				return _rebootCommand;
			}
		}

		public static bool RebootViaNec
		{
			get
			{
				return _rebootViaNec;
			}
		}

		public static string RebootArgs
		{
			get
			{
				return _rebootArgs;
			}
		}

		public static string TimeZoneFileName
		{
			get
			{
				return _timeZoneFileName;
			}
		}

		public static DateTime? MinValidDateTime
		{
			get
			{
				return _minValidDateTime;
			}
		}

		/// <summary>
		/// This is required to account for the unknown name of the storage card.
		/// </summary>
		public static string RootDir
		{
			get
			{
				return _rootDir;
			}
		}

		public static Size ScreenSize
		{
			get
			{
				return _screenSize;
			}
		}

		public static ColorImpl Colors
		{
			get
			{
				return _colorImpl;
			}
		}

		public static BrushesImpl Brushes
		{
			get
			{
				return _brushesImpl;
			}
		}

		public static PensImpl Pens
		{
			get
			{
				return _pensImpl;
			}
		}

		public static FontsImpl Fonts
		{
			get
			{
				return _fontsImpl;
			}
		}

		public static ImagesImpl Images
		{
			get
			{
				return _imagesImpl;
			}
		}

		public static StringImpl Strings
		{
			get
			{
				return _stringImpl;
			}
		}

		public static BitmapCache BitmapCache
		{
			get
			{
				return _bitmapCache;
			}
		}

		public static IntImpl Ints
		{
			get
			{
				return _intImpl;
			}
		}

		public static SoundImpl Sounds
		{
			get
			{
				return _soundImpl;
			}
		}

		public static CustomNodeImpl Screens
		{
			get
			{
				return _screenImpl;
			}
		}

		public static CustomNodeImpl Reports
		{
			get
			{
				return _reportImpl;
			}
		}

		/// <summary>
		/// Rebuilds every category from the theme file with the current environment and platform
		/// filters, then raises ThemeChanged. Objects fetched from the previous theme are not
		/// updated, so subscribers must fetch them again.
		/// </summary>
		public static void ChooseTheme( string theme )
		{
			string envFilter = null;
			if( ConfigurationSettings.Singleton.Filter["environment"] != null )
			{
				envFilter = ConfigurationSettings.Singleton.Filter["environment"].ToString();
			}
			string platformFilter = null;
			if( ConfigurationSettings.Singleton.Filter["platform"] != null )
			{
				platformFilter = ConfigurationSettings.Singleton.Filter["platform"].ToString();
			}

			ConfigurationSettings constSection = new ConfigurationSettings( SatelliteFile.ResolveFileName( theme + ".theme.config"), envFilter, platformFilter);

			_impls = new ArrayList();
			_impls.Add( _colorImpl = new ColorImpl(constSection.GetConfigSection("Colors")) );
			_impls.Add( _brushesImpl = new BrushesImpl(constSection.GetConfigSection("Brushes")) );
			_impls.Add( _pensImpl = new PensImpl(constSection.GetConfigSection("Pens")) );
			_impls.Add( _fontsImpl = new FontsImpl(constSection.GetConfigSection("Fonts")) );
			_impls.Add( _imagesImpl = new ImagesImpl(constSection.GetConfigSection("Images")) );
			_impls.Add( _stringImpl = new StringImpl(constSection.GetConfigSection("Strings")) );
			_impls.Add( _intImpl = new IntImpl(constSection.GetConfigSection("Ints")) );
			_impls.Add( _soundImpl = new SoundImpl(constSection.GetConfigSection("Sounds")) );
			_impls.Add( _screenImpl = new CustomNodeImpl(constSection.GetConfigSection("Screens")));
			_impls.Add( _reportImpl = new CustomNodeImpl(constSection.GetConfigSection("Reports")));

			if( _changeEventHandlers != null )
			{
				_changeEventHandlers();
			}
		}

		public static IEnumerable Impls
		{
			get
			{
				return _impls;
			}
		}

		#region ConstsImpl

		public abstract class ConstsImpl
		{
			protected Hashtable _objects;
			protected IConfigSection _configSection;

			protected internal ConstsImpl( IConfigSection configSection )
			{
				_configSection = configSection;
			}

			protected abstract ConstItem defaultObject { get; }

			protected abstract ConstItem createFromString( string s);

			/// <summary>
			/// A value that fails to parse is still stored, as the default item, so the key stays
			/// visible in Keys and later lookups get the default instead of a miss. A null section
			/// leaves the table empty, which means every lookup falls back to its default.
			/// </summary>
			protected virtual void loadFromConfig()
			{
				_objects = new Hashtable();

				if( _configSection == null )
				{
					return;
				}

				NameValueCollection strings = _configSection.GetStrings();

				ConstItem item;
				foreach( string key in strings.Keys )
				{
					try
					{
						item = createFromString(strings[key]);
					}
					catch
					{
						item = defaultObject;
						if( _logIsWarnEnabled )
						{
							_log.Warn( GetType().Name + ".createFrom('" + key + "','" + strings[key] + "') Failed" );
						}
					}
					_objects[key] = item;
				}
			}

			public ConstItem GetConstItem( string key)
			{
				if( _objects == null )
				{
					loadFromConfig();
				}

				return (ConstItem)_objects[key];
			}

			/// <summary>
			/// Looks up a key and loads the section on first use. A missing key with a non-null
			/// default is built from that default and cached, so the Info log appears only once per
			/// key. A missing key with a null default falls back to defaultObject each time and is
			/// not cached.
			/// </summary>
			public object Get( string key, string defaultValue)
			{
				if( _objects == null )
				{
					loadFromConfig();
				}

				ConstItem item = (ConstItem)_objects[key];
				if( item == null && defaultValue != null )
				{
					if( _logIsInfoEnabled )
					{
						_log.Info( GetType().Name + " missing definition for '" + key + "' using '" + defaultValue + "'" );
					}
					try
					{
						item = createFromString(defaultValue);
					}
					catch
					{
						if( _logIsWarnEnabled )
						{
							_log.Warn( GetType().Name + ".createFrom('" + key + "','" + defaultValue + "') Failed" );
						}
						item = defaultObject;
					}
					_objects[key] = item;
				}
				if( item == null )
				{
					item = defaultObject;
				}

				// Images and custom nodes have a null defaultObject, so callers of those can get
				// null back.
				if( item == null )
				{
					return null;
				}

				return item.Object;
			}

			/// <summary>
			/// Returns the stored item whose key scores highest against the requested key, and
			/// caches the result under the requested key so later calls skip the search. Ties go to
			/// whichever key the Hashtable yields first, which is not a fixed order. Like Get, it
			/// loads the section on first use.
			/// </summary>
			protected object matchClosest( string key)
			{
				if( _objects == null )
				{
					loadFromConfig();
				}

				ConstItem item = (ConstItem)_objects[key];
				if( item == null )
				{
					string bestMatch = null;
					int bestMatchValue = 0;
					int c;
					foreach( string tryKey in _objects.Keys )
					{
						c = calculateMatch(key, tryKey);
						if( c > bestMatchValue )
						{
							bestMatchValue = c;
							bestMatch = tryKey;
						}
					}

					if( bestMatch == null)
					{
						// With no match the default is used; for images and custom nodes that
						// default is null, so null is returned, as Get does.
						item = defaultObject;
					}
					else
					{
						item = (ConstItem)_objects[bestMatch];
					}
					_objects[key] = item;
				}
				if( item == null )
				{
					return null;
				}
				return item.Object;
			}

			/// <summary>
			/// Scores how well a stored key fits the requested key; 0 means no fit. The stored key
			/// may end in "=N" to force a score of N, and a "*" segment matches any segment. For
			/// example "Title.*" against "Title.Big" scores 2, and "Title.*=5" scores 5.
			/// </summary>
			private int calculateMatch(string key, string tryKey )
			{
				string[] tryParts = tryKey.Split('=');
				string[] keyParts = key.Split('.');
				string[] realKeyParts = tryParts[0].Split('.');
				// A stored key with more dot segments than the requested key can never fit, so it
				// scores 0.
				if( realKeyParts.Length > keyParts.Length )
				{
					return 0;
				}
				int maxLen = Math.Min(keyParts.Length, realKeyParts.Length);

				for( int i = 0; i < maxLen; i++ )
				{
					if( keyParts[i] != realKeyParts[i] && realKeyParts[i] != "*" )
					{
						return 0;
					}
				}

				if( tryParts.Length > 1 )
				{
					// A non-numeric text after "=" throws here, and the exception escapes from
					// matchClosest.
					return int.Parse(tryParts[1]);
				}

				return maxLen;
			}

			public static int SafeInt( string intString )
			{
				return SafeInt( intString, 0 );
			}

			public static int SafeInt( string intString, int defaultValue )
			{
				try
				{
					return int.Parse( intString );
				}
				catch( Exception ex )
				{
					if( _logIsWarnEnabled )
					{
						_log.Warn( "SafeInt(" + intString + ") Failed", ex );
					}
					return defaultValue;
				}
			}

			public string Name
			{
				get
				{
					return _configSection.Key;
				}
			}

			public IEnumerable Keys
			{
				get
				{
					if( _objects == null )
					{
						loadFromConfig();
					}

					return _objects.Keys;
				}
			}

			#region ConstItem
			public abstract class ConstItem
			{
				protected object _object;
				private string _definition;

				public ConstItem()
				{
				}

				public ConstItem( string definition )
				{
					AlterDefinition( definition );
				}

				public object Object
				{
					get
					{
						return _object;
					}
				}

				public string Definition
				{
					get
					{
						return _definition;
					}
				}

				public void AlterDefinition( string s)
				{
					_definition = s;
					_object = createFromString(s);
				}

				protected abstract object createFromString( string s );
			}
			#endregion ConstItem
		}
		#endregion ConstsImpl

		#region ColorImpl

		public class ColorImpl : ConstsImpl
		{
			private static Hashtable _knownColors = new Hashtable();

			public ColorImpl( IConfigSection configSection)
				: base(configSection)
			{
				if( _knownColors.Count > 0 )
				{
					return;
				}
				_knownColors.Add( "transparent", Color.FromArgb(255, 255, 255) );
				_knownColors.Add( "aliceblue", Color.FromArgb(240, 248, 255) );
				_knownColors.Add( "antiquewhite", Color.FromArgb(250, 235, 215) );
				_knownColors.Add( "aqua", Color.FromArgb(0, 255, 255) );
				_knownColors.Add( "aquamarine", Color.FromArgb(127, 255, 212) );
				_knownColors.Add( "azure", Color.FromArgb(240, 255, 255) );
				_knownColors.Add( "beige", Color.FromArgb(245, 245, 220) );
				_knownColors.Add( "bisque", Color.FromArgb(255, 228, 196) );
				_knownColors.Add( "black", Color.FromArgb(0, 0, 0) );
				_knownColors.Add( "blanchedalmond", Color.FromArgb(255, 235, 205) );
				_knownColors.Add( "blue", Color.FromArgb(0, 0, 255) );
				_knownColors.Add( "blueviolet", Color.FromArgb(138, 43, 226) );
				_knownColors.Add( "brown", Color.FromArgb(165, 42, 42) );
				_knownColors.Add( "burlywood", Color.FromArgb(222, 184, 135) );
				_knownColors.Add( "cadetblue", Color.FromArgb(95, 158, 160) );
				_knownColors.Add( "chartreuse", Color.FromArgb(127, 255, 0) );
				_knownColors.Add( "chocolate", Color.FromArgb(210, 105, 30) );
				_knownColors.Add( "coral", Color.FromArgb(255, 127, 80) );
				_knownColors.Add( "cornflowerblue", Color.FromArgb(100, 149, 237) );
				_knownColors.Add( "cornsilk", Color.FromArgb(255, 248, 220) );
				_knownColors.Add( "crimson", Color.FromArgb(220, 20, 60) );
				_knownColors.Add( "cyan", Color.FromArgb(0, 255, 255) );
				_knownColors.Add( "darkblue", Color.FromArgb(0, 0, 139) );
				_knownColors.Add( "darkcyan", Color.FromArgb(0, 139, 139) );
				_knownColors.Add( "darkgoldenrod", Color.FromArgb(184, 134, 11) );
				_knownColors.Add( "darkgray", Color.FromArgb(169, 169, 169) );
				_knownColors.Add( "darkgreen", Color.FromArgb(0, 100, 0) );
				_knownColors.Add( "darkkhaki", Color.FromArgb(189, 183, 107) );
				_knownColors.Add( "darkmagenta", Color.FromArgb(139, 0, 139) );
				_knownColors.Add( "darkolivegreen", Color.FromArgb(85, 107, 47) );
				_knownColors.Add( "darkorange", Color.FromArgb(255, 140, 0) );
				_knownColors.Add( "darkorchid", Color.FromArgb(153, 50, 204) );
				_knownColors.Add( "darkred", Color.FromArgb(139, 0, 0) );
				_knownColors.Add( "darksalmon", Color.FromArgb(233, 150, 122) );
				_knownColors.Add( "darkseagreen", Color.FromArgb(143, 188, 139) );
				_knownColors.Add( "darkslateblue", Color.FromArgb(72, 61, 139) );
				_knownColors.Add( "darkslategray", Color.FromArgb(47, 79, 79) );
				_knownColors.Add( "darkturquoise", Color.FromArgb(0, 206, 209) );
				_knownColors.Add( "darkviolet", Color.FromArgb(148, 0, 211) );
				_knownColors.Add( "deeppink", Color.FromArgb(255, 20, 147) );
				_knownColors.Add( "deepskyblue", Color.FromArgb(0, 191, 255) );
				_knownColors.Add( "dimgray", Color.FromArgb(105, 105, 105) );
				_knownColors.Add( "dodgerblue", Color.FromArgb(30, 144, 255) );
				_knownColors.Add( "firebrick", Color.FromArgb(178, 34, 34) );
				_knownColors.Add( "floralwhite", Color.FromArgb(255, 250, 240) );
				_knownColors.Add( "forestgreen", Color.FromArgb(34, 139, 34) );
				_knownColors.Add( "fuchsia", Color.FromArgb(255, 0, 255) );
				_knownColors.Add( "gainsboro", Color.FromArgb(220, 220, 220) );
				_knownColors.Add( "ghostwhite", Color.FromArgb(248, 248, 255) );
				_knownColors.Add( "gold", Color.FromArgb(255, 215, 0) );
				_knownColors.Add( "goldenrod", Color.FromArgb(218, 165, 32) );
				_knownColors.Add( "gray", Color.FromArgb(128, 128, 128) );
				_knownColors.Add( "green", Color.FromArgb(0, 128, 0) );
				_knownColors.Add( "greenyellow", Color.FromArgb(173, 255, 47) );
				_knownColors.Add( "honeydew", Color.FromArgb(240, 255, 240) );
				_knownColors.Add( "hotpink", Color.FromArgb(255, 105, 180) );
				_knownColors.Add( "indianred", Color.FromArgb(205, 92, 92) );
				_knownColors.Add( "indigo", Color.FromArgb(75, 0, 130) );
				_knownColors.Add( "ivory", Color.FromArgb(255, 255, 240) );
				_knownColors.Add( "khaki", Color.FromArgb(240, 230, 140) );
				_knownColors.Add( "lavender", Color.FromArgb(230, 230, 250) );
				_knownColors.Add( "lavenderblush", Color.FromArgb(255, 240, 245) );
				_knownColors.Add( "lawngreen", Color.FromArgb(124, 252, 0) );
				_knownColors.Add( "lemonchiffon", Color.FromArgb(255, 250, 205) );
				_knownColors.Add( "lightblue", Color.FromArgb(173, 216, 230) );
				_knownColors.Add( "lightcoral", Color.FromArgb(240, 128, 128) );
				_knownColors.Add( "lightcyan", Color.FromArgb(224, 255, 255) );
				_knownColors.Add( "lightgoldenrodyellow", Color.FromArgb(250, 250, 210) );
				_knownColors.Add( "lightgreen", Color.FromArgb(144, 238, 144) );
				_knownColors.Add( "lightgray", Color.FromArgb(211, 211, 211) );
				_knownColors.Add( "lightpink", Color.FromArgb(255, 182, 193) );
				_knownColors.Add( "lightred", Color.FromArgb(230, 216, 173) );
				_knownColors.Add( "lightsalmon", Color.FromArgb(255, 160, 122) );
				_knownColors.Add( "lightseagreen", Color.FromArgb(32, 178, 170) );
				_knownColors.Add( "lightskyblue", Color.FromArgb(135, 206, 250) );
				_knownColors.Add( "lightslategray", Color.FromArgb(119, 136, 153) );
				_knownColors.Add( "lightsteelblue", Color.FromArgb(176, 196, 222) );
				_knownColors.Add( "lightyellow", Color.FromArgb(255, 255, 224) );
				_knownColors.Add( "lime", Color.FromArgb(0, 255, 0) );
				_knownColors.Add( "limegreen", Color.FromArgb(50, 205, 50) );
				_knownColors.Add( "linen", Color.FromArgb(250, 240, 230) );
				_knownColors.Add( "magenta", Color.FromArgb(255, 0, 255) );
				_knownColors.Add( "maroon", Color.FromArgb(128, 0, 0) );
				_knownColors.Add( "mediumaquamarine", Color.FromArgb(102, 205, 170) );
				_knownColors.Add( "mediumblue", Color.FromArgb(0, 0, 205) );
				_knownColors.Add( "mediumorchid", Color.FromArgb(186, 85, 211) );
				_knownColors.Add( "mediumpurple", Color.FromArgb(147, 112, 219) );
				_knownColors.Add( "mediumseagreen", Color.FromArgb(60, 179, 113) );
				_knownColors.Add( "mediumslateblue", Color.FromArgb(123, 104, 238) );
				_knownColors.Add( "mediumspringgreen", Color.FromArgb(0, 250, 154) );
				_knownColors.Add( "mediumturquoise", Color.FromArgb(72, 209, 204) );
				_knownColors.Add( "mediumvioletred", Color.FromArgb(199, 21, 133) );
				_knownColors.Add( "midnightblue", Color.FromArgb(25, 25, 112) );
				_knownColors.Add( "mintcream", Color.FromArgb(245, 255, 250) );
				_knownColors.Add( "mistyrose", Color.FromArgb(255, 228, 225) );
				_knownColors.Add( "moccasin", Color.FromArgb(255, 228, 181) );
				_knownColors.Add( "navajowhite", Color.FromArgb(255, 222, 173) );
				_knownColors.Add( "navy", Color.FromArgb(0, 0, 128) );
				_knownColors.Add( "oldlace", Color.FromArgb(253, 245, 230) );
				_knownColors.Add( "olive", Color.FromArgb(128, 128, 0) );
				_knownColors.Add( "olivedrab", Color.FromArgb(107, 142, 35) );
				_knownColors.Add( "orange", Color.FromArgb(255, 165, 0) );
				_knownColors.Add( "orangered", Color.FromArgb(255, 69, 0) );
				_knownColors.Add( "orchid", Color.FromArgb(218, 112, 214) );
				_knownColors.Add( "palegoldenrod", Color.FromArgb(238, 232, 170) );
				_knownColors.Add( "palegreen", Color.FromArgb(152, 251, 152) );
				_knownColors.Add( "paleturquoise", Color.FromArgb(175, 238, 238) );
				_knownColors.Add( "palevioletred", Color.FromArgb(219, 112, 147) );
				_knownColors.Add( "papayawhip", Color.FromArgb(255, 239, 213) );
				_knownColors.Add( "peachpuff", Color.FromArgb(255, 218, 185) );
				_knownColors.Add( "peru", Color.FromArgb(205, 133, 63) );
				_knownColors.Add( "pink", Color.FromArgb(255, 192, 203) );
				_knownColors.Add( "plum", Color.FromArgb(221, 160, 221) );
				_knownColors.Add( "powderblue", Color.FromArgb(176, 224, 230) );
				_knownColors.Add( "purple", Color.FromArgb(128, 0, 128) );
				_knownColors.Add( "red", Color.FromArgb(255, 0, 0) );
				_knownColors.Add( "rosybrown", Color.FromArgb(188, 143, 143) );
				_knownColors.Add( "royalblue", Color.FromArgb(65, 105, 225) );
				_knownColors.Add( "saddlebrown", Color.FromArgb(139, 69, 19) );
				_knownColors.Add( "salmon", Color.FromArgb(250, 128, 114) );
				_knownColors.Add( "sandybrown", Color.FromArgb(244, 164, 96) );
				_knownColors.Add( "seagreen", Color.FromArgb(46, 139, 87) );
				_knownColors.Add( "seashell", Color.FromArgb(255, 245, 238) );
				_knownColors.Add( "sienna", Color.FromArgb(160, 82, 45) );
				_knownColors.Add( "silver", Color.FromArgb(192, 192, 192) );
				_knownColors.Add( "skyblue", Color.FromArgb(135, 206, 235) );
				_knownColors.Add( "slateblue", Color.FromArgb(106, 90, 205) );
				_knownColors.Add( "slategray", Color.FromArgb(112, 128, 144) );
				_knownColors.Add( "snow", Color.FromArgb(255, 250, 250) );
				_knownColors.Add( "springgreen", Color.FromArgb(0, 255, 127) );
				_knownColors.Add( "steelblue", Color.FromArgb(70, 130, 180) );
				_knownColors.Add( "tan", Color.FromArgb(210, 180, 140) );
				_knownColors.Add( "teal", Color.FromArgb(0, 128, 128) );
				_knownColors.Add( "thistle", Color.FromArgb(216, 191, 216) );
				_knownColors.Add( "tomato", Color.FromArgb(255, 99, 71) );
				_knownColors.Add( "turquoise", Color.FromArgb(64, 224, 208) );
				_knownColors.Add( "violet", Color.FromArgb(238, 130, 238) );
				_knownColors.Add( "wheat", Color.FromArgb(245, 222, 179) );
				_knownColors.Add( "white", Color.FromArgb(255, 255, 255) );
				_knownColors.Add( "whitesmoke", Color.FromArgb(245, 245, 245) );
				_knownColors.Add( "yellow", Color.FromArgb(255, 255, 0) );
				_knownColors.Add( "yellowgreen", Color.FromArgb(154, 205, 50) );
			}

			public static Color GetColor( string colorString )
			{
				// A value with a comma is read as "R,G,B". Exactly two parts throws
				// IndexOutOfRange, and a part that is not a number becomes 0 through SafeInt.
				// Anything else is looked up by name, ignoring case.
				string[] parts = colorString.Split(',');
				if( parts.Length > 1 )
				{
					int r = SafeInt(parts[0]);
					int g = SafeInt(parts[1]);
					int b = SafeInt(parts[2]);
					return Color.FromArgb(r, g, b);
				}

				try
				{
					// An unknown name unboxes null, which throws, and lands in the catch that
					// returns white.
					return (Color)_knownColors[colorString.ToLower()];
				}
				catch
				{
					if( _logIsWarnEnabled )
					{
						_log.Warn( "GetColor() Unknown Color '" + colorString + "'" );
					}
					return Color.FromArgb(255, 255, 255);
				}
			}

			protected override ConstItem defaultObject
			{
				get
				{
					return new ColorItem("Red");
				}
			}

			protected override ConstItem createFromString(string s)
			{
				return new ColorItem(s);
			}

			public Color MatchClosest( string key)
			{
				return (Color)matchClosest(key);
			}

			public Color this[string key, string defaultValue]
			{
				get
				{
					return (Color)Get(key, defaultValue);
				}
			}

			/// <summary>
			/// Gives back a name when the colour matches a known one, otherwise "R,G,B". Several
			/// names share a value, such as aqua and cyan, so the name returned can differ from the
			/// one that was configured.
			/// </summary>
			public static string GetDefinition( Color c )
			{
				foreach( string name in _knownColors.Keys )
				{
					if( ((Color)_knownColors[name]).Equals(c) )
					{
						return name;
					}
				}

				return string.Format("{0},{1},{2}", c.R, c.G, c.B );
			}
			
			public class ColorItem : ConstItem
			{
				public ColorItem( string definition )
					: base( definition )
				{
				}
			
				protected override object createFromString( string s )
				{
					return GetColor(s);
				}
			}
		}
		#endregion ColorImpl

		#region BrushesImpl

		public class BrushesImpl : ConstsImpl
		{
			public BrushesImpl( IConfigSection configSection)
				: base(configSection)
			{
			}
			
			protected override ConstItem defaultObject
			{
				get
				{
					return new BrushItem("Red");
				}
			}
			
			protected override ConstItem createFromString(string s)
			{
				return new BrushItem(s);
			}
			
			public Brush MatchClosest( string key)
			{
				return (Brush)matchClosest(key);
			}
			
			public Brush this[string key, string defaultValue]
			{
				get
				{
					return (Brush)Get(key, defaultValue);
				}
			}
			
			public class BrushItem : ConstItem
			{
				public BrushItem( string definition )
					: base( definition )
				{
				}
			
				protected override object createFromString( string s )
				{
					return new SolidBrush(ColorImpl.GetColor(s));
				}
			}
		}
		#endregion BrushesImpl

		#region PensImpl

		public class PensImpl : ConstsImpl
		{
			public PensImpl( IConfigSection configSection)
				: base(configSection)
			{
			}
			
			protected override ConstItem defaultObject
			{
				get
				{
					return new PenItem("Red");
				}
			}
			
			protected override ConstItem createFromString(string s)
			{
				return new PenItem(s);
			}
			
			public Pen MatchClosest( string key)
			{
				return (Pen)matchClosest(key);
			}
			
			public Pen this[string key, string defaultValue]
			{
				get
				{
					return (Pen)Get(key, defaultValue);
				}
			}
			
			public class PenItem : ConstItem
			{
				public PenItem( string definition )
					: base( definition )
				{
				}
			
				protected override object createFromString(string s )
				{
					// The format is "colour;width". A width that is not a number falls back to 1.
					string[] args = s.Split(';');
					float width = 1;
					if( args.Length > 1 )
					{
						width = SafeInt(args[1], 1);
					}
					return new Pen(ColorImpl.GetColor(args[0]), width);
				}
			}
		}
		#endregion PensImpl

		#region FontsImpl

		public class FontsImpl : ConstsImpl
		{
			private static Hashtable _knownFontStyles = new Hashtable();

			public FontsImpl( IConfigSection configSection)
				: base(configSection)
			{
				if( _knownFontStyles.Count > 0 )
				{
					return;
				}
				_knownFontStyles.Add( "bold", FontStyle.Bold );
				_knownFontStyles.Add( "italic", FontStyle.Italic );
				_knownFontStyles.Add( "regular", FontStyle.Regular );
				_knownFontStyles.Add( "strikeout", FontStyle.Strikeout );
				_knownFontStyles.Add( "underline", FontStyle.Underline );
				_knownFontStyles.Add( "bold|italic", FontStyle.Bold | FontStyle.Italic );
			}

			protected override ConstItem defaultObject
			{
				get
				{
					return new FontItem("Arial;20;Regular");
				}
			}
			
			protected override ConstItem createFromString(string s)
			{
				return new FontItem(s);
			}
			
			public Font MatchClosest( string key)
			{
				return (Font)matchClosest(key);
			}
			
			public Font this[string key, string defaultValue]
			{
				get
				{
					return (Font)Get(key, defaultValue);
				}
			}

			public Font this[string key]
			{
				get
				{
					return (Font)Get(key, "Arial;10");
				}
			}

			public class FontItem : ConstItem
			{
				public FontItem( string definition )
					: base( definition )
				{
				}
			
				protected override object createFromString(string s )
				{
					// The format is "name;size;style". A style that is not in the table unboxes
					// null and throws, which the caller turns into the default font. A face that
					// cannot be created falls back to Arial at the same size and style.
					string[] args = s.Split(';');
					FontStyle style = FontStyle.Regular;
					if( args.Length > 2 )
					{
						style = (FontStyle)_knownFontStyles[args[2].ToLower()];
					}
					int size = 10;
					if( args.Length > 1 )
					{
						size = SafeInt(args[1], size);
					}
					Font ret;
					try
					{
						ret = new Font(args[0], size, style);
					}
					catch
					{
						ret = new Font("Arial", size, style);
					}
					return ret;
				}
			}
		}
		#endregion FontsImpl

		#region ImagesImpl

		public class ImagesImpl : ConstsImpl
		{
			public ImagesImpl( IConfigSection configSection)
				: base(configSection)
			{
			}
			
			protected override ConstItem defaultObject
			{
				get
				{
					return null;
				}
			}
			
			protected override ConstItem createFromString(string s)
			{
				return new ImageItem(this, s);
			}
			
			public Image MatchClosest( string key)
			{
				return (Image)matchClosest(key);
			}
			
			public Image this[string key, string defaultValue]
			{
				get
				{
					return (Image)Get(key, defaultValue);
				}
			}
			
			public Image this[string key]
			{
				get
				{
					// With no default the key itself is used as the file name, so an unconfigured
					// key still tries to load an image file of that name.
					return (Image)Get(key, key);
				}
			}

			private Hashtable _alphaBitmaps = new Hashtable();

			public Bitmap this[string key, byte alpha, Color color]
			{
				get
				{
					return GetAlphaBlendedImage(key, (Bitmap)this[key], alpha, color);
				}
			}

			protected Bitmap GetAlphaBlendedImage( string key, Bitmap opaqueBitmap, byte alpha, Color color )
			{
				// The cache key joins the image key with the alpha and RGB in hex, so "logo" with
				// alpha 128 and red gives "logo.80FF0000".
				string keyString = string.Format( "{0}.{1:X2}{2:X2}{3:X2}{4:X2}", key, alpha, color.R, color.G, color.B );
				
				Bitmap ret = (Bitmap)_alphaBitmaps[keyString];
				if( ret == null )
				{
					ret = BitmapLoader.AlphaBlend(opaqueBitmap, alpha, color);
					_alphaBitmaps[keyString] = ret;
				}

				return ret;
			}
		
			public class ImageItem : ConstItem
			{
				ImagesImpl _imagesImpl;
				public ImageItem( ImagesImpl imagesImpl, string definition ) 
				{
					_imagesImpl = imagesImpl;
					AlterDefinition(definition);
				}

				protected override object createFromString(string s)
				{
					if( s == null )
					{
						return null;
					}

					// The format is "file;alpha;colour". An alpha of 0 or no alpha at all keeps
					// the plain bitmap. The file is taken from disk first and from embedded
					// resources after that.
					string[] parts = s.Split(';');
					string filename = (string)parts[0];
					byte alpha = 0;
					Color color = Color.White;
					if( parts.Length > 1 )
					{
						alpha = byte.Parse(parts[1]);
						if( parts.Length > 2 )
						{
							color = ColorImpl.GetColor(parts[2]);
						}
					}

					Bitmap bmp = null;
					string resolvedFile = SatelliteFile.ResolveFileName( filename );
					if( File.Exists(resolvedFile) )
					{
						bmp = new Bitmap( resolvedFile );
					}
					else
					{
						bmp = new Bitmap( Resources.GetResource( filename ) );
					}
					if( alpha > 0 )
					{
						// The blend is a new bitmap, so the opaque one loaded here is disposed.
						using( bmp )
						{
							return _imagesImpl.GetAlphaBlendedImage(filename, bmp, alpha, color);
						}
					}

					return bmp;
				}
			}
		}
		#endregion ImagesImpl

		#region StringImpl

		public class StringImpl : ConstsImpl
		{
			public StringImpl( IConfigSection configSection)
				: base(configSection)
			{
			}
			
			protected override ConstItem defaultObject
			{
				get
				{
					return new StringItem(string.Empty);
				}
			}
			
			protected override ConstItem createFromString(string s)
			{
				return new StringItem(s);
			}
			
			public string MatchClosest( string key)
			{
				return (string)matchClosest(key);
			}
			
			public string this[string key, string defaultValue]
			{
				get
				{
					return (string)Get(key, defaultValue);
				}
			}
			
			public class StringItem : ConstItem
			{
				public StringItem( string definition )
					: base( definition )
				{
				}
			
				protected override object createFromString( string s )
				{
					return s;
				}
			}
		}
		#endregion StringImpl

		#region IntImpl

		public class IntImpl : ConstsImpl
		{
			public IntImpl( IConfigSection configSection)
				: base(configSection)
			{
			}
			
			protected override ConstItem defaultObject
			{
				get
				{
					return new IntItem("0");
				}
			}
			
			protected override ConstItem createFromString(string s)
			{
				return new IntItem(s);
			}
			
			public int MatchClosest( string key)
			{
				return (int)matchClosest(key);
			}
			
			/// <summary>
			/// The default is passed as text and parsed again, which keeps all lookups on one code
			/// path.
			/// </summary>
			public int this[string key, int defaultValue]
			{
				get
				{
					return (int)Get(key, defaultValue.ToString());
				}
			}

			public int this[string key]
			{
				get
				{
					return (int)Get(key, "0");
				}
			}
			
			public class IntItem : ConstItem
			{
				public IntItem( string definition )
					: base( definition )
				{
				}
			
				protected override object createFromString( string s )
				{
					return int.Parse(s);
				}
			}
		}
		#endregion IntImpl

		#region SoundImpl

		public class SoundImpl : ConstsImpl
		{
			public SoundImpl( IConfigSection configSection)
				: base(configSection)
			{
			}
			
			protected override ConstItem defaultObject
			{
				get
				{
					return SoundItem.NoSound;
				}
			}
			
			protected override ConstItem createFromString(string s)
			{
				return new SoundItem(s);
			}
			
			public Sound MatchClosest( string key)
			{
				return (Sound)matchClosest(key);
			}
			
			public Sound this[string key, string defaultValue]
			{
				get
				{
					return (Sound)Get(key, defaultValue);
				}
			}

			public Sound this[string key]
			{
				get
				{
					return (Sound)Get(key, null);
				}
			}

			public class SoundItem : ConstItem
			{
				public static readonly SoundItem NoSound = new SoundItem( null ); 
				public SoundItem( string definition )
					: base( definition )
				{
				}
			
				protected override object createFromString( string s )
				{
					if( s != null )
					{
						Sound bmp = null;
						string resolvedFile = SatelliteFile.ResolveFileName( s );
						if( File.Exists(resolvedFile) )
						{
							bmp = new Sound( resolvedFile );
						}
						else
						{
							Stream strm = Resources.GetResource( s );
							if( strm != null )
							{
								bmp = new Sound( strm );
							}
						}
						if( bmp != null )
						{
							return bmp;
						}
					}
					_log.InfoFormat( "No sound for {0}", s );
					// Both a null definition and a file or resource that cannot be found end here,
					// so a missing sound never throws and always yields Sound.NoSound rather than
					// null.
					return Sound.NoSound;
				}
			}
		}
		#endregion SoundImpl

		#region CustomNodeImpl

		public class CustomNodeImpl : ConstsImpl
		{
			public CustomNodeImpl( IConfigSection configSection)
				: base(configSection)
			{
			}

			/// <summary>
			/// Screens and reports are read from child sections as XML nodes, not from key/value
			/// strings. A node that fails to build is stored as null so the key still exists; Get
			/// then treats it like a missing key.
			/// </summary>
			protected override void loadFromConfig()
			{
				_objects = new Hashtable();

				if( _configSection == null )
				{
					return;
				}

				ScreenItem item;
				foreach( IConfigSection section in _configSection.GetSections() )
				{
					try
					{
						item = new ScreenItem( section.CustomNode );
					}
					catch
					{
						item = null;
						if( _logIsWarnEnabled )
						{
							_log.Warn( GetType().Name + "(Key = " + section.Key + ") Failed" );
						}
					}
					_objects[section.Key] = item;
				}
			}

			protected override ConstItem defaultObject
			{
				get
				{
					return null;
				}
			}
			
			protected override ConstItem createFromString(string s)
			{
				throw new NotSupportedException( "Cannot create ScreenItem from a string" );
			}

			public XmlNode this[string key, string defaultValue]
			{
				get
				{
					return (XmlNode)Get(key, defaultValue);
				}
			}

			public XmlNode this[string key]
			{
				get
				{
					return (XmlNode)Get(key, null);
				}
			}

			public class ScreenItem : ConstItem
			{
				public ScreenItem( XmlNode node ) 
				{
					_object = node;
				}

				protected override object createFromString( string s )
				{
					throw new NotSupportedException( "Cannot create ScreenItem from a string" );
				}
			}
		}
		#endregion CustomNodeImpl
	}
}
