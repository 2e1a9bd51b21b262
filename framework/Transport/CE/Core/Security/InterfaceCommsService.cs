using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using log4net;
using MelbeMex.Sys.Config;
using MelbeMex.Sys.Services;
using MelbeMex.Transport.CE.API;
using MelbeMex.Transport.GenericProtocol;

namespace MelbeMex.Transport.CE.Core.Security
{
	/// <summary>
	/// The "Mcc" service: the link to the back office (MCC) over TCP, owning one data handler (its
	/// child configuration section) that speaks the protocol.
	///
	/// Link: the service connects to Host:Port (default 127.0.0.1:5100) and reconnects every
	/// ReconnectInterval ms (5000) after the connection drops. Both directions use one frame:
	///   [length 4, big-endian: bytes that follow][kind 1]['packet number' 1]['packet total' 1][payload]
	/// kind 'D' = data, 'A' = ack. Every data frame is answered by an ack frame with an empty
	/// payload that echoes its packet number and total. A message longer than MaxPacketSize bytes
	/// (8192) is sent as parts numbered 1..total (at most 255), each one data frame; the receiver
	/// joins the parts in order. The MCC must ack a packet before it sends the response to it
	/// (e.g. ack the login, then send the login response).
	///
	/// Sending: one data frame is outstanding at a time. When its ack comes the handler's
	/// AcknowledgeReceived decides: true = done, the next packet goes; false (a login) = the packet
	/// waits for its response: until the handler ends the wait (LoginPacketAcked) or resends it,
	/// only keep-alives (which always go first) are sent. A packet not acked within AckTimeout ms
	/// (10000) is given to the handler's PayloadRetryFail: true = send it again, false = drop it.
	/// While there is no connection packets still "time out" that way, so the handler learns
	/// that the MCC cannot be reached; one still waiting when the connection comes goes first then.
	/// Received data frames go to the handler's ParseDataPacket (split messages once all parts are in).
	///
	/// Settings: Host, Port, MaxPacketSize, AckTimeout, ReconnectInterval, IsSatelliteModemUsed (false).
	/// The size of every frame sent and received goes to the logger "DataUsage" (DataUsageLog.txt).
	/// </summary>
	public class InterfaceCommsService : IService, IRunnable
	{
		public delegate void MccQueueSizeDelegate(int queueSize);

		private static readonly ILog _log = LogManager.GetLogger(typeof(InterfaceCommsService));
		private static readonly ILog _dataUsageLog = LogManager.GetLogger("DataUsage");

		private const byte DATA_FRAME = (byte)'D';
		private const byte ACK_FRAME = (byte)'A';
		private const int MAX_PARTS = 255;

		#region Fields

		private string _name;
		private string _host = "127.0.0.1";
		private int _port = 5100;
		private int _maxPacketSize = 8192;
		private int _ackTimeout = 10000;
		private int _reconnectInterval = 5000;
		private bool _isSatelliteModemUsed;

		private BaseMccDataHandler _dataHandler;

		private readonly object _lock = new object();
		private readonly LinkedList<MccLayer> _queue = new LinkedList<MccLayer>();
		private MccLayer _inFlight;
		private bool _inFlightUnwritten;
		private DateTime _sentAt;
		private MccLayer _held;
		private int _lastQueueSize = -1;

		private TcpClient _client;
		private NetworkStream _stream;
		private Thread _thread;
		private System.Threading.Timer _ackTimer;
		private volatile bool _running;

		private Dictionary<int, byte[]> _receivedParts;
		private int _receivedTotal;

		#endregion

		public event MccQueueSizeDelegate OnQueueSizeChanged;

		#region Properties

		public string Name { get { return _name; } }

		public IMccDataHandler DataHandler { get { return _dataHandler; } }

		public bool IsSatelliteModemUsed { get { return _isSatelliteModemUsed; } }

		/// <summary>
		/// Online while connected; otherwise Satellite when the unit has a satellite modem, else
		/// Offline.
		/// </summary>
		public CommsState CurrentCommsState
		{
			get
			{
				if (_stream != null)
				{
					return CommsState.Online;
				}
				return _isSatelliteModemUsed ? CommsState.Satellite : CommsState.Offline;
			}
		}

		/// <summary>
		/// True while some but not all parts of a split message from the MCC have arrived.
		/// </summary>
		internal bool IsReceivingSplitPacket
		{
			get { return _receivedParts != null; }
		}

		#endregion

		#region IService Members

		public void Initialise(string name, IConfigSection configSection)
		{
			_name = name;
			_host = configSection["Host", "127.0.0.1"];
			_port = configSection["Port", 5100];
			_maxPacketSize = configSection["MaxPacketSize", 8192];
			_ackTimeout = configSection["AckTimeout", 10000];
			_reconnectInterval = configSection["ReconnectInterval", 5000];
			_isSatelliteModemUsed = configSection["IsSatelliteModemUsed", false];
		}

		/// <summary>
		/// Takes the data handler configured as the child section of this service.
		/// </summary>
		public void AddProvider(IProvider provider)
		{
			BaseMccDataHandler handler = provider as BaseMccDataHandler;
			if (handler == null)
			{
				throw new ArgumentException(string.Format("{0} is not an MCC data handler", provider.GetType().FullName));
			}
			_dataHandler = handler;
			handler.CommsService = this;
		}

		public string VersionNumber { get { return string.Format("{0}.{1}", MajorNumber, MinorNumber); } }

		public int MajorNumber { get { return GetType().Assembly.GetName().Version.Major; } }

		public int MinorNumber { get { return GetType().Assembly.GetName().Version.Minor; } }

		public DateTime Date
		{
			get { return new FileInfo(GetType().Assembly.Location).LastWriteTime; }
		}

		public IEnumerator GetEnumerator()
		{
			object[] providers = _dataHandler == null ? new object[0] : new object[] { _dataHandler };
			return providers.GetEnumerator();
		}

		public void Dispose()
		{
			_running = false;
			if (_ackTimer != null)
			{
				_ackTimer.Dispose();
				_ackTimer = null;
			}
			CloseConnection();
			if (_dataHandler != null)
			{
				_dataHandler.Dispose();
			}
		}

		#endregion

		#region IRunnable Members

		/// <summary>
		/// Starts the handler's keep-alives and the connection to the MCC.
		/// </summary>
		public void Run()
		{
			if (_running)
			{
				return;
			}
			_running = true;
			if (_dataHandler != null)
			{
				_dataHandler.Start();
			}
			else
			{
				_log.ErrorFormat("{0}: no data handler configured", _name);
			}
			_ackTimer = new System.Threading.Timer(CheckAckTimeout, null, 500, 500);
			_thread = new Thread(ConnectionLoop);
			_thread.IsBackground = true;
			_thread.Name = "Mcc";
			_thread.Start();
		}

		#endregion

		#region Connection and receiving

		private void ConnectionLoop()
		{
			bool loggedFailure = false;
			while (_running)
			{
				try
				{
					TcpClient client = new TcpClient();
					client.Connect(_host, _port);
					lock (_lock)
					{
						_client = client;
						_stream = client.GetStream();
					}
					_log.InfoFormat("{0}: connected to the MCC at {1}:{2}", _name, _host, _port);
					loggedFailure = false;

					if (_dataHandler != null)
					{
						_dataHandler.CommsOnline();
					}
					lock (_lock)
					{
						// a packet sent while there was no connection goes first now
						if (_inFlight != null && _inFlightUnwritten)
						{
							_queue.AddFirst(_inFlight);
							_inFlight = null;
						}
						Pump();
					}
					ReadFrames(client.GetStream());
					_log.InfoFormat("{0}: the MCC closed the connection", _name);
				}
				catch (Exception ex)
				{
					if (_running && !loggedFailure)
					{
						_log.WarnFormat("{0}: no connection to the MCC at {1}:{2}: {3}", _name, _host, _port, ex.Message);
						loggedFailure = true;
					}
				}
				CloseConnection();
				if (_running)
				{
					Thread.Sleep(_reconnectInterval);
				}
			}
		}

		private void CloseConnection()
		{
			lock (_lock)
			{
				if (_client != null)
				{
					_client.Close();
				}
				_client = null;
				_stream = null;
				_receivedParts = null;
			}
		}

		private void ReadFrames(NetworkStream stream)
		{
			while (_running)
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
				_dataUsageLog.InfoFormat("Received {0} bytes", length + 4);

				int number = body[1];
				int total = body[2];
				byte[] payload = new byte[length - 3];
				Array.Copy(body, 3, payload, 0, payload.Length);

				if (body[0] == ACK_FRAME)
				{
					AckReceived(number, total);
				}
				else if (body[0] == DATA_FRAME)
				{
					DataReceived(number, total, payload);
				}
				else
				{
					_log.ErrorFormat("{0}: unknown frame kind {1}", _name, body[0]);
				}
			}
		}

		/// <summary>
		/// Reads count bytes, or returns null when the connection ends.
		/// </summary>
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

		private void DataReceived(int number, int total, byte[] payload)
		{
			lock (_lock)
			{
				WriteFrame(ACK_FRAME, number, total, new byte[0]);
			}

			if (total <= 1)
			{
				Parse(payload);
				return;
			}

			byte[] message = null;
			lock (_lock)
			{
				if (_receivedParts == null || _receivedTotal != total)
				{
					_receivedParts = new Dictionary<int, byte[]>();
					_receivedTotal = total;
				}
				_receivedParts[number] = payload;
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
			if (message != null)
			{
				Parse(message);
			}
		}

		private void Parse(byte[] payload)
		{
			if (_dataHandler == null)
			{
				return;
			}
			try
			{
				_dataHandler.ParseDataPacket(payload);
			}
			catch (Exception ex)
			{
				_log.Error(string.Format("{0}: a packet from the MCC could not be handled", _name), ex);
			}
		}

		#endregion

		#region Sending

		/// <summary>
		/// Queues a message from the data handler, split into parts of at most MaxPacketSize bytes.
		/// </summary>
		internal void Send(byte[] data, MCCPacketType packetType)
		{
			int size = Math.Max(1, _maxPacketSize);
			int total = Math.Max(1, (data.Length + size - 1) / size);
			if (total > MAX_PARTS)
			{
				_log.ErrorFormat("{0}: {1} of {2} bytes is too long to send", _name, packetType, data.Length);
				return;
			}
			_log.DebugFormat("{0}: queue {1}, {2} bytes in {3} part(s)", _name, packetType, data.Length, total);

			lock (_lock)
			{
				for (int i = 0; i < total; i++)
				{
					int offset = i * size;
					byte[] part = new byte[Math.Min(size, data.Length - offset)];
					Array.Copy(data, offset, part, 0, part.Length);
					_queue.AddLast(new MccLayer(part, i + 1, total));
				}
				Pump();
				QueueChanged();
			}
		}

		/// <summary>
		/// Sends the next packet if none is outstanding (call inside the lock): the next part of a
		/// split message, else a keep-alive, else, unless a packet awaits its response, the oldest.
		/// </summary>
		private void Pump()
		{
			if (_inFlight != null || _dataHandler == null || _queue.Count == 0)
			{
				return;
			}

			MccLayer next = null;
			MccLayer head = _queue.First.Value;
			if (head.PacketNumber > 1)
			{
				next = head;
			}
			else
			{
				foreach (MccLayer packet in _queue)
				{
					if (packet.PacketTotal == 1 && IsKeepAlive(packet))
					{
						next = packet;
						break;
					}
				}
				if (next == null && _held == null)
				{
					next = head;
				}
			}
			if (next == null)
			{
				return;
			}

			_queue.Remove(next);
			_inFlight = next;
			_inFlightUnwritten = _stream == null;
			_sentAt = DateTime.Now;
			WriteFrame(DATA_FRAME, next.PacketNumber, next.PacketTotal, next.Payload);
			QueueChanged();
		}

		private bool IsKeepAlive(MccLayer packet)
		{
			try
			{
				return _dataHandler.IsKeepAlive(packet);
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Writes a frame if connected (call inside the lock); a failed write closes the connection.
		/// </summary>
		private void WriteFrame(byte kind, int number, int total, byte[] payload)
		{
			NetworkStream stream = _stream;
			if (stream == null)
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
				stream.Write(frame, 0, frame.Length);
				_dataUsageLog.InfoFormat("Sent {0} bytes", frame.Length);
			}
			catch (Exception ex)
			{
				_log.WarnFormat("{0}: sending to the MCC failed: {1}", _name, ex.Message);
				if (_client != null)
				{
					_client.Close();
				}
				_client = null;
				_stream = null;
			}
		}

		private void AckReceived(int number, int total)
		{
			lock (_lock)
			{
				MccLayer packet = _inFlight;
				if (packet == null || packet.PacketNumber != number || packet.PacketTotal != total)
				{
					_log.WarnFormat("{0}: unexpected ack {1}/{2}", _name, number, total);
					return;
				}
				_inFlight = null;

				bool done = true;
				try
				{
					done = _dataHandler.AcknowledgeReceived(packet);
				}
				catch (Exception ex)
				{
					_log.Error(string.Format("{0}: handling an ack failed", _name), ex);
				}
				if (!done && packet.PacketNumber == packet.PacketTotal && !IsKeepAlive(packet))
				{
					_held = packet;
				}
				Pump();
				QueueChanged();
			}
		}

		private void CheckAckTimeout(object state)
		{
			lock (_lock)
			{
				if (_inFlight == null || (DateTime.Now - _sentAt).TotalMilliseconds < _ackTimeout)
				{
					return;
				}
				MccLayer packet = _inFlight;
				_inFlight = null;

				bool retry = false;
				try
				{
					retry = _dataHandler.PayloadRetryFail(packet);
				}
				catch (Exception ex)
				{
					_log.Error(string.Format("{0}: handling a missing ack failed", _name), ex);
				}
				if (retry)
				{
					_queue.AddFirst(packet);
				}
				else if (packet.PacketNumber < packet.PacketTotal)
				{
					// the rest of a dropped split message goes too
					while (_queue.First != null && _queue.First.Value.PacketNumber > 1)
					{
						_queue.RemoveFirst();
					}
				}
				Pump();
				QueueChanged();
			}
		}

		/// <summary>
		/// Ends the wait for the response of the held packet: the queue moves on.
		/// </summary>
		internal void ReleaseHeldPacket()
		{
			lock (_lock)
			{
				_held = null;
				Pump();
			}
		}

		/// <summary>
		/// Sends the held packet again; false if none is held.
		/// </summary>
		internal bool ResendHeldPacket()
		{
			lock (_lock)
			{
				if (_held == null)
				{
					return false;
				}
				_queue.AddFirst(_held);
				_held = null;
				Pump();
				QueueChanged();
				return true;
			}
		}

		/// <summary>
		/// Reports the number of packets not yet acknowledged (call inside the lock).
		/// </summary>
		private void QueueChanged()
		{
			int size = _queue.Count + (_inFlight != null ? 1 : 0);
			if (size == _lastQueueSize)
			{
				return;
			}
			_lastQueueSize = size;
			UISafeInvoker.Instance.BeginInvoke(new MethodCallInvoker(SafeQueueSizeChanged), size);
		}

		private void SafeQueueSizeChanged(object[] arguments)
		{
			MccQueueSizeDelegate handler = OnQueueSizeChanged;
			if (handler != null)
			{
				handler((int)arguments[0]);
			}
		}

		#endregion
	}
}
