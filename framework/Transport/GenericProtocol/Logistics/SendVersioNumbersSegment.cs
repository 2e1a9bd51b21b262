using MelbeMex.Sys.IO;

namespace MelbeMex.Transport.GenericProtocol.Logistics
{
	/// <summary>
	/// MCC to terminal: the WinCE, NEC and shell configuration versions the unit should run.
	/// </summary>
	public class SendVersioNumbersSegment : SegmentLayer
	{
		/// <summary>
		/// Each version part is sent here as its own 4-byte integer, unlike
		/// SendLoginResponseSegment, which sends versions through WriteVersion.
		/// </summary>
		private int _winCeMajor;
		private int _winCeMinor;
		private int _necMajor;
		private int _necMinor;
		private int _shellConfigMajor;
		private int _shellConfigMinor;

		public SendVersioNumbersSegment()
			: base((int)Commands.LogisticsSegmentTypes.SendVersionNumbers)
		{
		}

		public SendVersioNumbersSegment(SegmentLayer segment)
			: base(segment)
		{
			DecodeData();
		}

		#region Properties

		public int WinCeMajor
		{
			get { return _winCeMajor; }
			set { _winCeMajor = value; }
		}

		public int WinCeMinor
		{
			get { return _winCeMinor; }
			set { _winCeMinor = value; }
		}

		public int NecMajor
		{
			get { return _necMajor; }
			set { _necMajor = value; }
		}

		public int NecMinor
		{
			get { return _necMinor; }
			set { _necMinor = value; }
		}

		public int ShellConfigMajor
		{
			get { return _shellConfigMajor; }
			set { _shellConfigMajor = value; }
		}

		public int ShellConfigMinor
		{
			get { return _shellConfigMinor; }
			set { _shellConfigMinor = value; }
		}

		#endregion

		/// <summary>
		/// Six 4-byte integers go out, major before minor for WinCE, NEC and shell config. Decode
		/// reads them in this order, so swapping a pair would swap major and minor.
		/// </summary>
		protected override void Encode(ByteStreamWriter writer)
		{
			writer.Write4ByteInteger(_winCeMajor);
			writer.Write4ByteInteger(_winCeMinor);
			writer.Write4ByteInteger(_necMajor);
			writer.Write4ByteInteger(_necMinor);
			writer.Write4ByteInteger(_shellConfigMajor);
			writer.Write4ByteInteger(_shellConfigMinor);
		}

		protected override void Decode(ByteStreamReader reader)
		{
			_winCeMajor = reader.Read4ByteInteger();
			_winCeMinor = reader.Read4ByteInteger();
			_necMajor = reader.Read4ByteInteger();
			_necMinor = reader.Read4ByteInteger();
			_shellConfigMajor = reader.Read4ByteInteger();
			_shellConfigMinor = reader.Read4ByteInteger();
		}
	}
}
