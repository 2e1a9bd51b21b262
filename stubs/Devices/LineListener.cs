// Stand-in part: the loopback listener through which a tester drives the device stand-ins
// (`nc 127.0.0.1 PORT`, one command a line).
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

using log4net;

namespace MelbeMex.Stubs.Devices
{
	/// <summary>
	/// Listens on 127.0.0.1 at a port and hands every text line a client sends to a callback.
	/// </summary>
	public class LineListener : IDisposable
	{
		private static readonly ILog _log = LogManager.GetLogger(typeof(LineListener));

		private readonly string _name;
		private readonly Action<string> _lineReceived;
		private TcpListener _listener;

		public LineListener(string name, Action<string> lineReceived)
		{
			_name = name;
			_lineReceived = lineReceived;
		}

		public int Port
		{
			get { return _listener == null ? 0 : ((IPEndPoint)_listener.LocalEndpoint).Port; }
		}

		/// <summary>
		/// Starts listening; port 0 takes a free port (see Port).
		/// </summary>
		public void Start(int port)
		{
			_listener = new TcpListener(IPAddress.Loopback, port);
			_listener.Start();
			_log.InfoFormat("{0} stand-in listening on 127.0.0.1:{1}", _name, Port);
			Thread thread = new Thread(AcceptClients);
			thread.IsBackground = true;
			thread.Name = _name + " listener";
			thread.Start();
		}

		private void AcceptClients()
		{
			try
			{
				while (true)
				{
					TcpClient client = _listener.AcceptTcpClient();
					Thread thread = new Thread(delegate() { ReadLines(client); });
					thread.IsBackground = true;
					thread.Start();
				}
			}
			catch (Exception ex)
			{
				_log.DebugFormat("{0} listener stopped: {1}", _name, ex.Message);
			}
		}

		private void ReadLines(TcpClient client)
		{
			using (client)
			using (StreamReader reader = new StreamReader(client.GetStream()))
			{
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					line = line.Trim();
					if (line.Length == 0)
					{
						continue;
					}
					_log.InfoFormat("{0} stand-in received \"{1}\"", _name, line);
					try
					{
						_lineReceived(line);
					}
					catch (Exception ex)
					{
						_log.Error(_name + " stand-in failed on \"" + line + "\"", ex);
					}
				}
			}
		}

		public void Dispose()
		{
			if (_listener != null)
			{
				_listener.Stop();
			}
		}
	}
}
