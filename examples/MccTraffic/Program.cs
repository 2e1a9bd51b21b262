using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;

using log4net;
using log4net.Config;

using MelbeMex.Services.DownloadUpdates;
using MelbeMex.Sys.Config;
using MelbeMex.Sys.IO;
using MelbeMex.Sys.Services;
using MelbeMex.Transport.CE.API;
using MelbeMex.Transport.CE.Core.Security;
using MelbeMex.Transport.GenericProtocol.Logistics;
using MelbeMex.Transport.GenericProtocol.Logistics.Lists;

namespace MelbeMex.Examples.MccTraffic
{
	/// <summary>
	/// MelbeMex.Examples.MccTraffic.exe [values file] [--protocol2]: creates the services of MccTraffic.config as
	/// the shell does, logs the driver of the values file (MccTraffic.txt) in with the MCC, makes
	/// each call of the MCC traffic once with the file's values, and prints each event the data
	/// handler raises until Enter is pressed (or standard input ends); then logs out.
	/// </summary>
	public static class Program
	{
		private static readonly ManualResetEvent _loginAnswered = new ManualResetEvent(false);
		private static string _loginStatus = "no answer";

		public static int Main(string[] args)
		{
			// Warnings and errors of the program's classes go to the console.
			BasicConfigurator.Configure();
			((log4net.Repository.Hierarchy.Hierarchy)LogManager.GetRepository()).Root.Level = log4net.Core.Level.Warn;

			// --protocol2 keeps the config's protocol-2 data handler (Environment="Protocol2"), else protocol 1's.
			bool protocol2 = Array.IndexOf(args, "--protocol2") >= 0;
			List<string> files = new List<string>(args);
			files.Remove("--protocol2");
			Dictionary<string, string> values = ReadValues(files.Count > 0 ? files[0] : SatelliteFile.ResolveFileName("MccTraffic.txt"));
			ConfigurationSettings settings = new ConfigurationSettings(SatelliteFile.ResolveFileName("MccTraffic.config"), protocol2 ? "Protocol2" : "Protocol1", null);
			ServicesList.InitialiseFromConfig(settings.GetConfigSection("Services"));
			// As the shell's WinCEProcess does: the status model reports the configuration's name and
			// version (in the login and the asset report).
			IStatusModel status = (IStatusModel)((IModelList)ServicesList.Instance["Models"]).GetModel("Status");
			status.ShellConfigName = settings.ConfigName ?? string.Empty;
			status.ShellConfigVersionMajor = settings.VersionMajor ?? -1;
			status.ShellConfigVersionMinor = settings.VersionMinor ?? -1;
			BaseMccDataHandler handler = (BaseMccDataHandler)((InterfaceCommsService)ServicesList.Instance["Mcc"]).DataHandler;
			PrintEvents(handler);
			JobTraffic.PrintEvents(handler);
			ServicesList.Instance.Start();

			Console.WriteLine("logging in driver {0}", values["driver"]);
			handler.Login(values["driver"], values["pin"], 0, false);
			if (!_loginAnswered.WaitOne(30000) || handler.Status != LoginStatus.LoggedIn)
			{
				Console.WriteLine("no login: {0}", _loginStatus);
				ServicesList.Instance.Dispose();
				return 1;
			}

			MakeCalls(handler, values);
			if (protocol2)
			{
				Protocol2Calls.MakeCalls(handler, values);
			}
			else
			{
				JobTraffic.MakeCalls(handler, values);
			}

			Console.WriteLine("calls made; events follow (Enter ends)");
			Console.ReadLine();
			handler.Logout(0);
			Thread.Sleep(1000);
			ServicesList.Instance.Dispose();
			return 0;
		}

		/// <summary>
		/// key=value lines; # starts a comment.
		/// </summary>
		private static Dictionary<string, string> ReadValues(string path)
		{
			Dictionary<string, string> values = new Dictionary<string, string>();
			foreach (string line in File.ReadAllLines(path))
			{
				int equals = line.IndexOf('=');
				if (!line.StartsWith("#") && equals > 0)
				{
					values[line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
				}
			}
			return values;
		}

		private static ListId ListIdOf(string text)
		{
			string[] parts = text.Split('v');
			return new ListId(Int32.Parse(parts[0]), Int32.Parse(parts[1]));
		}

		private static float FloatOf(string text)
		{
			return float.Parse(text, CultureInfo.InvariantCulture);
		}

		private static byte[] BytesOf(string hex)
		{
			byte[] bytes = new byte[hex.Length / 2];
			for (int i = 0; i < bytes.Length; i++)
			{
				bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
			}
			return bytes;
		}

		/// <summary>
		/// Each outbound call of the MCC traffic once, as the terminal's messaging, phone, fuel,
		/// pre-trip, address book, trailer and download parts make them.
		/// </summary>
		private static void MakeCalls(BaseMccDataHandler handler, Dictionary<string, string> values)
		{
			List<Answer> answers = new List<Answer>();
			foreach (string pair in values["preTripAnswers"].Split(';'))
			{
				string[] parts = pair.Split('=');
				answers.Add(new Answer(Byte.Parse(parts[0]), parts[1]));
			}
			handler.SendTripAnswers(new AnsweredQuestions(ListIdOf(values["preTripList"]), answers, null), true);

			handler.SendPhoneCallReport((PhoneCallTypes)Enum.Parse(typeof(PhoneCallTypes), values["phoneCall"]), Int32.Parse(values["phoneCallSeconds"]),
				values["phoneNumber"], values["simCardNumber"], string.Empty);

			ListId fuelStations = ListIdOf(values["fuelStationList"]);
			handler.SendFuelReport(fuelStations.Id, fuelStations.Version, Int32.Parse(values["fuelStation"]), FloatOf(values["pricePerLitre"]),
				FloatOf(values["litres"]), FloatOf(values["fuelCost"]), 0);

			handler.MessageRead(Int32.Parse(values["readMessage"]));
			handler.ReplyToMessage(Int32.Parse(values["replyMessage"]), values["reply"]);
			ListId predefined = ListIdOf(values["predefinedList"]);
			handler.SendPreDefined(predefined.Id, predefined.Version, Int32.Parse(values["predefinedMessage"]));
			handler.SendMessage(values["message"]);
			handler.SendEmail(values["emailAddress"], values["email"]);

			handler.SendLunchBreak(true, DateTime.Now);
			handler.SendNonDrivingWork(true, DateTime.Now);
			handler.SendVehicleUsageReport(true, 0, Int32.Parse(values["vehicleUsage"]));
			handler.SendTrailerQuery(Int32.Parse(values["trailerId"]), BytesOf(values["trailerEsn"]));

			AddressItem address = new AddressItem();
			address.ItemId = -1;
			address.Name = values["addressName"];
			address.Address = values["address"];
			address.Note = values["addressNote"];
			string[] position = values["addressPosition"].Split(',');
			address.Latitude = double.Parse(position[0], CultureInfo.InvariantCulture);
			address.Longitude = double.Parse(position[1], CultureInfo.InvariantCulture);
			handler.NewDriverAddress(address);
			handler.DeleteDriverAddress(Int32.Parse(values["deleteAddress"]));

			// The download service's calls: the MCC stand-in answers a header request with the
			// whole download it has loaded ("download <file>"), else with nothing; the provider
			// asks again for what the verify finds missing.
			handler.RequestDownloadHeader(values["download"]);
			handler.DownloadNextSegment(values["download"], 1);
			handler.RetrieveVerify(values["download"]);
		}

		private static void PrintEvents(BaseMccDataHandler handler)
		{
			handler.OnMccLoginStatus += delegate(bool success, string message)
			{
				Console.WriteLine("login status: {0} {1}", success, message);
				if (!success || handler.Status == LoginStatus.LoggedIn)
				{
					_loginStatus = message;
					_loginAnswered.Set();
				}
			};
			handler.OnDriverMessage += delegate(int messageId, string message, bool replyRequired, string name, string address, string phoneNumber, double latitude, double longitude, DateTime expiryDate)
			{
				Console.WriteLine("driver message {0}: \"{1}\" reply {2} from {3}, {4}, {5} at {6} {7} expires {8:yyyy-MM-dd HH:mm:ss}",
					messageId, message, replyRequired, name, address, phoneNumber, latitude.ToString(CultureInfo.InvariantCulture), longitude.ToString(CultureInfo.InvariantCulture), expiryDate);
			};
			handler.OnTrailerQueryReply += delegate(TrailerItem trailer)
			{
				Console.WriteLine("trailer query reply: {0} {1} esn {2}", trailer.ItemId, trailer.Name, trailer.TrailerEsn == null ? "none" : BitConverter.ToString(trailer.TrailerEsn));
			};
			handler.OnErrorMessage += delegate(int errorCode, string errorMessage, string associatedData)
			{
				Console.WriteLine("error message {0}: \"{1}\" about {2}", errorCode, errorMessage, associatedData);
			};
			handler.OnPacketReceived += delegate(DateTime received, MCCPacketType packetType)
			{
				Console.WriteLine("packet received: {0} at {1:HH:mm:ss}", packetType, received);
			};
			IDownloadUpdateService downloads = ServicesList.Instance["DownloadUpdates"] as IDownloadUpdateService;
			foreach (IDownloadUpdateProvider provider in downloads)
			{
				provider.OnDownloadProgress += delegate(string name, int segmentNumber, int totalSegments)
				{
					Console.WriteLine("download {0}: segment {1} of {2}", name, segmentNumber, totalSegments);
				};
				provider.OnUpdateReady += delegate(string name, bool forceUpdate)
				{
					Console.WriteLine("download {0}: update ready (force {1})", name, forceUpdate);
				};
			}
		}
	}
}
