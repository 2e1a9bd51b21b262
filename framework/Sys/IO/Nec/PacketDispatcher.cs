using System;
using System.Collections.Generic;
using System.Threading;
using log4net;

namespace MelbeMex.Sys.IO.Nec
{
	/// <summary>
	/// Calls the handlers registered for a message type (a value of any of the message type
	/// enums). A threaded dispatcher calls them on a thread-pool thread and leaves handled as it is.
	/// </summary>
	public class PacketDispatcher
	{
		private static readonly ILog _log = LogManager.GetLogger(typeof(PacketDispatcher));

		private string _name;
		private bool _threaded;
		private Dictionary<Enum, PacketHandler> _handlers = new Dictionary<Enum, PacketHandler>();

		public PacketDispatcher(string name, bool threaded)
		{
			_name = name;
			_threaded = threaded;
		}

		public string Name
		{
			get { return _name; }
		}

		public void AddHandler(Enum messageType, PacketHandler handler)
		{
			lock (_handlers)
			{
				PacketHandler handlers;
				_handlers.TryGetValue(messageType, out handlers);
				_handlers[messageType] = handlers + handler;
			}
		}

		public void Dispatch(Enum messageType, NECPacket necPacket, ref bool handled)
		{
			PacketHandler handlers;
			lock (_handlers)
			{
				_handlers.TryGetValue(messageType, out handlers);
			}
			if (handlers == null)
			{
				return;
			}

			if (_threaded)
			{
				ThreadPool.QueueUserWorkItem(delegate(object state)
				{
					try
					{
						bool threadHandled = false;
						handlers(necPacket, ref threadHandled);
					}
					catch (Exception ex)
					{
						_log.Error(string.Format("{0}: handler of {1} failed", _name, messageType), ex);
					}
				});
			}
			else
			{
				handlers(necPacket, ref handled);
			}
		}
	}
}
