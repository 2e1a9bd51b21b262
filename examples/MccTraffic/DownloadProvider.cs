using System;
using System.Collections.Generic;
using MelbeMex.Services.DownloadUpdates;
using MelbeMex.Sys.Config;
using MelbeMex.Sys.Services;
using MelbeMex.Transport.CE.Core.Security;

namespace MelbeMex.Examples.MccTraffic
{
	/// <summary>
	/// Downloads one kind of update (its name: WinCE, NEC or ShellConfig) in memory: a header
	/// starts it, segments are kept by number, and the verify either asks the MCC again for the
	/// segments missing (then for the verify) or checks the size and checksum (the sum of the
	/// bytes, as the MCC stand-in makes it) and reports the update ready. It installs nothing.
	/// </summary>
	public class DownloadProvider : IDownloadUpdateProvider
	{
		private string _name;
		private int _segmentCount;
		private bool _fetchingMissing;
		private readonly SortedDictionary<int, byte[]> _segments = new SortedDictionary<int, byte[]>();

		public event DownloadProgress OnDownloadProgress;
		public event UpdateReady OnUpdateReady;

		public string Name { get { return _name; } }

		public void Initialise(string name, IConfigSection configSection)
		{
			_name = name;
		}

		private static BaseMccDataHandler DataHandler
		{
			get { return (BaseMccDataHandler)((InterfaceCommsService)ServicesList.Instance["Mcc"]).DataHandler; }
		}

		public void NewUpdateToDownload(int major, int minor, int segmentCount, uint checksum)
		{
			Console.WriteLine("download {0}: version {1}.{2}, {3} segment(s), checksum {4}", _name, major, minor, segmentCount, checksum);
			_segmentCount = segmentCount;
			_fetchingMissing = false;
			_segments.Clear();
		}

		public void SegmentsDownloaded(int major, int minor, int segmentCount, params SegmentData[] segments)
		{
			foreach (SegmentData segment in segments)
			{
				_segments[segment.SegmentNumber] = segment.Data;
				DownloadProgress handler = OnDownloadProgress;
				if (handler != null)
				{
					handler(_name, segment.SegmentNumber, segmentCount);
				}
			}
			if (_fetchingMissing)
			{
				RequestNextSegment();
			}
		}

		/// <summary>
		/// Asks for the first segment not received, or for the verify when all are here.
		/// </summary>
		public void RequestNextSegment()
		{
			for (int number = 1; number <= _segmentCount; number++)
			{
				if (!_segments.ContainsKey(number))
				{
					DataHandler.DownloadNextSegment(_name, number);
					return;
				}
			}
			DataHandler.RetrieveVerify(_name);
		}

		public void RequestSegmentFailed()
		{
			Console.WriteLine("download {0}: a segment failed", _name);
		}

		public void VerifyDownload(uint checksum, uint totalBytes, int segmentCount)
		{
			_segmentCount = segmentCount;
			_fetchingMissing = _segments.Count < segmentCount;
			if (_fetchingMissing)
			{
				RequestNextSegment();
				return;
			}
			uint sum = 0;
			uint length = 0;
			foreach (byte[] data in _segments.Values)
			{
				foreach (byte value in data)
				{
					unchecked { sum += value; }
				}
				length += (uint)data.Length;
			}
			bool ok = sum == checksum && length == totalBytes;
			Console.WriteLine("download {0}: {1} bytes, checksum {2}: {3}", _name, length, sum, ok ? "verified" : "does not match " + checksum + ", " + totalBytes + " bytes");
			UpdateReady handler = OnUpdateReady;
			if (ok && handler != null)
			{
				handler(_name, false);
			}
		}

		public string VersionNumber { get { return "1.0"; } }
		public int MajorNumber { get { return 1; } }
		public int MinorNumber { get { return 0; } }
		public DateTime Date { get { return DateTime.MinValue; } }

		public void Dispose()
		{
		}
	}
}
