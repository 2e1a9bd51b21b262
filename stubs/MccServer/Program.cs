// Stand-in for the MCC back-office server: the program start and the tester's commands.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

using MelbeMex.Transport.GenericProtocol.Logistics.Lists;

namespace MelbeMex.Stubs.MccServer
{
	/// <summary>
	/// MelbeMex.Stubs.MccServer.exe [port] [--drivers path] [--protocol2]: listens on 127.0.0.1 at port (5100),
	/// answers the terminal from drivers.txt and the lists folder beside the program, prints what
	/// it receives and takes commands on standard input, one a line.
	/// </summary>
	public static class Program
	{
		private const int DEFAULT_PORT = 5100;

		private const string HELP =
			"Commands:\n" +
			"  forcelogout [driverId]                 log the driver out (any driver without an id)\n" +
			"  list <id> <version> [default]          send a list from lists/<id>v<version>.txt (version -1: highest)\n" +
			"  multilist <id> <version> [<id> <version> ...]   send the fleet's default POI lists\n" +
			PredefinedFunctions.HELP + "\n" +
			Traffic.HELP + "\n" +
			Jobs.HELP + "\n" +
			Silence.HELP + "\n" +
			"  help                                   show this help\n" +
			"  quit                                   stop the server";

		public static int Main(string[] args)
		{
			string folder = AppDomain.CurrentDomain.BaseDirectory;
			int port = DEFAULT_PORT;
			string driversPath = Path.Combine(folder, "drivers.txt");
			bool protocol2 = false;
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i] == "--drivers" && i + 1 < args.Length)
				{
					driversPath = args[++i];
				}
				else if (args[i] == "--protocol2")
				{
					protocol2 = true;
				}
				else
				{
					port = Int32.Parse(args[i]);
				}
			}

			MccLink link = new MccLink(port);
			if (protocol2)
			{
				Protocol2 protocol2Server = new Protocol2(link, new DriversFile(driversPath), new ListFiles(Path.Combine(folder, "lists")));
				link.MessageReceived += protocol2Server.MessageReceived;
				return Serve(link, driversPath, Protocol2.HELP, delegate(string[] words)
				{
					if (!protocol2Server.Command(words))
					{
						Console.WriteLine(words[0] == "help" ? Protocol2.HELP : "Unknown command " + words[0] + "; type help");
					}
				});
			}
			LogisticsProtocol protocol = new LogisticsProtocol(link, new DriversFile(driversPath), new ListFiles(Path.Combine(folder, "lists")));
			link.MessageReceived += protocol.MessageReceived;
			return Serve(link, driversPath, HELP, delegate(string[] words) { RunCommand(protocol, words); });
		}

		/// <summary>
		/// Starts the link and runs each command line of standard input, in either protocol.
		/// </summary>
		private static int Serve(MccLink link, string driversPath, string help, Action<string[]> runCommand)
		{
			link.Start();
			Console.WriteLine("Drivers from {0}", driversPath);
			Console.WriteLine(help);

			string line;
			while ((line = Console.ReadLine()) != null)
			{
				string[] words = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
				if (words.Length == 0)
				{
					continue;
				}
				if (words[0] == "quit")
				{
					return 0;
				}
				try
				{
					runCommand(words);
				}
				catch (Exception ex)
				{
					Console.WriteLine("{0}: {1}", line, ex.Message);
				}
			}

			// Without standard input (started in the background) the server runs until stopped.
			Thread.Sleep(Timeout.Infinite);
			return 0;
		}

		private static void RunCommand(LogisticsProtocol protocol, string[] words)
		{
			switch (words[0])
			{
				case "forcelogout":
					protocol.ForceLogout(words.Length > 1 ? Int32.Parse(words[1]) : 0);
					break;

				case "list":
					protocol.SendList(Int32.Parse(words[1]), Int32.Parse(words[2]), words.Length > 3 && words[3] == "default");
					break;

				case "multilist":
					List<ListId> lists = new List<ListId>();
					for (int i = 1; i + 1 < words.Length; i += 2)
					{
						lists.Add(new ListId(Int32.Parse(words[i]), Int32.Parse(words[i + 1])));
					}
					protocol.SendMultiList(lists);
					break;

				case "predef":
					new PredefinedFunctions(protocol).Command(words);
					break;

				case "message":
				case "trailerreply":
				case "versions":
				case "error":
				case "download":
					Traffic.Command(protocol, words);
					break;

				case "job":
				case "canceljob":
				case "addlegs":
				case "deletelegs":
				case "legreply":
				case "jobactionreply":
				case "legactionreply":
				case "history":
					Jobs.Command(protocol, words);
					break;

				case "silent":
					Silence.Command(words);
					break;

				case "help":
					Console.WriteLine(HELP);
					break;

				default:
					Console.WriteLine("Unknown command {0}; type help", words[0]);
					break;
			}
		}
	}
}
