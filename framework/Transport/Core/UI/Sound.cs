using System;
using System.IO;
using System.Media;
using System.Threading;
using log4net;

namespace MelbeMex.Transport.Core.UI
{
	/// <summary>
	/// A wave sound from a file or stream, played with SoundPlayer on a pool thread (one play at a
	/// time). A sound that cannot be played is logged once and then stays silent; NoSound never
	/// plays.
	/// </summary>
	public class Sound
	{
		private static readonly ILog _log = LogManager.GetLogger(typeof(Sound));
		private static readonly Sound _noSound = new Sound();

		private SoundPlayer _player;
		private string _name;
		private bool _useTCPSoundDriver;

		private Sound()
		{
			_name = "NoSound";
		}

		public Sound(string fileName)
		{
			_name = fileName;
			_player = new SoundPlayer(fileName);
		}

		public Sound(Stream stream)
		{
			_name = "stream";
			_player = new SoundPlayer(stream);
		}

		public static Sound NoSound
		{
			get { return _noSound; }
		}

		/// <summary>
		/// The terminal's network sound driver; there is none here, so the flag is only kept.
		/// </summary>
		public bool UseTCPSoundDriver
		{
			get { return _useTCPSoundDriver; }
			set { _useTCPSoundDriver = value; }
		}

		/// <summary>
		/// Returns at once. SoundPlayer.Play is not used because a load failure in its own thread
		/// ends the program under Mono.
		/// </summary>
		public void Play()
		{
			SoundPlayer player = _player;
			if (player == null)
			{
				return;
			}
			ThreadPool.QueueUserWorkItem(delegate
			{
				try
				{
					lock (player)
					{
						player.PlaySync();
					}
				}
				catch (Exception ex)
				{
					_log.WarnFormat("Cannot play sound {0}: {1}", _name, ex.Message);
					_player = null;
				}
			});
		}
	}
}
