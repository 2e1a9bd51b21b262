using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using log4net;

namespace MelbeMex.Sys.Threading
{
	/// <summary>
	/// One-shot timers keyed by a cookie (compared with Equals). When a timer expires,
	/// ResponseTimedOut is raised once with its cookie and data, on the timer's own thread, so
	/// subscribers marshal to the UI themselves. Setting a cookie again replaces its timer.
	/// </summary>
	public class ResponseTimer : IDisposable
	{
		private static readonly ILog _log = LogManager.GetLogger(typeof(ResponseTimer));

		public delegate void ResponseTimerEvent(object cookie, object data);

		private class TimerEntry
		{
			public object Cookie;
			public object Data;
			public long Due;
		}

		private Dictionary<object, TimerEntry> _timers = new Dictionary<object, TimerEntry>();
		private Stopwatch _clock = Stopwatch.StartNew();
		private EventWaitHandle _wakeEvent;
		private Thread _thread;
		private volatile bool _disposed;

		public event ResponseTimerEvent ResponseTimedOut;

		public ResponseTimer(IEventFactory eventFactory)
		{
			_wakeEvent = eventFactory.CreateEvent(false, false);
			_thread = new Thread(new ThreadStart(TimerThread));
			_thread.Name = "ResponseTimer";
			_thread.IsBackground = true;
			_thread.Start();
		}

		/// <summary>
		/// Starts (or restarts) the timer of the cookie: after timeoutMilliseconds
		/// ResponseTimedOut is raised with cookie and data.
		/// </summary>
		public void SetTimer(object cookie, object data, int timeoutMilliseconds)
		{
			TimerEntry entry = new TimerEntry();
			entry.Cookie = cookie;
			entry.Data = data;
			entry.Due = _clock.ElapsedMilliseconds + timeoutMilliseconds;

			lock (_timers)
			{
				_timers[cookie] = entry;
			}
			_wakeEvent.Set();
		}

		/// <summary>
		/// Stops the timer of the cookie, if any.
		/// </summary>
		public void ClearTimer(object cookie)
		{
			lock (_timers)
			{
				_timers.Remove(cookie);
			}
		}

		private void TimerThread()
		{
			while (!_disposed)
			{
				List<TimerEntry> expired = new List<TimerEntry>();
				int wait = Timeout.Infinite;

				lock (_timers)
				{
					long now = _clock.ElapsedMilliseconds;
					foreach (TimerEntry entry in _timers.Values)
					{
						if (entry.Due <= now)
						{
							expired.Add(entry);
						}
						else if (wait == Timeout.Infinite || entry.Due - now < wait)
						{
							wait = (int)Math.Min(entry.Due - now, int.MaxValue);
						}
					}
					foreach (TimerEntry entry in expired)
					{
						_timers.Remove(entry.Cookie);
					}
				}

				if (expired.Count > 0)
				{
					expired.Sort(delegate(TimerEntry a, TimerEntry b) { return a.Due.CompareTo(b.Due); });
					foreach (TimerEntry entry in expired)
					{
						RaiseTimedOut(entry);
					}
					// Handlers may have set or cleared timers: look again.
					continue;
				}

				_wakeEvent.WaitOne(wait, false);
			}
		}

		private void RaiseTimedOut(TimerEntry entry)
		{
			ResponseTimerEvent handlers = ResponseTimedOut;
			if (handlers == null || _disposed)
			{
				return;
			}

			// Every subscriber gets the event even when another one throws.
			foreach (ResponseTimerEvent handler in handlers.GetInvocationList())
			{
				try
				{
					handler(entry.Cookie, entry.Data);
				}
				catch (Exception ex)
				{
					_log.Error(string.Format("ResponseTimedOut({0}) handler failed", entry.Cookie), ex);
				}
			}
		}

		#region IDisposable Members

		/// <summary>
		/// Stops all timers and the timer thread.
		/// </summary>
		public void Dispose()
		{
			if (_disposed)
			{
				return;
			}
			_disposed = true;

			lock (_timers)
			{
				_timers.Clear();
			}
			_wakeEvent.Set();

			// A handler still running (e.g. waiting for the UI thread) is not waited for long.
			if (Thread.CurrentThread != _thread && _thread.Join(1000))
			{
				_wakeEvent.Close();
			}
		}

		#endregion
	}
}
