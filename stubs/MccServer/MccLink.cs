// Stand-in for the MCC back-office server: the TCP link to the terminal, speaking the framing of
// InterfaceCommsService.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

using MelbeMex.Transport.GenericProtocol;

namespace MelbeMex.Stubs.MccServer
{
	/// <summary>
	/// Listens on 127.0.0.1 at a port for one terminal at a time. Frames, both ways:
	/// [length 4, big-endian][kind 1: 'D' data, 'A' ack][packet number 1][packet total 1][payload].
	/// Every data frame from the terminal is acked at once (before anything is sent in answer to it);
	/// split messages are joined and handed to MessageReceived. Messages to the terminal go as data
	/// frames of at most MAX_PACKET_SIZE bytes, one at a time, each waiting for its ack.
	/// </summary>
	public class MccLink
	{
		public delegate void MessageReceivedDelegate(byte[] message);

		private const byte DATA_FRAME = (byte)'D';
		private const byte ACK_FRAME = (byte)'A';
		private const int MAX_PACKET_SIZE = 8192;
		private const int MAX_PARTS = 255;

		#region Fields

		private readonly int _port;
		private readonly object _lock = new object();
		private readonly Queue<MccLayer> _queue = new Queue<MccLayer>();
		private MccLayer _inFlight;
		private NetworkStream _stream;
		private Dictionary<int, byte[]> _receivedParts;
		private int _receivedTotal;

		#endregion

		public event MessageReceivedDelegate MessageReceived;

		public MccLink(int port)
		{
			_port = port;
		}

		public bool IsConnected
		{
			get { return _stream != null; }
		}

		/// <summary>
		/// Starts listening; terminals are served one after the other on a background thread.
		/// </summary>
		public void Start()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, _port);
			listener.Start();
			Console.WriteLine("MCC stand-in listening on 127.0.0.1:{0}", _port);
			Thread thread = new Thread(delegate() { AcceptLoop(listener); });
			thread.IsBackground = true;
			thread.Name = "MccLink";
			thread.Start();
		}

		#region Receiving

		private void AcceptLoop(TcpListener listener)
		{
			while (true)
			{
				TcpClient client = listener.AcceptTcpClient();
				Console.WriteLine("Terminal connected from {0}", client.Client.RemoteEndPoint);
				lock (_lock)
				{
					_stream = client.GetStream();
				}
				try
				{
					ReadFrames(client.GetStream());
				}
				catch (Exception ex)
				{
					Console.WriteLine("Connection error: {0}", ex.Message);
				}
				lock (_lock)
				{
					_stream = null;
					_inFlight = null;
					_queue.Clear();
					_receivedParts = null;
				}
				client.Close();
				Console.WriteLine("Terminal disconnected");
			}
		}

		private void ReadFrames(NetworkStream stream)
		{
			while (true)
			{
				byte[] header = ReadExactly(stream, 4);
				if (header == null)
				{
					return;
				}
				int length = (header[0] << 24) | (header[1] << 16) | (header[2] << 8) | header[3];
				byte[] body = ReadExactly(stream, length);
				if (body == null)
				{
					return;
				}
				if (Silence.On)
				{
					Console.WriteLine("Silent: frame of {0} bytes dropped", length + 4);
					continue;
				}
				byte[] payload = new byte[length - 3];
				Array.Copy(body, 3, payload, 0, payload.Length);

				if (body[0] == ACK_FRAME)
				{
					AckReceived(body[1], body[2]);
				}
				else if (body[0] == DATA_FRAME)
				{
					DataReceived(body[1], body[2], payload);
				}
				else
				{
					Console.WriteLine("Unknown frame kind {0}", body[0]);
				}
			}
		}

		private static byte[] ReadExactly(NetworkStream stream, int count)
		{
			byte[] buffer = new byte[count];
			int read = 0;
			while (read < count)
			{
				int n = stream.Read(buffer, read, count - read);
				if (n <= 0)
				{
					return null;
				}
				read += n;
			}
			return buffer;
		}

		/// <summary>
		/// Acks the frame first, then hands on the message once all its parts are in.
		/// </summary>
		private void DataReceived(int number, int total, byte[] payload)
		{
			byte[] message = null;
			lock (_lock)
			{
				WriteFrame(ACK_FRAME, number, total, new byte[0]);
				if (total <= 1)
				{
					message = payload;
				}
				else
				{
					if (_receivedParts == null || _receivedTotal != total)
					{
						_receivedParts = new Dictionary<int, byte[]>();
						_receivedTotal = total;
					}
					_receivedParts[number] = payload;
					Console.WriteLine("Received part {0} of {1}", number, total);
					if (_receivedParts.Count == total)
					{
						MemoryStream joined = new MemoryStream();
						for (int i = 1; i <= total; i++)
						{
							byte[] part;
							if (_receivedParts.TryGetValue(i, out part))
							{
								joined.Write(part, 0, part.Length);
							}
						}
						message = joined.ToArray();
						_receivedParts = null;
					}
				}
			}

			MessageReceivedDelegate handler = MessageReceived;
			if (message != null && handler != null)
			{
				try
				{
					handler(message);
				}
				catch (Exception ex)
				{
					Console.WriteLine("Could not handle a message of {0} bytes: {1}", message.Length, ex);
				}
			}
		}

		private void AckReceived(int number, int total)
		{
			lock (_lock)
			{
				if (_inFlight == null || _inFlight.PacketNumber != number || _inFlight.PacketTotal != total)
				{
					Console.WriteLine("Unexpected ack {0}/{1}", number, total);
					return;
				}
				_inFlight = null;
				Pump();
			}
		}

		#endregion

		#region Sending

		/// <summary>
		/// Queues a message for the terminal, split into parts of at most MAX_PACKET_SIZE bytes.
		/// </summary>
		public void Send(byte[] message)
		{
			int total = Math.Max(1, (message.Length + MAX_PACKET_SIZE - 1) / MAX_PACKET_SIZE);
			lock (_lock)
			{
				if (_stream == null)
				{
					Console.WriteLine("No terminal connected: message not sent");
					return;
				}
				if (total > MAX_PARTS)
				{
					Console.WriteLine("Message of {0} bytes too long to send", message.Length);
					return;
				}
				for (int i = 0; i < total; i++)
				{
					int offset = i * MAX_PACKET_SIZE;
					byte[] part = new byte[Math.Min(MAX_PACKET_SIZE, message.Length - offset)];
					Array.Copy(message, offset, part, 0, part.Length);
					_queue.Enqueue(new MccLayer(part, i + 1, total));
				}
				Pump();
			}
		}

		/// <summary>
		/// Sends the next queued part unless one still waits for its ack (call inside the lock).
		/// </summary>
		private void Pump()
		{
			if (_inFlight != null || _queue.Count == 0)
			{
				return;
			}
			_inFlight = _queue.Dequeue();
			WriteFrame(DATA_FRAME, _inFlight.PacketNumber, _inFlight.PacketTotal, _inFlight.Payload);
		}

		/// <summary>
		/// Writes one frame (call inside the lock).
		/// </summary>
		private void WriteFrame(byte kind, int number, int total, byte[] payload)
		{
			if (_stream == null)
			{
				return;
			}
			int length = payload.Length + 3;
			byte[] frame = new byte[length + 4];
			frame[0] = (byte)(length >> 24);
			frame[1] = (byte)(length >> 16);
			frame[2] = (byte)(length >> 8);
			frame[3] = (byte)length;
			frame[4] = kind;
			frame[5] = (byte)number;
			frame[6] = (byte)total;
			Array.Copy(payload, 0, frame, 7, payload.Length);
			try
			{
				_stream.Write(frame, 0, frame.Length);
			}
			catch (Exception ex)
			{
				Console.WriteLine("Sending to the terminal failed: {0}", ex.Message);
			}
		}

		#endregion
	}
}
