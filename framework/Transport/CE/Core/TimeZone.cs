using System;
using System.Collections.Generic;
using log4net;

namespace MelbeMex.Transport.CE.Core
{
	/// <summary>
	/// A time zone named as Windows names it ("AUS Eastern Standard Time"). A process cannot change
	/// the system zone here, so Set makes it the local zone of this program only (the TZ variable,
	/// which Mono reads) and logs it.
	/// </summary>
	public class TimeZone
	{
		private static readonly ILog _log = LogManager.GetLogger(typeof(TimeZone));

		/// <summary>
		/// Windows names of the zones the terminals use, for systems that only know tz ids.
		/// </summary>
		private static readonly Dictionary<string, string> _tzIds = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
		{
			{ "AUS Eastern Standard Time", "Australia/Sydney" },
			{ "E. Australia Standard Time", "Australia/Brisbane" },
			{ "Cen. Australia Standard Time", "Australia/Adelaide" },
			{ "AUS Central Standard Time", "Australia/Darwin" },
			{ "W. Australia Standard Time", "Australia/Perth" },
			{ "Tasmania Standard Time", "Australia/Hobart" },
			{ "New Zealand Standard Time", "Pacific/Auckland" },
			{ "GMT Standard Time", "Europe/London" },
			{ "UTC", "Etc/UTC" }
		};

		private static bool _autoAdjust = true;

		private string _name;
		private TimeZoneInfo _zone;

		private TimeZone(string name, TimeZoneInfo zone)
		{
			_name = name;
			_zone = zone;
		}

		/// <summary>
		/// Whether daylight saving is followed; kept and logged only.
		/// </summary>
		public static bool AutoAdjust
		{
			get { return _autoAdjust; }
			set { _autoAdjust = value; }
		}

		/// <summary>
		/// The zone of that name; throws TimeZoneNotFoundException for a name neither the system
		/// nor the table above knows.
		/// </summary>
		public static TimeZone FromName(string name)
		{
			try
			{
				return new TimeZone(name, TimeZoneInfo.FindSystemTimeZoneById(name));
			}
			catch (TimeZoneNotFoundException)
			{
				string tzId;
				if (name == null || !_tzIds.TryGetValue(name, out tzId))
				{
					throw;
				}
				return new TimeZone(name, TimeZoneInfo.FindSystemTimeZoneById(tzId));
			}
		}

		/// <summary>
		/// Makes this zone the program's local zone.
		/// </summary>
		public void Set()
		{
			Environment.SetEnvironmentVariable("TZ", _zone.Id);
			TimeZoneInfo.ClearCachedData();
			_log.InfoFormat("Time zone for this program set to {0} ({1}), auto adjust {2}", _name, _zone.Id, _autoAdjust);
		}

		public override string ToString()
		{
			return _zone.DisplayName;
		}
	}
}
