using MelbeMex.Sys.IO;

namespace MelbeMex.Transport.GenericProtocol.Logistics.PreDefinedFunction
{
	/// <summary>
	/// Terminal to MCC: the result of a predefined function.
	/// </summary>
	public class PreDefinedFunctionResultSegment : SegmentLayer
	{
		private PredefinedFunction _function;
		private bool _complete;
		private byte[] _result;

		public PreDefinedFunctionResultSegment()
			: base((int)Commands.LogisticsSegmentTypes.PreDefinedFunctionResult)
		{
		}

		public PreDefinedFunctionResultSegment(SegmentLayer segment)
			: base(segment)
		{
			DecodeData();
		}

		#region Properties

		public PredefinedFunction Function
		{
			get { return _function; }
			set { _function = value; }
		}

		public bool Complete
		{
			get { return _complete; }
			set { _complete = value; }
		}

		public byte[] Result
		{
			get { return _result; }
			set { _result = value; }
		}

		#endregion

		protected override void Encode(ByteStreamWriter writer)
		{
			// One byte for the function goes first, then the completion flag, then the raw result
			// bytes, which this class does not interpret.
			writer.WriteByte((byte)_function);
			WriteBool(writer, _complete);
			WriteBytes(writer, _result);
		}

		protected override void Decode(ByteStreamReader reader)
		{
			// The byte is cast without a check, so a value outside PredefinedFunction gives an
			// unnamed member.
			_function = (PredefinedFunction)reader.ReadByte();
			_complete = ReadBool(reader);
			_result = ReadBytes(reader);
		}
	}
}
