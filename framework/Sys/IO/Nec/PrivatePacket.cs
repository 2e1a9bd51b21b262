namespace MelbeMex.Sys.IO.Nec
{
	/// <summary>
	/// The payload of a private command packet: the command byte first.
	/// </summary>
	public class PrivatePacket
	{
		private byte _command;

		public PrivatePacket(byte command)
		{
			_command = command;
		}

		public byte Command
		{
			get { return _command; }
		}

		public byte[] ToByte()
		{
			return new byte[] { _command };
		}
	}
}
