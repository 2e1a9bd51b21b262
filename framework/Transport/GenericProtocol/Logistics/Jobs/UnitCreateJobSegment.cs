using System.Collections.Generic;
using MelbeMex.Sys.IO;
using MelbeMex.Transport.GenericProtocol.Logistics.Lists;

namespace MelbeMex.Transport.GenericProtocol.Logistics.Jobs
{
	/// <summary>
	/// Sends the MCC a job the driver created on the terminal from a job template, with the customer of the
	/// job and of each of its legs.
	/// </summary>
	public class UnitCreateJobSegment : SegmentLayer
	{
		private int _dispatchId;
		private string _jobReference;
		private int _jobReferenceInt;
		private int _jobTemplateId;
		private ListId _jobTemplateListId;
		private string _title;
		private string _docketNumber;
		private List<NewLegInfo> _legInfo = new List<NewLegInfo>();
		private int _odometer;
		private int _totalFuel;
		private int _customerId;
		private ListId _customerListId;

		public UnitCreateJobSegment() : base((int)Commands.LogisticsSegmentTypes.UnitCreateJob)
		{
		}

		public UnitCreateJobSegment(SegmentLayer segment) : base(segment)
		{
			DecodeData();
		}

		public int DispatchId { get { return _dispatchId; } set { _dispatchId = value; } }
		public string JobReference { get { return _jobReference; } set { _jobReference = value; } }
		public int JobReferenceInt { get { return _jobReferenceInt; } set { _jobReferenceInt = value; } }
		public int JobTemplateId { get { return _jobTemplateId; } set { _jobTemplateId = value; } }
		public ListId JobTemplateListId { get { return _jobTemplateListId; } set { _jobTemplateListId = value; } }
		public string Title { get { return _title; } set { _title = value; } }
		public string DocketNumber { get { return _docketNumber; } set { _docketNumber = value; } }
		/// <summary>
		/// Unlike the other list properties, this one has a setter. Encode reads Count, so the list
		/// must not be null when encoding.
		/// </summary>
		public List<NewLegInfo> LegInfo { get { return _legInfo; } set { _legInfo = value; } }
		public int Odometer { get { return _odometer; } set { _odometer = value; } }
		public int TotalFuel { get { return _totalFuel; } set { _totalFuel = value; } }
		public int CustomerId { get { return _customerId; } set { _customerId = value; } }
		public ListId CustomerListId { get { return _customerListId; } set { _customerListId = value; } }

		protected override void Encode(ByteStreamWriter writer)
		{
			writer.Write4ByteInteger(_dispatchId);
			WriteString(writer, _jobReference);
			writer.Write4ByteInteger(_jobReferenceInt);
			writer.Write4ByteInteger(_jobTemplateId);
			WriteListId(writer, _jobTemplateListId);
			WriteString(writer, _title);
			WriteString(writer, _docketNumber);
			// The leg count is written in 2 bytes and read back the same way, so the number of
			// legs must fit in 2 bytes.
			writer.Write2ByteInteger(_legInfo.Count);
			foreach (NewLegInfo info in _legInfo)
			{
				writer.Write4ByteInteger(info.LegId);
				// The leg type is cut to one byte, so LegTypes values must fit in 0 to 255. Decode
				// casts the byte back without a range check.
				writer.WriteByte((byte)info.LegType);
				writer.Write4ByteInteger(info.CustomerId);
				WriteListId(writer, info.CustomerListId);
			}
			// The odometer, fuel and the job's own customer come after the legs. Decode reads them
			// in this order.
			writer.Write4ByteInteger(_odometer);
			writer.Write4ByteInteger(_totalFuel);
			writer.Write4ByteInteger(_customerId);
			WriteListId(writer, _customerListId);
		}

		protected override void Decode(ByteStreamReader reader)
		{
			_dispatchId = reader.Read4ByteInteger();
			_jobReference = ReadString(reader);
			_jobReferenceInt = reader.Read4ByteInteger();
			_jobTemplateId = reader.Read4ByteInteger();
			_jobTemplateListId = ReadListId(reader);
			_title = ReadString(reader);
			_docketNumber = ReadString(reader);
			// Start a fresh list so that a decode never adds to legs that were already there.
			_legInfo = new List<NewLegInfo>();
			int count = reader.Read2ByteInteger();
			for (int i = 0; i < count; i++)
			{
				NewLegInfo info = new NewLegInfo();
				info.LegId = reader.Read4ByteInteger();
				info.LegType = (LegTypes)reader.ReadByte();
				info.CustomerId = reader.Read4ByteInteger();
				info.CustomerListId = ReadListId(reader);
				_legInfo.Add(info);
			}
			_odometer = reader.Read4ByteInteger();
			_totalFuel = reader.Read4ByteInteger();
			_customerId = reader.Read4ByteInteger();
			_customerListId = ReadListId(reader);
		}

		/// <summary>
		/// One leg of the new job: the leg the terminal numbered and the customer it goes to.
		/// </summary>
		public class NewLegInfo
		{
			private int _legId;
			private LegTypes _legType;
			private int _customerId;
			private ListId _customerListId;

			public NewLegInfo()
			{
			}

			public NewLegInfo(int legId, LegTypes legType, int customerId, ListId customerListId)
			{
				_legId = legId;
				_legType = legType;
				_customerId = customerId;
				_customerListId = customerListId;
			}

			public int LegId { get { return _legId; } set { _legId = value; } }
			public LegTypes LegType { get { return _legType; } set { _legType = value; } }
			public int CustomerId { get { return _customerId; } set { _customerId = value; } }
			public ListId CustomerListId { get { return _customerListId; } set { _customerListId = value; } }
		}
	}
}
