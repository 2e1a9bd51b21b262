using System;
using IEnumerator = System.Collections.IEnumerator;
using System.Collections.Generic;
using System.IO;

using MelbeMex.Services.DownloadUpdates;
using MelbeMex.Sys.Config;
using MelbeMex.Sys.IO;
using MelbeMex.Sys.Services;
using MelbeMex.Transport.CE.API;
using MelbeMex.Transport.CE.Core.Security;
using MelbeMex.Transport.CE.Gui;
using MelbeMex.Transport.GenericProtocol;
using MelbeMex.Transport.GenericProtocol.Downloads;
using MelbeMex.Transport.GenericProtocol.Logistics;
using MelbeMex.Transport.GenericProtocol.Logistics.Lists;
using MelbeMex.Transport.GenericProtocol.Logistics.Message;
using MelbeMex.Transport.GenericProtocol.Logistics.Trailer;
using Xunit;

namespace MelbeMex.Transport.CE.Tests
{
	/// <summary>
	/// The MCC traffic of protocol 1 (J11, J25, J26) through the running program's data handler,
	/// the MCC stand-in answering over loopback.
	/// </summary>
	[Collection("Shell")]
	public class TrafficTests
	{
		private readonly ShellFixture _shell;
		private readonly Events _events = new Events();

		public TrafficTests(ShellFixture shell)
		{
			_shell = shell;
			// Every test here talks through the handler, so each waits up to 20 s for the MCC
			// connection first.
			ShellFixture.Wait(delegate { return ShellFixture.ReadLog().Contains("connected to the MCC at"); }, 20000);
		}

		private static BaseMccDataHandler Handler
		{
			// Looked up on each use, so it is always the handler of the "Mcc" service registered
			// now.
			get { return (BaseMccDataHandler)((InterfaceCommsService)ServicesList.Instance["Mcc"]).DataHandler; }
		}

		[Fact]
		public void DriverMessagesGoBothWays()
		{
			DriverMessageEvent received = delegate(int id, string message, bool reply, string name, string address, string phone, double latitude, double longitude, DateTime expiry)
			{
				// The format skips {0}, so the id is not matched; {8:yyyy-MM-dd} drops the
				// expiry's time.
				_events.Add("{1}|{2}|{3}|{4}|{5}|{6}|{7}|{8:yyyy-MM-dd}", id, message, reply, name, address, phone, latitude, longitude, expiry);
			};
			Handler.OnDriverMessage += received;
			try
			{
				_shell.ServerCommand("message Please call the depot|Yard office|3 Gate Street, Clayton|0395550101|-37.9142|145.1291");
				// The command carries no reply flag or expiry, yet the expected line has True and
				// the next UTC day.
				_events.WaitFor("Please call the depot|True|Yard office|3 Gate Street, Clayton|0395550101|-37.9142|145.1291|"
					+ DateTime.UtcNow.Date.AddDays(1).ToString("yyyy-MM-dd"));
				_shell.WaitForServer("MESSAGE RECEIVED ");
			}
			finally
			{
				// The handler outlives this test instance, so the subscription is removed even
				// when a wait fails.
				Handler.OnDriverMessage -= received;
			}

			Handler.MessageRead(71);
			Handler.ReplyToMessage(71, "On my way");
			Handler.SendPreDefined(3, 1, 4);
			Handler.SendMessage("Running 10 minutes late");
			Handler.SendEmail("dispatch@example.com", "Delivered, signed J. Smith");
			_shell.WaitForServer("MESSAGE READ 71");
			_shell.WaitForServer("MESSAGE REPLY 71 \"On my way\"");
			_shell.WaitForServer("MESSAGE PREDEFINED list 3v1 id 4");
			_shell.WaitForServer("MESSAGE FROM DRIVER \"Running 10 minutes late\"");
			_shell.WaitForServer("EMAIL to dispatch@example.com \"Delivered, signed J. Smith\"");
		}

		[Fact]
		public void ReportsArriveWithTheirValues()
		{
			// The vehicle usage report takes its list from the jobs model, which the shell has not.
			IModelList models = (IModelList)ServicesList.Instance["Models"];
			// Services stay between tests, so the jobs model is added only when no earlier test
			// added it.
			if (models.GetModel("Jobs") == null)
			{
				JobsModel jobs = new JobsModel();
				jobs.Initialise("Jobs", null);
				((ModelList)models).AddProvider(jobs);
			}
			ListId usages = ((IJobsModel)models.GetModel("Jobs")).VehicleUsages.Id;

			List<Answer> answers = new List<Answer>();
			answers.Add(new Answer(1, "Y"));
			answers.Add(new Answer(2, "Tyres checked"));
			Handler.SendTripAnswers(new AnsweredQuestions(new ListId(5, 1), answers, new byte[] { 1, 2, 3 }), true);
			Handler.SendPhoneCallReport(PhoneCallTypes.OutboundCall, 95, "0397001234", "8961012345", "");
			Handler.SendFuelReport(4, 2, 7, 1.85f, 120.5f, 222.93f, 0);
			Handler.SendLunchBreak(true, DateTime.Now);
			Handler.SendNonDrivingWork(false, DateTime.Now);
			Handler.SendVehicleUsageReport(true, 0, 2);
			AddressItem address = new AddressItem();
			address.ItemId = -1;
			address.Name = "Acme Warehouse";
			address.Address = "22 Example Street";
			address.Note = "Dock 4";
			address.Latitude = -37.9142;
			address.Longitude = 145.1291;
			Handler.NewDriverAddress(address);
			Handler.DeleteDriverAddress(5);

			_shell.WaitForServer("TRIP ANSWERS pre True list 5v1 answers 1=\"Y\" 2=\"Tyres checked\" signature 3 bytes");
			_shell.WaitForServer("PHONE CALL OutboundCall time 95 number 0397001234 sim 8961012345 sms \"\"");
			_shell.WaitForServer("FUEL list 4v2 station 7 price 1.85 litres 120.5 cost 222.93 odometer 0 fuel 5400");
			// Odometer 120345 and fuel 5400 are not arguments of these calls.
			_shell.WaitForServer("BREAK Lunch start True odometer 120345 fuel 5400");
			_shell.WaitForServer("BREAK NonDrivingWork start False");
			// The list id comes from the jobs model, so the expectation follows whatever id it
			// has.
			_shell.WaitForServer("VEHICLE USAGE list " + usages + " id 2 start True odometer 120345 fuel 5400");
			_shell.WaitForServer("ADDRESS ADD -1 \"Acme Warehouse\" \"22 Example Street\" note \"Dock 4\" at -37.9142 145.1291");
			_shell.WaitForServer("ADDRESS DELETE 5");

			// BitConverter.ToString gives "0A-1B-..." so the ESN can be compared with the bytes
			// sent in the query.
			TrailerQueryReplyEvent reply = delegate(TrailerItem trailer) { _events.Add("{0}|{1}|{2}", trailer.ItemId, trailer.Name, BitConverter.ToString(trailer.TrailerEsn)); };
			ErrorMessageEvent error = delegate(int code, string text, string data) { _events.Add("{0}|{1}|{2}", code, text, data); };
			Handler.OnTrailerQueryReply += reply;
			Handler.OnErrorMessage += error;
			try
			{
				Handler.SendTrailerQuery(17, new byte[] { 0x0A, 0x1B, 0x2C, 0x3D, 0x4E, 0x5F });
				_shell.WaitForServer("TRAILER QUERY 17 esn 0A-1B-2C-3D-4E-5F");
				_shell.ServerCommand("trailerreply 17 Flat top 12m");
				// The reply command carries no ESN; the one expected is the one sent in the query.
				_events.WaitFor("17|Flat top 12m|0A-1B-2C-3D-4E-5F");
				_shell.ServerCommand("error 42 Unknown trailer");
				// The error's data names the request it answers.
				_events.WaitFor("42|Unknown trailer|TrailerRequest");
			}
			finally
			{
				Handler.OnTrailerQueryReply -= reply;
				Handler.OnErrorMessage -= error;
			}
		}

		[Fact]
		public void NewerVersionsAreDownloadedByTheDownloadService()
		{
			MccPacketReceivedEvent packet = delegate(DateTime time, MCCPacketType type) { _events.Add("{0}", type); };
			Handler.OnPacketReceived += packet;
			try
			{
				// Only the first run finds no download service: a versions packet is then received
				// and logged as having no provider, and the service is configured from a config
				// naming Downloads in this assembly.
				if (ServicesList.Instance["DownloadUpdates"] == null)
				{
					_shell.ServerCommand("versions 9.1 0.0 0.0");
					_events.WaitFor("SEND_VERSION_NUMBERS");
					ShellFixture.Wait(delegate { return ShellFixture.ReadLog().Contains("No download provider WinCE configured"); }, 5000);
					string config = Path.Combine(ShellFixture.BaseDirectory, "downloads.config");
					File.WriteAllText(config, "<Configuration><Section Name=\"Services\"><Section Name=\"DownloadUpdates\" ClassName=\"" + typeof(Downloads).FullName + ", MelbeMex.Transport.CE.Tests\" />"
						+ "</Section></Configuration>");
					ServicesList.InitialiseFromConfig(new ConfigurationSettings(config, null, null).GetConfigSection("Services"));
				}
				Downloads downloads = (Downloads)ServicesList.Instance["DownloadUpdates"];

				// 2500 bytes go as segments of 1024, 1024 and 452; the checksum is their sum.
				byte[] file = new byte[2500];
				// At most 255 per byte, so 2500 bytes sum to at most 637500, well inside a uint.
				uint sum = 0;
				for (int i = 0; i < file.Length; i++)
				{
					// The cast wraps: i = 40 gives 280, stored as 24.
					file[i] = (byte)(i * 7);
					sum += file[i];
				}
				string path = Path.Combine(ShellFixture.BaseDirectory, "update.bin");
				File.WriteAllBytes(path, file);
				_shell.ServerCommand("download " + path + " nec 2.5");
				string expected = "header 2.5 3 " + sum + "|segment 1 1024|segment 2 1024|segment 3 452|verify " + sum + " 2500 3";
				ShellFixture.Wait(delegate { return downloads.Calls("NEC") == expected; }, 10000);
				_events.WaitFor("LOGISTICS_RETRIEVE_DOWNLOAD_SEGMENT");
				_events.WaitFor("LOGISTICS_RETRIEVE_DOWNLOAD_VERIFY");

				// A newer NEC version than none running asks the MCC for the header, which answers
				// with the whole download.
				downloads.Clear();
				_shell.ServerCommand("versions 0.0 2.5 0.0");
				// Fleet 12 and vehicle 3456 are the ids reported to the M16 poll.
				_shell.WaitForServer("DOWNLOAD HEADER REQUEST NEC fleet 12 vehicle 3456");
				ShellFixture.Wait(delegate { return downloads.Calls("NEC") == expected; }, 10000);
			}
			finally
			{
				Handler.OnPacketReceived -= packet;
			}
		}

		[Fact]
		public void AssetReportCarriesVersionsBatteryBuildsAndStorage()
		{
			// Sent when the program connects to the MCC.
			_shell.WaitForServer("ASSET VERSIONS");
			Assert.Contains("ASSET battery 126 queue 0 storage 0 MB free 0 MB customer \"\" map data \"\" 0.0 config \"TransportShell\" 1.0 windows \"Mono\" 6.0 os "
				+ Environment.OSVersion.Version.Major + "." + Environment.OSVersion.Version.Minor, _shell.ServerOutput);
			Assert.Contains("ASSET VERSIONS Api 0.0 Core 0.0 CoreUi 0.0 DownloadUpdates 0.0 Gui 1.0 Iap 0.0", _shell.ServerOutput);
			Assert.Contains("Shell 1.0 Sys 0.0 WebService 0.0 WinCEShell 0.0", _shell.ServerOutput);
		}

		#region The terminal's other parts

		/// <summary>
		/// A download service whose providers (one per name asked for) write down what they are handed.
		/// </summary>
		public class Downloads : IDownloadUpdateService
		{
			private readonly Dictionary<string, Provider> _providers = new Dictionary<string, Provider>();

			public string Name { get { return "DownloadUpdates"; } }
			public void Initialise(string name, IConfigSection configSection) { }
			public string VersionNumber { get { return "1.0"; } }
			public int MajorNumber { get { return 1; } }
			public int MinorNumber { get { return 0; } }
			public DateTime Date { get { return DateTime.MinValue; } }
			public void Dispose() { }

			/// <summary>
			/// A provider is made on first use of a name, so Calls on a name never used gives ""
			/// instead of throwing; the lock covers calls from the program's threads and the
			/// test's.
			/// </summary>
			public IDownloadUpdateProvider this[string providerName]
			{
				get
				{
					lock (_providers)
					{
						if (!_providers.ContainsKey(providerName))
						{
							_providers[providerName] = new Provider(providerName);
						}
						return _providers[providerName];
					}
				}
			}

			public IEnumerator GetEnumerator()
			{
				return _providers.Values.GetEnumerator();
			}

			public string Calls(string providerName)
			{
				return ((Provider)this[providerName]).Calls;
			}

			public void Clear()
			{
				lock (_providers)
				{
					_providers.Clear();
				}
			}
		}

		private class Provider : IDownloadUpdateProvider
		{
			private readonly string _name;
			private readonly List<string> _calls = new List<string>();

			public Provider(string name)
			{
				_name = name;
			}

			/// <summary>
			/// Joined under the lock, so the text never shows a call half added.
			/// </summary>
			public string Calls { get { lock (_calls) { return string.Join("|", _calls.ToArray()); } } }

			private void Call(string format, params object[] values)
			{
				lock (_calls)
				{
					_calls.Add(string.Format(format, values));
				}
			}

			/// <summary>
			/// Subscriptions are ignored; nothing here raises these events.
			/// </summary>
			public event DownloadProgress OnDownloadProgress { add { } remove { } }
			public event UpdateReady OnUpdateReady { add { } remove { } }
			public string Name { get { return _name; } }
			public void Initialise(string name, IConfigSection configSection) { }
			public string VersionNumber { get { return "1.0"; } }
			public int MajorNumber { get { return 1; } }
			public int MinorNumber { get { return 0; } }
			public DateTime Date { get { return DateTime.MinValue; } }
			public void Dispose() { }
			public void RequestNextSegment() { }
			public void RequestSegmentFailed() { }

			public void NewUpdateToDownload(int major, int minor, int segmentCount, uint checksum)
			{
				Call("header {0}.{1} {2} {3}", major, minor, segmentCount, checksum);
			}

			public void SegmentsDownloaded(int major, int minor, int segmentCount, params SegmentData[] segments)
			{
				foreach (SegmentData segment in segments)
				{
					Call("segment {0} {1}", segment.SegmentNumber, segment.Data.Length);
				}
			}

			public void VerifyDownload(uint checksum, uint totalBytes, int segmentCount)
			{
				Call("verify {0} {1} {2}", checksum, totalBytes, segmentCount);
			}
		}

		#endregion
	}

	/// <summary>
	/// Segments of the MCC traffic encoded and decoded again, where their encoding has rules.
	/// </summary>
	public class TrafficSegmentTests
	{
		internal static SegmentLayer RoundTrip(SegmentLayer segment)
		{
			// Read has to give back the same segment type; callers then build the typed segment
			// from it.
			SegmentLayer read = SegmentLayer.Read(new ByteStreamReader(segment.GetBytes()));
			Assert.Equal(segment.Type, read.Type);
			return read;
		}

		[Fact]
		public void StringsEndAtTheirDelimiterAndAreCutAt1024()
		{
			SendMessageToUnitSegment message = new SendMessageToUnitSegment();
			message.MessageId = 9;
			message.Message = new string('x', 1500);
			message.ReplyRequired = true;
			message.Name = null;
			message.Address = "1 Depot Road";
			message.PhoneNumber = "";
			message.Latitude = -37.9874;
			message.Longitude = 145.2149;
			message.ExpiryDate = new DateTime(2024, 5, 1, 6, 30, 15, 123);
			SendMessageToUnitSegment read = new SendMessageToUnitSegment(RoundTrip(message));
			// 1500 characters come back as 1024.
			Assert.Equal(new string('x', 1024), read.Message);
			Assert.Equal(9, read.MessageId);
			Assert.True(read.ReplyRequired);
			// A null name comes back as an empty string.
			Assert.Equal("", read.Name);
			Assert.Equal("1 Depot Road", read.Address);
			Assert.Equal("", read.PhoneNumber);
			// Positions and dates come back exactly (doubles as 8 bytes, dates as ticks).
			Assert.Equal(-37.9874, read.Latitude);
			Assert.Equal(145.2149, read.Longitude);
			Assert.Equal(message.ExpiryDate, read.ExpiryDate);
			// An unset expiry comes back as DateTime.MinValue.
			Assert.Equal(DateTime.MinValue, new SendMessageToUnitSegment(RoundTrip(new SendMessageToUnitSegment())).ExpiryDate);
		}

		[Fact]
		public void PositionsListIdsAndFloatsComeBack()
		{
			FuelReportSegment fuel = new FuelReportSegment();
			fuel.FuelStationListId = new ListId(4, 2);
			fuel.PricePerLitre = 1.85f;
			fuel.NumberOfLitres = 120.5f;
			fuel.TotalCost = 222.93f;
			fuel.Odometer = 120345;
			FuelReportSegment readFuel = new FuelReportSegment(RoundTrip(fuel));
			Assert.Equal("4v2", readFuel.FuelStationListId.ToString());
			Assert.Equal(1.85f, readFuel.PricePerLitre);
			Assert.Equal(222.93f, readFuel.TotalCost);
			Assert.Equal(120345, readFuel.Odometer);

			// No list id goes as 0, 0 and comes back as none.
			MessageSendPreDefinedSegment predefined = new MessageSendPreDefinedSegment();
			predefined.MessageId = 4;
			Assert.Null(new MessageSendPreDefinedSegment(RoundTrip(predefined)).PredefinedListId);
		}

		[Fact]
		public void LengthsAndCountsFrameTheBytes()
		{
			List<Answer> answers = new List<Answer>();
			answers.Add(new Answer(1, "Y"));
			// A large question id with an empty answer checks that lengths, not content, end each
			// answer.
			answers.Add(new Answer(200, ""));
			TripAnswerSegment trip = new TripAnswerSegment();
			trip.PreTrip = false;
			// No question list and a 20-byte signature, so both the null list id and the byte
			// count must survive.
			trip.Answers = new AnsweredQuestions(null, answers, new byte[20]);
			TripAnswerSegment readTrip = new TripAnswerSegment(RoundTrip(trip));
			Assert.False(readTrip.PreTrip);
			Assert.Null(readTrip.Answers.QuestionListId);
			Assert.Equal(2, readTrip.Answers.Answers.Count);
			Assert.Equal(200, readTrip.Answers.Answers[1].QuestionId);
			Assert.Equal("", readTrip.Answers.Answers[1].QuestionAnswer);
			Assert.Equal(20, readTrip.Answers.Signature.Length);

			TrailerRequestSegment query = new TrailerRequestSegment();
			// A null ESN comes back empty, not null.
			query.TrailerItem = new TrailerItem(17, string.Empty, null);
			TrailerItem trailer = new TrailerRequestSegment(RoundTrip(query)).TrailerItem;
			Assert.Equal(17, trailer.ItemId);
			Assert.Empty(trailer.TrailerEsn);
			SendTrailerSegment reply = new SendTrailerSegment();
			reply.TrailerItem = new TrailerItem(17, "Flat top", new byte[] { 1, 2, 3, 4, 5, 6 });
			Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6 }, new SendTrailerSegment(RoundTrip(reply)).TrailerItem.TrailerEsn);

			// Checksums and sizes are unsigned 4-byte values.
			SendDownloadVerification verify = new SendDownloadVerification();
			// The top bit is set, so a signed read would come back negative.
			verify.Checksum = 0xF0000001;
			verify.TotalBytes = 2500;
			verify.ForceUpdate = true;
			SendDownloadVerification readVerify = new SendDownloadVerification(RoundTrip(verify));
			Assert.Equal(0xF0000001u, readVerify.Checksum);
			Assert.Equal(2500u, readVerify.TotalBytes);
			Assert.True(readVerify.ForceUpdate);
		}
	}
}
