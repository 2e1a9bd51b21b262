using MelbeMex.Sys.IO;

namespace MelbeMex.Transport.GenericProtocol.Logistics
{
	/// <summary>
	/// Terminal to MCC: the start or end of a driver break.
	/// </summary>
	public class DriverBreakSegment : SegmentLayer
	{
		private BreakType _breakType;
		private bool _startBreak;
		private int _odometer;
		private int _totalFuel;

		public DriverBreakSegment()
			: base((int)Commands.LogisticsSegmentTypes.DriverBreak)
		{
		}

		/// <summary>
		/// Decodes the received generic segment here, so every field is filled when construction
		/// ends.
		/// </summary>
		public DriverBreakSegment(SegmentLayer segment)
			: base(segment)
		{
			DecodeData();
		}

		#region Properties

		public BreakType BreakType
		{
			get { return _breakType; }
			set { _breakType = value; }
		}

		public bool StartBreak
		{
			get { return _startBreak; }
			set { _startBreak = value; }
		}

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

		#endregion

		/// <summary>
		/// The field order must match Decode exactly: a one-byte type, a bool, then two 4-byte
		/// integers.
		/// </summary>
		protected override void Encode(ByteStreamWriter writer)
		{
			writer.WriteByte((byte)_breakType);
			WriteBool(writer, _startBreak);
			writer.Write4ByteInteger(_odometer);
			writer.Write4ByteInteger(_totalFuel);
		}

		protected override void Decode(ByteStreamReader reader)
		{
			// Any byte is accepted, including values that BreakType does not name.
			_breakType = (BreakType)reader.ReadByte();
			_startBreak = ReadBool(reader);
			_odometer = reader.Read4ByteInteger();
			_totalFuel = reader.Read4ByteInteger();
		}
	}
}
