// Stand-in for the MCC back-office server: the predefined functions it starts on the terminal.
using System;
using System.IO;

using MelbeMex.Sys.IO;
using MelbeMex.Transport.GenericProtocol;
using MelbeMex.Transport.GenericProtocol.Logistics.PreDefinedFunction;

namespace MelbeMex.Stubs.MccServer
{
	/// <summary>
	/// The tester's "predef" commands: each sends a PreDefinedFunctionSegment with the function's
	/// parameters. Each result the terminal sends back is printed, and its bytes are saved to
	/// predef-&lt;n&gt;-&lt;function&gt;.bin in the working directory.
	/// </summary>
	public class PredefinedFunctions
	{
		public const string HELP =
			"  predef sendconfig                      ask for TransportShell.config (zipped)\n" +
			"  predef sendlog <maxBytes>              ask for the tail of log.txt (0: all)\n" +
			"  predef sendusage <maxBytes>            ask for the tail of DataUsageLog.txt (0: all)\n" +
			"  predef runscript <file>                run the XML script in <file>\n" +
			"  predef retrieve <path> <maxBytes>      ask for a file of at most maxBytes\n" +
			"  predef reboot                          reboot the unit\n" +
			"  predef clearcache                      clear the unit's cached logins";

		private const byte PATH_DELIMITER = 0x12;

		private static int _results;

		private readonly LogisticsProtocol _protocol;
		private readonly Protocol2 _protocol2;

		public PredefinedFunctions(LogisticsProtocol protocol)
		{
			_protocol = protocol;
		}

		public PredefinedFunctions(Protocol2 protocol2)
		{
			_protocol2 = protocol2;
		}

		/// <summary>
		/// Runs "predef ..." (words[0] is "predef").
		/// </summary>
		public void Command(string[] words)
		{
			switch (words[1])
			{
				case "sendconfig":
					Send(PredefinedFunction.SendConfigFile, new byte[0]);
					break;
				case "sendlog":
					Send(PredefinedFunction.SendLogFile, MaxBytes(Int32.Parse(words[2])));
					break;
				case "sendusage":
					Send(PredefinedFunction.SendDataUsageLogFile, MaxBytes(Int32.Parse(words[2])));
					break;
				case "runscript":
					Send(PredefinedFunction.RunScript, File.ReadAllBytes(words[2]));
					break;
				case "retrieve":
					ByteStreamWriter writer = new ByteStreamWriter();
					writer.Write4ByteInteger(Int32.Parse(words[3]));
					writer.WriteASCIIStringDelimited(words[2], -1, PATH_DELIMITER);
					Send(PredefinedFunction.RetrieveFile, writer.ToByteArray());
					break;
				case "reboot":
					Send(PredefinedFunction.RebootWinCE, new byte[0]);
					break;
				case "clearcache":
					Send(PredefinedFunction.ClearCachedLogin, new byte[0]);
					break;
				default:
					Console.WriteLine("Unknown predefined function {0}; type help", words[1]);
					break;
			}
		}

		private static byte[] MaxBytes(int maxBytes)
		{
			ByteStreamWriter writer = new ByteStreamWriter();
			writer.Write4ByteInteger(maxBytes);
			return writer.ToByteArray();
		}

		private void Send(PredefinedFunction function, byte[] parameters)
		{
			if (_protocol2 != null)
			{
				_protocol2.SendPredefinedFunction(function, parameters);
				return;
			}
			PreDefinedFunctionSegment segment = new PreDefinedFunctionSegment();
			segment.Function = function;
			segment.Start = true;
			segment.Parameters = parameters;
			Console.WriteLine("-> PREDEF {0} with {1} byte(s) of parameters", function, parameters.Length);
			_protocol.Send(segment);
		}

		/// <summary>
		/// Prints a result and saves its bytes, e.g.
		/// "PREDEF RESULT SendConfigFile complete True 412 bytes /path/predef-1-SendConfigFile.bin".
		/// </summary>
		public static void ResultReceived(SegmentLayer segment)
		{
			PreDefinedFunctionResultSegment result = new PreDefinedFunctionResultSegment(segment);
			ResultReceived(result.Function, result.Complete, result.Result ?? new byte[0]);
		}

		/// <summary>
		/// Prints a result of either protocol and saves its bytes.
		/// </summary>
		public static void ResultReceived(PredefinedFunction function, bool complete, byte[] bytes)
		{
			string path = Path.GetFullPath(string.Format("predef-{0}-{1}.bin", ++_results, function));
			File.WriteAllBytes(path, bytes);
			string value = bytes.Length == 1 ? " value " + bytes[0] : "";
			Console.WriteLine("PREDEF RESULT {0} complete {1} {2} bytes{3} {4}", function, complete, bytes.Length, value, path);
		}
	}
}
