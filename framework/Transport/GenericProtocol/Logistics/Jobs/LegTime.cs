using System;

namespace MelbeMex.Transport.GenericProtocol.Logistics.Jobs
{
	/// <summary>
	/// When the vehicle is due at a leg and due to leave it, each with its tolerance in minutes;
	/// DateTime.MinValue for no time.
	/// </summary>
	public class LegTime
	{
		private DateTime _arriveTime;
		private int _arriveTimeTolerance;
		private DateTime _departTime;
		private int _departTimeTolerance;

		public DateTime ArriveTime { get { return _arriveTime; } set { _arriveTime = value; } }
		public int ArriveTimeTolerance { get { return _arriveTimeTolerance; } set { _arriveTimeTolerance = value; } }
		public DateTime DepartTime { get { return _departTime; } set { _departTime = value; } }
		public int DepartTimeTolerance { get { return _departTimeTolerance; } set { _departTimeTolerance = value; } }
	}
}
