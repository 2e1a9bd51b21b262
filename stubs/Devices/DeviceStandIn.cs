// Stand-in part: what the device stand-ins (NEC link, M16 modem, GPS receiver) have alike, their
// version, no providers, and the loopback listener they are driven through.
using System;
using System.Collections;

using MelbeMex.Sys;

namespace MelbeMex.Stubs.Devices
{
	/// <summary>
	/// The version (the stand-in assembly's), the empty provider list and the Dispose of a device
	/// stand-in; Dispose stops its listener.
	/// </summary>
	public abstract class DeviceStandIn : IVersion, IEnumerable, IDisposable
	{
		protected LineListener _listener;

		#region IVersion Members

		public string VersionNumber
		{
			get { return string.Format("{0}.{1}", MajorNumber, MinorNumber); }
		}

		public int MajorNumber
		{
			get { return GetType().Assembly.GetName().Version.Major; }
		}

		public int MinorNumber
		{
			get { return GetType().Assembly.GetName().Version.Minor; }
		}

		public DateTime Date
		{
			get { return new System.IO.FileInfo(GetType().Assembly.Location).LastWriteTime; }
		}

		#endregion

		public IEnumerator GetEnumerator()
		{
			return new object[0].GetEnumerator();
		}

		public void Dispose()
		{
			_listener.Dispose();
		}
	}
}
