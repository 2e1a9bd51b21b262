// Stand-in for the NEC co-processor link (service "NEC"): a tester drives it over a loopback port
// instead of the serial line to the co-processor.
using System;

using log4net;

using MelbeMex.Sys;
using MelbeMex.Sys.Config;
using MelbeMex.Sys.IO.Nec;
using MelbeMex.Sys.Services;

namespace MelbeMex.Stubs.Devices
{
	/// <summary>
	/// Listens on 127.0.0.1 at its Port setting. The lines POWER_OFF, SCREEN_ON and SCREEN_OFF
	/// arrive as the CE private command packets the co-processor sends; IGNITION_ON and IGNITION_OFF
	/// as a command record whose payload is 1 or 0. Every packet the terminal sends is written to
	/// the log and acknowledged.
	/// </summary>
	public class NecLink : DeviceStandIn, INECComs, IRunnable
	{
		private static readonly ILog _log = LogManager.GetLogger(typeof(NecLink));

		private string _name;
		private int _port;

		public event PacketHandler PacketReceived;
		public event PacketHandler AckPacketReceived;

		public string Name
		{
			get { return _name; }
		}

		public int Port
		{
			get { return _listener.Port; }
		}

		public void Initialise(string name, IConfigSection configSection)
		{
			_name = name;
			_port = configSection["Port", 0];
			_listener = new LineListener(name, LineReceived);
		}

		public void Run()
		{
			_listener.Start(_port);
		}

		public void SendPacket(NECPacket necPacket, int retries)
		{
			_log.InfoFormat("NEC sent {0}: {1}", necPacket.MessageType, StringHelper.GetBufferHexString(necPacket.ToByte()));

			bool handled = false;
			PacketHandler ack = AckPacketReceived;
			if (ack != null)
			{
				ack(necPacket, ref handled);
			}
		}

		/// <summary>
		/// Turns a tester's line into the packet the co-processor would send.
		/// </summary>
		public void LineReceived(string line)
		{
			NECPacket packet;
			switch (line.ToUpperInvariant())
			{
				case "IGNITION_ON":
					packet = new NECPacket(MessageType.CommandRecord, new byte[] { 1 });
					break;
				case "IGNITION_OFF":
					packet = new NECPacket(MessageType.CommandRecord, new byte[] { 0 });
					break;
				default:
					CEPrivateMessageType command = (CEPrivateMessageType)Enum.Parse(typeof(CEPrivateMessageType), line, true);
					packet = new NECPacket(MessageType.CE_PRIVATE_COMMAND, new byte[] { (byte)command });
					break;
			}

			bool handled = false;
			PacketHandler received = PacketReceived;
			if (received != null)
			{
				received(packet, ref handled);
			}
		}
	}
}
