using System;
using System.Collections.Generic;
using MelbeMex.Sys.IO;

namespace MelbeMex.Transport.GenericProtocol.Logistics.Jobs.History
{
	/// <summary>
	/// The MCC answers a job history request with the jobs of the driver in that time: dispatch id, title,
	/// date and status of each.
	/// </summary>
	public class SendJobHistorySegment : SegmentLayer
	{
		private List<JobHistoryItem> _jobs = new List<JobHistoryItem>();

		public SendJobHistorySegment() : base((int)Commands.LogisticsSegmentTypes.SendJobHistory)
		{
		}

		public SendJobHistorySegment(SegmentLayer segment) : base(segment)
		{
			DecodeData();
		}

		/// <summary>
		/// There is no setter, so callers add items to this list.
		/// </summary>
		public List<JobHistoryItem> Jobs { get { return _jobs; } }

		protected override void Encode(ByteStreamWriter writer)
		{
			// A two-byte count, then each item as dispatch id, title, date and a one-byte status.
			writer.Write2ByteInteger(_jobs.Count);
			foreach (JobHistoryItem item in _jobs)
			{
				writer.Write4ByteInteger(item.DispatchId);
				WriteString(writer, item.Title);
				WriteDateTime(writer, item.JobDate);
				writer.WriteByte((byte)item.Status);
			}
		}

		/// <summary>
		/// Appends to the list, which is empty on a segment built from received data.
		/// </summary>
		protected override void Decode(ByteStreamReader reader)
		{
			int count = reader.Read2ByteInteger();
			for (int i = 0; i < count; i++)
			{
				JobHistoryItem item = new JobHistoryItem();
				item.DispatchId = reader.Read4ByteInteger();
				item.Title = ReadString(reader);
				item.JobDate = ReadDateTime(reader);
				item.Status = (JobStatus)reader.ReadByte();
				_jobs.Add(item);
			}
		}

		/// <summary>
		/// One job of the history.
		/// </summary>
		public class JobHistoryItem
		{
			private int _dispatchId;
			private string _title;
			private DateTime _jobDate;
			private JobStatus _status;

			public int DispatchId { get { return _dispatchId; } set { _dispatchId = value; } }
			public string Title { get { return _title; } set { _title = value; } }
			public DateTime JobDate { get { return _jobDate; } set { _jobDate = value; } }
			public JobStatus Status { get { return _status; } set { _status = value; } }
		}
	}
}
