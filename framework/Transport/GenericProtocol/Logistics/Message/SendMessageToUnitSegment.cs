using System;
using MelbeMex.Sys.IO;

namespace MelbeMex.Transport.GenericProtocol.Logistics.Message
{
	/// <summary>
	/// MCC to terminal: a message for the driver, whether a reply is wanted, an optional contact
	/// (name, address, phone, position) and when the message expires.
	/// </summary>
	public class SendMessageToUnitSegment : SegmentLayer
	{
		private int _messageId;
		private string _message;
		private bool _replyRequired;
		private string _name;
		private string _address;
		private string _phoneNumber;
		private double _latitude;
		private double _longitude;
		/// <summary>
		/// Defaults to DateTime.MinValue until a value is set or decoded.
		/// </summary>
		private DateTime _expiryDate = DateTime.MinValue;

		public SendMessageToUnitSegment()
			: base((int)Commands.LogisticsSegmentTypes.SendMessageToUnit)
		{
		}

		public SendMessageToUnitSegment(SegmentLayer segment)
			: base(segment)
		{
			DecodeData();
		}

		#region Properties

		public int MessageId
		{
			get { return _messageId; }
			set { _messageId = value; }
		}

		public string Message
		{
			get { return _message; }
			set { _message = value; }
		}

		public bool ReplyRequired
		{
			get { return _replyRequired; }
			set { _replyRequired = value; }
		}

		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		public string Address
		{
			get { return _address; }
			set { _address = value; }
		}

		public string PhoneNumber
		{
			get { return _phoneNumber; }
			set { _phoneNumber = value; }
		}

		public double Latitude
		{
			get { return _latitude; }
			set { _latitude = value; }
		}

		public double Longitude
		{
			get { return _longitude; }
			set { _longitude = value; }
		}

		public DateTime ExpiryDate
		{
			get { return _expiryDate; }
			set { _expiryDate = value; }
		}

		#endregion

		/// <summary>
		/// Nine fields go out in a fixed order: id, text, reply flag, three contact strings,
		/// latitude, longitude and expiry. The contact fields are always written, even when there
		/// is no contact.
		/// </summary>
		protected override void Encode(ByteStreamWriter writer)
		{
			writer.Write4ByteInteger(_messageId);
			WriteString(writer, _message);
			WriteBool(writer, _replyRequired);
			WriteString(writer, _name);
			WriteString(writer, _address);
			WriteString(writer, _phoneNumber);
			WriteDouble(writer, _latitude);
			WriteDouble(writer, _longitude);
			WriteDateTime(writer, _expiryDate);
		}

		/// <summary>
		/// Fields are read in Encode's order. A mismatch in any earlier field misreads every field
		/// after it.
		/// </summary>
		protected override void Decode(ByteStreamReader reader)
		{
			_messageId = reader.Read4ByteInteger();
			_message = ReadString(reader);
			_replyRequired = ReadBool(reader);
			_name = ReadString(reader);
			_address = ReadString(reader);
			_phoneNumber = ReadString(reader);
			_latitude = ReadDouble(reader);
			_longitude = ReadDouble(reader);
			_expiryDate = ReadDateTime(reader);
		}
	}
}
