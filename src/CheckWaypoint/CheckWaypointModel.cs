/*
 * Tracks a set of waypoints against the latest GPS fix. Each waypoint sits in one of two
 * dictionaries, depending on whether the last fix was inside its arrival area. On every GPRMC fix
 * it first classifies all waypoints into approached, departed and arrived lists. It then moves the
 * departed and arrived waypoints between the dictionaries and notifies each one. Initialise must
 * run before any waypoint is added, and Run must run before positions arrive, because Run is what
 * subscribes to the GPS service.
 */
using System.Collections.Generic;
using MelbeMex.Transport.Application;
using MelbeMex.Transport.CE.API;
using MelbeMex.Sys.GPS;
using MelbeMex.Sys.Services;
using MelbeMex.Transport.CE.Core;
using MelbeMex.Sys.Config;
using log4net;

namespace MelbeMex.Transport.CE.Gui.CheckWaypoint
{
    public class CheckWaypointModel : BaseModel, ICheckWaypointModel, IRunnable
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(CheckWaypointModel));
        /// <summary>
        /// Both dictionaries map a waypoint to itself and serve only as sets for fast membership
        /// tests.
        /// </summary>
        private Dictionary<ICheckWaypoint, ICheckWaypoint> _outsideWaypoints;
        private Dictionary<ICheckWaypoint, ICheckWaypoint> _insideWaypoints;
        /// <summary>
        /// These hold the last fix in degrees-decimal-minutes and stay 0,0 until the first GPRMC
        /// fix arrives.
        /// </summary>
        private double _latitude;
        private double _longitude;
        private List<ICheckWaypoint> _approached;
        private List<ICheckWaypoint> _arrived;
        private List<ICheckWaypoint> _departed;

		public override void Initialise(string name, IConfigSection configSection)
		{
			base.Initialise (name, configSection);
            _outsideWaypoints = new Dictionary<ICheckWaypoint, ICheckWaypoint>();
            _insideWaypoints = new Dictionary<ICheckWaypoint, ICheckWaypoint>();
            _approached = new List<ICheckWaypoint>();
            _arrived = new List<ICheckWaypoint>();
            _departed = new List<ICheckWaypoint>();
        }

        public void AddCheckWaypoint(ICheckWaypoint waypoint)
        {
            // A waypoint already held in either set is ignored, so adding it twice does nothing.
            if (!_outsideWaypoints.ContainsKey(waypoint) && !_insideWaypoints.ContainsKey(waypoint))
            {
                // The arrival test uses the last stored fix, or 0,0 before any fix, and a waypoint
                // found inside is told it has arrived at once.
                if (waypoint.ArrivedArea.InArea(_latitude, _longitude))
                {
                    _insideWaypoints.Add(waypoint, waypoint);
                    _log.DebugFormat("adding waypoint {2} to inside list Lat:{0} Long:{1}", waypoint.Latitude, waypoint.Longitude, waypoint.WaypointName);
                    waypoint.Arrived();
                }
                else
                {
                    _outsideWaypoints.Add(waypoint, waypoint);
                    _log.DebugFormat("adding waypoint {2} to outside list Lat:{0} Long:{1}", waypoint.Latitude, waypoint.Longitude, waypoint.WaypointName);
                }
            }
        }

        /// <summary>
        /// Removing a waypoint that is absent is a no-op, and removal sends no Departed
        /// notification even if the waypoint was inside.
        /// </summary>
        public void RemoveCheckWaypoint(ICheckWaypoint waypoint)
        {
            if (_outsideWaypoints.ContainsKey(waypoint))
            {
                _outsideWaypoints.Remove(waypoint);
                _log.DebugFormat("remove waypoint {2} Lat:{0} Long:{1}", waypoint.Latitude, waypoint.Longitude, waypoint.WaypointName);
            }
            if (_insideWaypoints.ContainsKey(waypoint))
            {
                _insideWaypoints.Remove(waypoint);
                _log.DebugFormat("remove waypoint {2} Lat:{0} Long:{1}", waypoint.Latitude, waypoint.Longitude, waypoint.WaypointName);
            }
        }

        /// <summary>
        /// Matches are collected first and removed afterwards, because removing from a dictionary
        /// while enumerating its Keys throws InvalidOperationException.
        /// </summary>
        public void RemoveAll<T>()
        {
            List<ICheckWaypoint> removal = new List<ICheckWaypoint>();

            _log.Debug("Start - Start Remove all checkwaypoints");

            foreach (ICheckWaypoint waypoint in _outsideWaypoints.Keys)
            {
                if (waypoint is T)
                    removal.Add(waypoint);
            }

            foreach (ICheckWaypoint waypoint in _insideWaypoints.Keys)
            {
                if (waypoint is T)
                    removal.Add(waypoint);
            }

            foreach (ICheckWaypoint waypoint in removal)
            {
                _outsideWaypoints.Remove(waypoint);
                _insideWaypoints.Remove(waypoint);
            }

            _log.Debug("End - Remove all checkwaypoints");
    
        }

        public bool IsWaypointInside(ICheckWaypoint waypoint)
        {
            return _insideWaypoints.ContainsKey(waypoint);
        }
        /// <summary>
        /// The three lists are fields that are cleared on every fix. The dictionaries are changed
        /// only after both enumeration loops finish, because changing a dictionary during
        /// enumeration would throw.
        /// </summary>
        private void GPRMCReceived(MelbeMex.Sys.GPS.IGPSProcessed sender, GPRMCPosition position)
        {
            _latitude = position.Latitude.DegreesDecimalMinutes;
            _longitude = position.Longitude.DegreesDecimalMinutes;

            _approached.Clear();
            _arrived.Clear();
            _departed.Clear();

            _log.DebugFormat("CheckWayPoint Start: {0},{1}", _latitude, _longitude);

            // Check for departed from inside waypoints
            foreach (ICheckWaypoint waypoint in _insideWaypoints.Keys)
            {
                // Departures are decided against the inside set as it was before this fix.
                if (!waypoint.ArrivedArea.InArea(_latitude, _longitude))
                {
                    _departed.Add(waypoint);
                }
            }

            double dist;

            foreach (ICheckWaypoint waypoint in _outsideWaypoints.Keys)
            {
                // Check for approached
                if (waypoint.ApproachRequired != ApproachNotification.NeverApproach && waypoint.ApproachArea.InArea(_latitude, _longitude))
                {
                    if (waypoint.ApproachRequired != ApproachNotification.ApproachDistance)
                    {
                        _approached.Add(waypoint);
                    }
                    else
                    {
                        dist = Utility.DistanceBetweenPoints(waypoint.Latitude, waypoint.Longitude, _latitude, _longitude);
                        if (waypoint.ApproachDistance > dist)
                            _approached.Add(waypoint);
                    }
                }
                // Check for arrived
                if (waypoint.ArrivedArea.InArea(_latitude, _longitude))
                {
                    _arrived.Add(waypoint);
                }
            }

            // Announce occurrences
            foreach (ICheckWaypoint waypoint in _approached)
            {
                _log.DebugFormat("approaching waypoint {0}", waypoint.WaypointName);
                waypoint.Approach();
            }

            // A waypoint moved outside here is not tested for arrival until the next fix.
            foreach (ICheckWaypoint waypoint in _departed)
            {
                _insideWaypoints.Remove(waypoint);
                _outsideWaypoints.Add(waypoint, waypoint);
                _log.DebugFormat("departed waypoint {0}", waypoint.WaypointName);
                waypoint.Departed();
            }

            foreach (ICheckWaypoint waypoint in _arrived)
            {
                // Departures are handled before arrivals; the two lists never share a
                // waypoint because each came from a different dictionary.
                _outsideWaypoints.Remove(waypoint);
                _insideWaypoints.Add(waypoint, waypoint);
                _log.DebugFormat("arrived waypoint {0}", waypoint.WaypointName);
                waypoint.Arrived();
             }

            _log.Debug("CheckWayPoint End");
        }

        #region IRunnable Members
        public void Run()
        {
			// If no "GPS" service is registered as an IGPSService, nothing subscribes and the
			// model never sees a position.
			IGPSService gps = ServicesList.Instance["GPS"] as IGPSService;
			if (gps != null)
			{
				gps.Processed.GPRMCReceived += new GPSValueChanged(GPRMCReceived);
			}
        }


        #endregion
    }
}
