using System;
using MelbeMex.Sys.IO;

namespace MelbeMex.Transport.GenericProtocol.Logistics.Jobs.History
{
	/// <summary>
	/// Asks the MCC for the jobs of a driver between two times.
	/// </summary>
	public class RequestJobHistorySegment : SegmentLayer
	{
		private int _driverId;
		private DateTime _startTime;
		private DateTime _endTime;

		public RequestJobHistorySegment() : base((int)Commands.LogisticsSegmentTypes.RequestJobHistory)
		{
		}

		public RequestJobHistorySegment(SegmentLayer segment) : base(segment)
		{
			DecodeData();
		}

		public int DriverId { get { return _driverId; } set { _driverId = value; } }
		public DateTime StartTime { get { return _startTime; } set { _startTime = value; } }
		public DateTime EndTime { get { return _endTime; } set { _endTime = value; } }

		/// <summary>
		/// Driver id first, then the start and end times. Decode reads them in the same order.
		/// </summary>
		protected override void Encode(ByteStreamWriter writer)
		{
			writer.Write4ByteInteger(_driverId);
			WriteDateTime(writer, _startTime);
			WriteDateTime(writer, _endTime);
		}

		protected override void Decode(ByteStreamReader reader)
		{
			_driverId = reader.Read4ByteInteger();
			_startTime = ReadDateTime(reader);
			_endTime = ReadDateTime(reader);
		}
	}
}
