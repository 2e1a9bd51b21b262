using MelbeMex.Sys.IO;

namespace MelbeMex.Transport.GenericProtocol.Logistics
{
	/// <summary>
	/// MCC to terminal: an error the MCC reports, with its code, text and the data it concerns.
	/// </summary>
	public class ErrorMessageSegment : SegmentLayer
	{
		private int _errorCode;
		private string _errorMessage;
		private string _associatedData;

		public ErrorMessageSegment()
			: base((int)Commands.LogisticsSegmentTypes.ErrorMessage)
		{
		}

		/// <summary>
		/// Fills the fields from the received segment's data at once.
		/// </summary>
		public ErrorMessageSegment(SegmentLayer segment)
			: base(segment)
		{
			DecodeData();
		}

		#region Properties

		public int ErrorCode
		{
			get { return _errorCode; }
			set { _errorCode = value; }
		}

		public string ErrorMessage
		{
			get { return _errorMessage; }
			set { _errorMessage = value; }
		}

		public string AssociatedData
		{
			get { return _associatedData; }
			set { _associatedData = value; }
		}

		#endregion

		/// <summary>
		/// The code comes first and the two strings follow. Decode reads them in the same order, so
		/// both methods must change together.
		/// </summary>
		protected override void Encode(ByteStreamWriter writer)
		{
			writer.Write4ByteInteger(_errorCode);
			WriteString(writer, _errorMessage);
			WriteString(writer, _associatedData);
		}

		protected override void Decode(ByteStreamReader reader)
		{
			_errorCode = reader.Read4ByteInteger();
			_errorMessage = ReadString(reader);
			_associatedData = ReadString(reader);
		}
	}
}
