using MelbeMex.Sys.IO;

namespace MelbeMex.Transport.GenericProtocol.Logistics
{
	/// <summary>
	/// Terminal to MCC: the driver logs out.
	/// </summary>
	public class LogoutSegment : SegmentLayer
	{
		private int _odometer;
		private int _totalFuel;
		private int _palletsCount;
		private string _serial;

		public LogoutSegment()
			: base((int)Commands.LogisticsSegmentTypes.Logout)
		{
		}

		public LogoutSegment(SegmentLayer segment)
			: base(segment)
		{
			// The segment is decoded as it is built, so a received logout can be read straight
			// from its properties.
			DecodeData();
		}

		#region Properties

		public int Odometer
		{
			get { return _odometer; }
			set { _odometer = value; }
		}

		public int TotalFuel
		{
			get { return _totalFuel; }
			set { _totalFuel = value; }
		}

		public int PalletsCount
		{
			get { return _palletsCount; }
			set { _palletsCount = value; }
		}

		public string Serial
		{
			get { return _serial; }
			set { _serial = value; }
		}

		#endregion

		/// <summary>
		/// Serial is written last and Decode reads it last. A new field has to be added to both
		/// methods at the same place.
		/// </summary>
		protected override void Encode(ByteStreamWriter writer)
		{
			writer.Write4ByteInteger(_odometer);
			writer.Write4ByteInteger(_totalFuel);
			writer.Write4ByteInteger(_palletsCount);
			WriteString(writer, _serial);
		}

		protected override void Decode(ByteStreamReader reader)
		{
			_odometer = reader.Read4ByteInteger();
			_totalFuel = reader.Read4ByteInteger();
			_palletsCount = reader.Read4ByteInteger();
			_serial = ReadString(reader);
		}
	}
}
