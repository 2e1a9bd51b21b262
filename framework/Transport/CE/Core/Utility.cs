using System;
using System.Globalization;
using log4net;
using MelbeMex.Sys.Config;

namespace MelbeMex.Transport.CE.Core
{
	/// <summary>
	/// Device facts read once from the "Consts" section of the shell configuration (keys
	/// HardwareType, WinCeImageVersion, WinCeImageProduct), the display brightness, and the
	/// distance between two positions.
	/// </summary>
	public static class Utility
	{
		private static readonly ILog _log = LogManager.GetLogger(typeof(Utility));

		/// <summary>
		/// The terminal models the shell tells apart; Unknown is a plain PC.
		/// </summary>
		public enum HardwareTypes
		{
			Unknown,
			NEC,
			Intermec2,
			Intermec4,
			Symbol,
			Honeywell,
			Streamlink,
			StreamlinkMarlin,
			Marlin,
			OTK,
			TD42,
			BarCodeScanner,
			LPA1_0_to_LPA3_1,
			LPA3_2_and_higher,
			EPIC
		}

		private const double EARTH_RADIUS_METRES = 6371000.0;

		private static readonly object _lock = new object();
		private static bool _settingsRead;
		private static HardwareTypes _hardwareType = HardwareTypes.Unknown;
		private static double _winCeImageVersion = 6.0;
		private static string _winCeImageProduct = "Mono";
		private static int _brightness = 1;

		#region Device settings
		public static HardwareTypes HardwareType
		{
			get
			{
				ReadSettings();
				return _hardwareType;
			}
		}

		public static double WinCeImageVersion
		{
			get
			{
				ReadSettings();
				return _winCeImageVersion;
			}
		}

		public static string WinCeImageProduct
		{
			get
			{
				ReadSettings();
				return _winCeImageProduct;
			}
		}

		/// <summary>
		/// The backlight level; this build only keeps the value.
		/// </summary>
		public static int Brightness
		{
			get { return _brightness; }
			set { _brightness = value; }
		}

		private static void ReadSettings()
		{
			lock (_lock)
			{
				if (_settingsRead)
				{
					return;
				}
				_settingsRead = true;

				ConfigurationSettings settings = ConfigurationSettings.Singleton;
				IConfigSection section = settings == null ? null : settings.GetConfigSection("Consts");
				if (section == null)
				{
					return;
				}
				_hardwareType = (HardwareTypes)Enum.Parse(typeof(HardwareTypes), section["HardwareType", HardwareTypes.Unknown.ToString()], true);
				_winCeImageVersion = double.Parse(section["WinCeImageVersion", "6.0"], CultureInfo.InvariantCulture);
				_winCeImageProduct = section["WinCeImageProduct", _winCeImageProduct];
				_log.InfoFormat("Hardware {0}, image {1} {2}", _hardwareType, _winCeImageProduct, _winCeImageVersion);
			}
		}
		#endregion

		/// <summary>
		/// Great-circle (haversine) distance in metres between two positions in degrees and decimal
		/// minutes (ddmm.mmmm, sign kept), the unit the callers hold positions in.
		/// </summary>
		public static double DistanceBetweenPoints(double latitude1, double longitude1, double latitude2, double longitude2)
		{
			double lat1 = ToDegrees(latitude1) * Math.PI / 180.0;
			double lat2 = ToDegrees(latitude2) * Math.PI / 180.0;
			double dLat = lat2 - lat1;
			double dLon = (ToDegrees(longitude2) - ToDegrees(longitude1)) * Math.PI / 180.0;

			double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) +
				Math.Cos(lat1) * Math.Cos(lat2) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
			return EARTH_RADIUS_METRES * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
		}

		private static double ToDegrees(double degreesDecimalMinutes)
		{
			double value = Math.Abs(degreesDecimalMinutes);
			return Math.Sign(degreesDecimalMinutes) * (Math.Floor(value / 100.0) + (value % 100.0) / 60.0);
		}
	}
}
