namespace MelbeMex.Transport.GenericProtocol.Logistics
{
	/// <summary>
	/// Terminal to MCC: a keep-alive. It carries no values.
	/// </summary>
	public class KeepAliveSegment : SegmentLayer
	{
		public KeepAliveSegment()
			: base((int)Commands.LogisticsSegmentTypes.KeepAlive)
		{
		}

		public KeepAliveSegment(SegmentLayer segment)
			: base(segment)
		{
			DecodeData();
		}
	}
}
