using log4net;
using System;
using System.IO;

using System.Reflection;
using MelbeMex.Sys;
using MelbeMex.Sys.Services;

using MelbeMex.Transport.CE.API;
using MelbeMex.Transport.CE.Core;

using MelbeMex.Sys.Config;
using MelbeMex.Sys.IO.Nec;

namespace MelbeMex.Transport.CE.Gui
{
	/// <summary>
	/// Model base: version details come from the assembly of the concrete type, and packets go
	/// through the "NEC" service.
	/// </summary>
	public abstract class BaseModel : IProvider, IModel
	{
		private static readonly ILog _log = LogManager.GetLogger(typeof(BaseModel));

		#region IModel Members
		private WinCEProcess _winCEProcess;

		public string Name
		{
			get
			{
				return _name;
			}
		}


		public WinCEProcess WinCEProcess
		{
			get
			{
				return _winCEProcess;
			}
			set
			{
				_winCEProcess = value;
			}
		}



		private string _name;
		private IConfigSection _config;

		public IConfigSection Config
		{
			get {return _config;}
		}

		protected void SendPacket(NECPacket necPacket)
		{
			// The default is 10 retries.
			SendPacket(necPacket, 10);
		}

		protected void SendPacket(NECPacket necPacket, int retries)
		{
			if (_log.IsInfoEnabled)
			{
				// ACKs also log the acknowledged message type
				if ((necPacket.MessageType) != MessageType.ACK)
					_log.Info( "Send " + necPacket.MessageType );
				else
					_log.Info( "Send " + necPacket.MessageType + " " +
						((NECPrivateMessageType)necPacket.Payload[0]));
			}

			// Looks the service up on every send, so it must be registered under "NEC" before the
			// first packet.
			INECComs nec = ServicesList.Instance["NEC"] as INECComs;
			nec.SendPacket(necPacket, retries);
		}
		#endregion

		#region IVersion Members
		public virtual string Description
		{
			get
			{
				return _name;
			}
		}

		public string VersionNumber
		{
			get
			{
				return string.Format("{0}.{1}", MajorNumber, MinorNumber);
			}
		}

		public int MajorNumber
		{
			get
			{
				return this.GetType().Assembly.GetName().Version.Major;
			}
		}

		public int MinorNumber
		{
			get
			{
				return this.GetType().Assembly.GetName().Version.Minor;
			}
		}

		public DateTime Date
		{
			get
			{
				FileInfo fileInfo;
				String filepath;

				filepath = this.GetType().Assembly.ManifestModule.FullyQualifiedName;
				fileInfo = new FileInfo(filepath);
				// Reports the module file's creation time, not a build stamp.
				return fileInfo.CreationTime;
			}
		}

		#endregion

		public virtual void Initialise(string name, IConfigSection configSection)
		{
			_name = name;
			_config = configSection;
		}

		public virtual void Dispose()
		{
		}
	}
}
