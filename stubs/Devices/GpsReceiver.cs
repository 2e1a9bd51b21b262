// Stand-in for the GPS receiver (service "GPS"): takes NMEA $GPRMC sentences from a tester over a
// loopback port instead of the receiver's serial line.
using System;
using System.Globalization;

using log4net;

using MelbeMex.Sys.Config;
using MelbeMex.Sys.GPS;
using MelbeMex.Sys.Services;
using MelbeMex.Transport.CE.Core;

namespace MelbeMex.Stubs.Devices
{
	/// <summary>
	/// Parses each $GPRMC line (time, validity, latitude, longitude, speed in knots, heading, date)
	/// into a GPRMCPosition, keeps it as Position and raises GPRMCReceived on the window's thread.
	/// A sentence with status V is kept as DataNotValid. Other sentences are ignored.
	/// </summary>
	public class GpsReceiver : DeviceStandIn, IGPSService, IGPSProcessed, IRunnable
	{
		private static readonly ILog _log = LogManager.GetLogger(typeof(GpsReceiver));

		private string _name;
		private int _port;
		private GPRMCPosition _position;

		public event GPSValueChanged GPRMCReceived;

		public string Name
		{
			get { return _name; }
		}

		public int Port
		{
			get { return _listener.Port; }
		}

		public IGPSProcessed Processed
		{
			get { return this; }
		}

		public GPRMCPosition Position
		{
			get { return _position; }
		}

		public void Initialise(string name, IConfigSection configSection)
		{
			_name = name;
			_port = configSection["Port", 0];
			_listener = new LineListener(name, LineReceived);
		}

		public void Run()
		{
			_listener.Start(_port);
		}

		public void LineReceived(string line)
		{
			if (!line.StartsWith("$GPRMC,"))
			{
				_log.DebugFormat("GPS ignored {0}", line);
				return;
			}
			int star = line.IndexOf('*');
			string[] fields = (star > 0 ? line.Substring(0, star) : line).Split(',');

			DateTime time = DateTime.ParseExact(fields[9] + fields[1].Split('.')[0], "ddMMyyHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
			GPRMCPosition.ModeIndicatorTypes mode = fields[2] == "A" ? GPRMCPosition.ModeIndicatorTypes.Autonomous : GPRMCPosition.ModeIndicatorTypes.DataNotValid;
			GPRMCPosition position = new GPRMCPosition(time,
				new Coordinate(ParseDegrees(fields[3], fields[4] == "S")),
				new Coordinate(ParseDegrees(fields[5], fields[6] == "W")),
				ParseNumber(fields[7]), ParseNumber(fields[8]), mode);
			_position = position;

			UISafeInvoker.Instance.BeginInvoke(delegate(object[] arguments)
			{
				GPSValueChanged handler = GPRMCReceived;
				if (handler != null)
				{
					handler(this, position);
				}
			});
		}

		/// <summary>
		/// NMEA gives degrees and decimal minutes, "3749.5000" = 37 degrees 49.5 minutes.
		/// </summary>
		private static double ParseDegrees(string value, bool negative)
		{
			double raw = ParseNumber(value);
			double degrees = Math.Floor(raw / 100);
			double result = degrees + (raw - degrees * 100) / 60;
			return negative ? -result : result;
		}

		private static double ParseNumber(string value)
		{
			return value.Length == 0 ? 0 : double.Parse(value, CultureInfo.InvariantCulture);
		}
	}
}
