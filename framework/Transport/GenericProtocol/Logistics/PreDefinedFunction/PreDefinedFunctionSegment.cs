using MelbeMex.Sys.IO;

namespace MelbeMex.Transport.GenericProtocol.Logistics.PreDefinedFunction
{
	/// <summary>
	/// MCC to terminal: start (or stop) a predefined function with its parameters.
	/// </summary>
	public class PreDefinedFunctionSegment : SegmentLayer
	{
		/// <summary>
		/// Defaults to 0, which no PredefinedFunction member has, so Function needs to be set
		/// before encoding.
		/// </summary>
		private PredefinedFunction _function;
		private bool _start;
		private byte[] _parameters;

		public PreDefinedFunctionSegment()
			: base((int)Commands.LogisticsSegmentTypes.PredefinedFunction)
		{
		}

		public PreDefinedFunctionSegment(SegmentLayer segment)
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

		public bool Start
		{
			get { return _start; }
			set { _start = value; }
		}

		public byte[] Parameters
		{
			get { return _parameters; }
			set { _parameters = value; }
		}

		#endregion

		protected override void Encode(ByteStreamWriter writer)
		{
			// This is the same layout as the result segment: the function byte, the flag, then the
			// parameters passed through as they are.
			writer.WriteByte((byte)_function);
			WriteBool(writer, _start);
			WriteBytes(writer, _parameters);
		}

		protected override void Decode(ByteStreamReader reader)
		{
			_function = (PredefinedFunction)reader.ReadByte();
			_start = ReadBool(reader);
			_parameters = ReadBytes(reader);
		}
	}
}
