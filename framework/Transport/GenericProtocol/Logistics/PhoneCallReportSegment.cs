using MelbeMex.Sys.IO;

namespace MelbeMex.Transport.GenericProtocol.Logistics
{
	/// <summary>
	/// Terminal to MCC: one entry of the call log (call or SMS).
	/// </summary>
	public class PhoneCallReportSegment : SegmentLayer
	{
		private PhoneCallTypes _phoneCallType;
		private int _callTime;
		private string _phoneNumber;
		private string _simCardNumber;
		private string _smsMessage;

		public PhoneCallReportSegment()
			: base((int)Commands.LogisticsSegmentTypes.PhoneCallReport)
		{
		}

		public PhoneCallReportSegment(SegmentLayer segment)
			: base(segment)
		{
			DecodeData();
		}

		#region Properties

		public PhoneCallTypes PhoneCallType
		{
			get { return _phoneCallType; }
			set { _phoneCallType = value; }
		}

		public int CallTime
		{
			get { return _callTime; }
			set { _callTime = value; }
		}

		public string PhoneNumber
		{
			get { return _phoneNumber; }
			set { _phoneNumber = value; }
		}

		public string SimCardNumber
		{
			get { return _simCardNumber; }
			set { _simCardNumber = value; }
		}

		public string SmsMessage
		{
			get { return _smsMessage; }
			set { _smsMessage = value; }
		}

		#endregion

		protected override void Encode(ByteStreamWriter writer)
		{
			// The call type travels as one byte, so PhoneCallTypes values must stay within 0 to
			// 255.
			writer.WriteByte((byte)_phoneCallType);
			writer.Write4ByteInteger(_callTime);
			WriteString(writer, _phoneNumber);
			WriteString(writer, _simCardNumber);
			WriteString(writer, _smsMessage);
		}

		protected override void Decode(ByteStreamReader reader)
		{
			// The byte is cast without a range check, so an unknown value gives a PhoneCallTypes
			// that names no member.
			_phoneCallType = (PhoneCallTypes)reader.ReadByte();
			_callTime = reader.Read4ByteInteger();
			_phoneNumber = ReadString(reader);
			_simCardNumber = ReadString(reader);
			_smsMessage = ReadString(reader);
		}
	}
}
