namespace MelbeMex.Transport.CE.Core.Protocol
{
	/// <summary>
	/// Command record asking the NEC co-processor to switch the display on or off: the command
	/// byte SWITCH_SCREEN then 1 (on) or 0 (off).
	/// </summary>
	public class NEC_SwitchScreenOn
	{
		public const byte SWITCH_SCREEN = 0x10;

		private bool _screenOn;

		public bool ScreenOn
		{
			get { return _screenOn; }
			set { _screenOn = value; }
		}

		public byte[] ToByte()
		{
			return new byte[] { SWITCH_SCREEN, (byte)(_screenOn ? 1 : 0) };
		}
	}
}
