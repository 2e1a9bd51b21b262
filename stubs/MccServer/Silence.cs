// Stand-in for the MCC back-office server: a server out of reach, for the terminal's cached login
// and resends.
using System;

namespace MelbeMex.Stubs.MccServer
{
	/// <summary>
	/// "silent on": the link drops every frame from the terminal unread (no ack, no answer, nothing
	/// printed but the drop) while the connection stays open, as a server that cannot be reached;
	/// "silent off" answers again.
	/// </summary>
	public static class Silence
	{
		public const string HELP = "  silent on|off                          stop / start answering the terminal (its frames are dropped)";

		private static volatile bool _on;

		public static bool On
		{
			get { return _on; }
		}

		public static void Command(string[] words)
		{
			_on = words.Length > 1 && words[1] == "on";
			Console.WriteLine("Silent {0}", _on ? "on" : "off");
		}
	}
}
