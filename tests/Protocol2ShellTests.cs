using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;

using MelbeMex.Sys.Services;
using MelbeMex.Transport.CE.API;
using MelbeMex.Transport.CE.Core.Security;
using MelbeMex.Transport.CE.Gui;
using MelbeMex.Transport.CE.Gui.Security;
using MelbeMex.Transport.GenericProtocol.Logistics;
using MelbeMex.Transport.GenericProtocol.Logistics.Jobs;
using MelbeMex.Transport.GenericProtocol.Logistics.Jobs.Pallets;
using MelbeMex.Transport.GenericProtocol.Logistics.Lists;
using Xunit;

namespace MelbeMex.Transport.CE.Tests
{
	/// <summary>
	/// The program started once more with protocol 2, as README says to select it: over a copy of
	/// the test output whose TransportShell.config has the commented LogisticsDataHandlerProtocol2
	/// section in place of LogisticsDataHandler and ports of its own, in an application domain of its
	/// own (the services and the window are one per domain), and, as a unit may be set up, without a
	/// disclaimer screen. Its ShellFixture starts the MCC stand-in with --protocol2.
	/// </summary>
	public class Protocol2ShellFixture : IDisposable
	{
		private readonly AppDomain _domain;
		public readonly Protocol2Shell Shell;

		public Protocol2ShellFixture()
		{
			// TrimEnd keeps the suffix outside the folder, as "/x/bin/" gives "/x/bin-protocol2".
			string directory = ShellFixture.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar) + "-protocol2";
			foreach (string file in Directory.GetFiles(ShellFixture.BaseDirectory, "*", SearchOption.AllDirectories))
			{
				// Each file keeps its path relative to the base directory.
				string copy = directory + file.Substring(ShellFixture.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar).Length);
				Directory.CreateDirectory(Path.GetDirectoryName(copy));
				// Overwrite so that leftovers of an earlier run are replaced.
				File.Copy(file, copy, true);
			}

			string configFile = Path.Combine(directory, "TransportShell.config");
			XmlDocument config = new XmlDocument();
			config.Load(configFile);
			XmlNode mcc = config.SelectSingleNode("//Section[@Name='Mcc']");
			// The protocol-2 section is kept inside an XML comment in the Mcc section. The text
			// from "<Section" on is parsed as XML and put in the comment's place. A comment
			// without "<Section" makes Substring throw.
			XmlNode comment = mcc.SelectSingleNode("comment()");
			XmlDocumentFragment protocol2 = config.CreateDocumentFragment();
			protocol2.InnerXml = comment.Value.Substring(comment.Value.IndexOf("<Section"));
			mcc.ReplaceChild(protocol2, comment);
			// Only the protocol-2 handler section is left.
			mcc.RemoveChild(mcc.SelectSingleNode("Section[@Name='LogisticsDataHandler']"));
			foreach (XmlAttribute port in config.SelectNodes("//Item[@Key='Port']/@Value"))
			{
				port.Value = (int.Parse(port.Value) + 10).ToString();
			}
			config.SelectSingleNode("//Item[@Key='MdtServerAddress']/@Value").Value = "127.0.0.1:5110";
			XmlNode disclaimer = config.SelectSingleNode("//Section[@Name='Disclaimer']");
			disclaimer.ParentNode.RemoveChild(disclaimer);
			config.Save(configFile);

			AppDomainSetup setup = new AppDomainSetup();
			setup.ApplicationBase = directory;
			// ApplicationBase is the copy, so the program in that domain reads the edited
			// configuration.
			_domain = AppDomain.CreateDomain("Protocol2", null, setup);
			// Protocol2Shell is a MarshalByRefObject, so this is a proxy and every call runs in
			// the other domain.
			Shell = (Protocol2Shell)_domain.CreateInstanceAndUnwrap(typeof(Protocol2Shell).Assembly.FullName, typeof(Protocol2Shell).FullName);
		}

		public void Dispose()
		{
			Shell.Dispose();
		}
	}

	/// <summary>
	/// The jobs of protocol 2 (issue 10) in the program started with it; each test's body runs in
	/// its domain (Protocol2Shell).
	/// </summary>
	public class Protocol2ShellTests : IClassFixture<Protocol2ShellFixture>
	{
		private readonly Protocol2Shell _shell;

		public Protocol2ShellTests(Protocol2ShellFixture fixture)
		{
			_shell = fixture.Shell;
		}

		private void InTheProgram(string test)
		{
			string failure = _shell.Run(test);
			// Null means the test passed. Otherwise the other domain's exception text is the
			// failure message.
			Assert.True(failure == null, failure);
		}

		[Fact]
		public void DriverLogsInAndOutOnTheKeypadWithTheFailuresOfProtocol1AndIsForcedOut()
		{
			InTheProgram(nameof(Protocol2Shell.DriverLogsInAndOutOnTheKeypadWithTheFailuresOfProtocol1AndIsForcedOut));
		}

		[Fact]
		public void ListsAndQuestionsReachTheListModelAndTheHandlersEvents()
		{
			InTheProgram(nameof(Protocol2Shell.ListsAndQuestionsReachTheListModelAndTheHandlersEvents));
		}

		[Fact]
		public void DriverMessagesGoBothWaysAndAPredefinedFunctionReturnsItsResult()
		{
			InTheProgram(nameof(Protocol2Shell.DriverMessagesGoBothWaysAndAPredefinedFunctionReturnsItsResult));
		}

		[Fact]
		public void JobWithPickupAndDeliveryLegsArrivesAndCompletedLegsGoBackWithTheirPallets()
		{
			InTheProgram(nameof(Protocol2Shell.JobWithPickupAndDeliveryLegsArrivesAndCompletedLegsGoBackWithTheirPallets));
		}
	}

	/// <summary>
	/// The program with protocol 2 in its own domain, and the tests' bodies that run there.
	/// </summary>
	public class Protocol2Shell : MarshalByRefObject, IDisposable
	{
		private readonly ShellFixture _shell = new ShellFixture();
		private readonly Events _events = new Events();

		public override object InitializeLifetimeService()
		{
			// A null lease keeps the object alive for the domain's life. Otherwise the remoting
			// lease would expire after idle minutes and later calls through the proxy would fail.
			return null;
		}

		/// <summary>
		/// Runs the test of that name; its failure as text (an assertion's exception does not cross domains).
		/// </summary>
		public string Run(string test)
		{
			try
			{
				// The test must be a public method of this class taking no parameters. Invoke
				// wraps what it throws in TargetInvocationException.
				GetType().GetMethod(test).Invoke(this, null);
				return null;
			}
			catch (TargetInvocationException e)
			{
				return e.InnerException.ToString();
			}
		}

		private static LogisticsDataHandlerProtocol2 Handler
		{
			// The cast holds only while the configuration selects the protocol-2 handler.
			get { return (LogisticsDataHandlerProtocol2)((InterfaceCommsService)ServicesList.Instance["Mcc"]).DataHandler; }
		}

		private static ListModel Lists
		{
			get { return (ListModel)((ModelList)ServicesList.Instance["Models"]).GetModel("Lists"); }
		}

		private void FailedLogin(string driver, string pin, string message)
		{
			_shell.TypeOnKeypad(driver);
			_shell.TypeOnKeypad(pin);
			ShellFixture.Wait(delegate { return ("Login Failed: " + message).Equals(_shell.MessageText()); }, 10000);
			_shell.Press("Ok");
		}

		public void DriverLogsInAndOutOnTheKeypadWithTheFailuresOfProtocol1AndIsForcedOut()
		{
			// No disclaimer screen configured: the login screen shows at once.
			_shell.Invoke(delegate { ShellFixture.Logins.Login("MccLoginProvider", null, null); return null; });
			Assert.Equal("Login", _shell.CurrentScreen.Name);
			FailedLogin("123456", "9999", "Invalid Pin");
			// The failed attempt must reach the server before the next one is typed.
			_shell.WaitForServer("LOGIN driver 123456 pin 9999 unit 100200 build");
			FailedLogin("999999", "1234", "Invalid Driver Id");

			_shell.TypeOnKeypad("123456");
			_shell.TypeOnKeypad("1234");
			ShellFixture.Wait(delegate { return ShellFixture.LoggedIn() == "123456"; }, 10000);
			_shell.WaitForServer("-> LOGIN RESPONSE LoggedIn driver 123456 Jane Citizen");
			// No phone model: the phone books' versions go as zeros, the lists after them in place.
			Assert.Contains("odometer 120345 fuel 5400 phonebooks 0,0 lists", _shell.ServerOutput);
			Assert.Equal("Jane", Handler.LoginData.DriverName);
			Assert.True(Handler.AllowFreeDial);
			ShellFixture.Wait(delegate { return _shell.CurrentScreen.Name == "About"; }, 5000);

			_shell.LogOut();
			_shell.WaitForServer("LOGOUT odometer 120345 fuel 5400");
			Assert.Null(Handler.LoginData);

			_shell.LogIn("222222", "2222");
			// Output before this point already holds a LOGOUT line from the logout above. Only
			// what follows the mark proves the forced one.
			int mark = _shell.ServerOutput.Length;
			_shell.ServerCommand("forcelogout");
			ShellFixture.Wait(delegate { return "You have been logged out of this unit as you have logged into another one.".Equals(_shell.MessageText()); }, 10000);
			Assert.Null(ShellFixture.LoggedIn());
			Assert.False(Handler.AllowFreeDial);
			ShellFixture.Wait(delegate { return _shell.ServerOutput.Substring(mark).Contains("LOGOUT odometer 120345"); }, 10000);
			_shell.Press("Ok");
			ShellFixture.Wait(delegate { return _shell.CurrentScreen.Name == "About"; }, 5000);
		}

		public void ListsAndQuestionsReachTheListModelAndTheHandlersEvents()
		{
			// One handler for all seven events. A list id prints as "<id>v<version>", so "list
			// divisions 6 1" gives "6v1".
			ListReceivedEvent received = delegate(object data) { _events.Add("{0}", ((IList)data).Id); };
			Handler.OnDivisionList += received;
			Handler.OnDelayReasonList += received;
			Handler.OnTrailerList += received;
			Handler.OnPredefinedMessagesList += received;
			Handler.OnPickupQuestions += received;
			Handler.OnFuelStations += received;
			Handler.OnPreTrip += received;
			// The MCC pushes to the unit of the driver logged in.
			_shell.LogIn("123456", "1234");
			try
			{
				// From the stand-in's list files.
				_shell.ServerCommand("list divisions 6 1");
				_shell.ServerCommand("list delays 5 2");
				_shell.ServerCommand("list trailers 12 1");
				_shell.ServerCommand("list messages 3 1");
				_shell.ServerCommand("questions pretrip 10 1");
				_shell.ServerCommand("questions pickup 11 1");
				_shell.ServerCommand("questions fuel 4 2");
				_events.WaitFor("6v1");
				_events.WaitFor("5v2");
				_events.WaitFor("12v1");
				_events.WaitFor("3v1");
				_events.WaitFor("10v1");
				_events.WaitFor("11v1");
				_events.WaitFor("4v2");
			}
			finally
			{
				Handler.OnDivisionList -= received;
				Handler.OnDelayReasonList -= received;
				Handler.OnTrailerList -= received;
				Handler.OnPredefinedMessagesList -= received;
				Handler.OnPickupQuestions -= received;
				Handler.OnFuelStations -= received;
				Handler.OnPreTrip -= received;
				// Logged out even on failure, so the next test starts without a driver.
				_shell.LogOut();
			}

			// Waits until the fuel stations list is in the model before the other lists are read
			// from it.
			ShellFixture.Wait(delegate { return Lists.GetListNoDownload(new ListId(4, 2)) != null; }, 5000);
			IList divisions = Lists.GetListNoDownload(new ListId(6, 1));
			Assert.Equal("1 North|2 South", string.Join("|", divisions.ListItems.ConvertAll(delegate(IListItem i) { return i.ItemId + " " + i.Name; }).ToArray()));
			Assert.Equal("Road closed", Lists.GetListNoDownload(new ListId(5, 2)).ListItems[3].Name);
			TrailerItem trailer = (TrailerItem)Lists.GetListNoDownload(new ListId(12, 1)).ListItems[0];
			Assert.Equal("17 Flat top 12m 0A-1B-2C-3D-4E-5F", trailer.ItemId + " " + trailer.Name + " " + BitConverter.ToString(trailer.TrailerEsn));
			Assert.Equal("Call me", Lists.GetListNoDownload(new ListId(3, 1)).ListItems[2].Name);

			QuestionList preTrip = (QuestionList)Lists.GetListNoDownload(new ListId(10, 1));
			Assert.True(preTrip.RequireSignature);
			QuestionItem tyres = (QuestionItem)preTrip.ListItems[0];
			Assert.Equal("1 Tyres checked? YesNo Y True Check the tyres before you go",
				string.Join(" ", new object[] { tyres.ItemId, tyres.Name, tyres.QuestionType, tyres.CorrectAnswer, tyres.IsAnswerChecked, tyres.IncorrectAnswerMessage }));
			QuestionList pickup = (QuestionList)Lists.GetListNoDownload(new ListId(11, 1));
			Assert.Equal(QuestionTypes.FreeText, ((QuestionItem)pickup.ListItems[1]).QuestionType);
			Assert.Equal(QuestionTypes.Display, ((QuestionItem)pickup.ListItems[2]).QuestionType);
			FuelStationItem station = (FuelStationItem)Lists.GetListNoDownload(new ListId(4, 2)).ListItems[0];
			// Invariant culture keeps "." as the decimal point. "0.####" rounds to four places.
			Assert.Equal("7 Depot bowser -37.9874 145.2149 50", string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} {1} {2:0.####} {3:0.####} {4}",
				station.ItemId, station.Name, station.Latitude, station.Longitude, station.Radius));
		}

		public void DriverMessagesGoBothWaysAndAPredefinedFunctionReturnsItsResult()
		{
			DriverMessageEvent message = delegate(int id, string text, bool reply, string name, string address, string phone, double latitude, double longitude, DateTime expiry)
			{
				// The expiry is not recorded.
				_events.Add("{0}|{1}|{2}|{3}|{4}|{5}|{6:0.####}|{7:0.####}", id, text, reply, name, address, phone, latitude, longitude);
			};
			Handler.OnDriverMessage += message;
			_shell.LogIn("123456", "1234");
			try
			{
				// Numbered from 1 as in protocol 1; the sender from the command.
				_shell.ServerCommand("message Please call the depot|Yard office|3 Gate Street, Clayton|0395550101|-37.9142|145.1291");
				_events.WaitFor("1|Please call the depot|True|Yard office|3 Gate Street, Clayton|0395550101|-37.9142|145.1291");
				_shell.WaitForServer("MESSAGE RECEIVED 1");
			}
			finally
			{
				Handler.OnDriverMessage -= message;
			}
			Handler.MessageRead(1);
			Handler.ReplyToMessage(1, "On my way");
			Handler.SendPreDefined(204, 2, 3);
			Handler.SendMessage("Running 10 minutes late");
			_shell.WaitForServer("MESSAGE READ 1");
			_shell.WaitForServer("MESSAGE REPLY 1 \"On my way\"");
			_shell.WaitForServer("MESSAGE PREDEFINED list 204v2 id 3");
			_shell.WaitForServer("MESSAGE FROM DRIVER \"Running 10 minutes late\"");

			// The program's predefined functions run it: the log file goes back zipped.
			_shell.ServerCommand("predef sendlog 100");
			_shell.WaitForServer("PREDEF RESULT SendLogFile complete True");
			_shell.LogOut();
		}

		/// <summary>
		/// A job with a jobs model as the jobs part would hold it: the stand-in's jobs/sample.txt, the
		/// job in three frames; then its legs completed with their pallets, and the reports that read
		/// the jobs model in version 3's layout.
		/// </summary>
		public void JobWithPickupAndDeliveryLegsArrivesAndCompletedLegsGoBackWithTheirPallets()
		{
			Protocol2Tests.EnsureJobsModel();
			IJobsModel jobs = (IJobsModel)((ModelList)ServicesList.Instance["Models"]).GetModel("Jobs");
			IJob job = null;
			ILeg delivery = null;
			// Only dispatch 1001 is kept; other jobs and legs are ignored. The job and its
			// delivery legs come through separate events.
			JobEvent jobReceived = delegate(IJob j, int original) { if (j.DispatchId == 1001) { job = j; } };
			LegsEvent legsReceived = delegate(List<ILeg> legs) { if (legs[0].DispatchId == 1001) { delivery = legs[0]; } };
			Handler.OnJob += jobReceived;
			Handler.OnLegs += legsReceived;
			_shell.LogIn("123456", "1234");
			try
			{
				_shell.ServerCommand("job jobs/sample.txt 3");
				ShellFixture.Wait(delegate { return job != null && delivery != null; }, 10000);
			}
			finally
			{
				Handler.OnJob -= jobReceived;
				Handler.OnLegs -= legsReceived;
			}
			_shell.WaitForServer("JOB RECEIVED allocation");

			PalletsJob pallets = (PalletsJob)job;
			Assert.Equal("Ref 4711 (0)|Pick up at the depot|General|17,18", pallets.JobReference + "|" + pallets.Title + "|" + pallets.LoadType + "|"
				+ string.Join(",", pallets.TrailerIds.ConvertAll(delegate(int id) { return id.ToString(); }).ToArray()));
			PalletsPickupLeg pickupLeg = (PalletsPickupLeg)pallets.Legs[0];
			Assert.Equal("Depot|1 Depot Road, Dandenong|0397001234|-37.9874|145.2149|200", string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}|{1}|{2}|{3:0.####}|{4:0.####}|{5}",
				pickupLeg.Location.Name, pickupLeg.Location.Address, pickupLeg.Location.PhoneNumber, pickupLeg.Location.Latitude, pickupLeg.Location.Longitude, pickupLeg.Location.Radius));
			Assert.Equal(new DateTime(2024, 5, 1, 7, 30, 0), pickupLeg.Time.ArriveTime);
			Assert.Equal(15, pickupLeg.Time.ArriveTimeTolerance);
			Assert.False(pickupLeg.DangerousGoods);
			Assert.Equal("Gate 2, ask for Sam", pickupLeg.Notes);
			PalletsPickupAction pickupAction = (PalletsPickupAction)pickupLeg.LegActions[0];
			// JobTrafficTests.Load(a, b) appears as "axb", and a list's loads are joined with "+".
			Assert.Equal("3|1x10+2x4", pickupAction.DivisionId + "|" + JobTrafficTests.Pallets(pickupAction.Pallets));

			PalletsDeliveryLeg deliveryLeg = (PalletsDeliveryLeg)delivery;
			Assert.Equal("2|Deliver to Acme|Acme Warehouse|Dock 4 at the rear|EX-77", deliveryLeg.LegNumber + "|" + deliveryLeg.Title + "|" + deliveryLeg.Location.Name + "|" + deliveryLeg.Notes + "|" + deliveryLeg.ExchangePalletOrderNo);
			Assert.Equal(new DateTime(2024, 5, 1, 10, 45, 0), deliveryLeg.Time.DepartTime);
			PalletsDeliveryAction deliveryAction = (PalletsDeliveryAction)deliveryLeg.LegActions[0];
			Assert.Equal("1x10+2x4|1x2", JobTrafficTests.Pallets(deliveryAction.Pallets) + "|" + JobTrafficTests.Pallets(deliveryAction.ExchangePallets));
			// The delivery leg asks the delivery questions and follows the pickup leg (leg 0) once.
			Assert.Equal(jobs.DeliveryQuestions.Id, ((PalletsQuestionAction)deliveryLeg.LegActions[1]).QuestionListId);
			// Leg numbers in PreviousCompletedLegs count from 0.
			Assert.Equal(new List<int> { 0 }, deliveryLeg.PreviousCompletedLegs);

			// As the jobs part completes them: the pallets picked up and delivered go back.
			List<Answer> answers = new List<Answer>();
			answers.Add(new Answer(1, "Y"));
			PalletsPickupCompletedAction pickedUp = new PalletsPickupCompletedAction();
			pickedUp.PalletListId = new ListId(208, 1);
			pickedUp.Pallets.Add(JobTrafficTests.Load(1, 10));
			pickedUp.Pallets.Add(JobTrafficTests.Load(2, 3));
			PalletsQuestionCompletedAction pickupAnswers = new PalletsQuestionCompletedAction();
			pickupAnswers.AnsweredQuestions = new AnsweredQuestions(new ListId(206, 1), answers, new byte[] { 1, 2 });
			pickupAnswers.HasDocumentation = true;
			pickupLeg.CompletedActions.Add(pickedUp);
			pickupLeg.CompletedActions.Add(pickupAnswers);
			Handler.SendLegCompleted(pickupLeg);
			// HasDocumentation gives "documents True", and the two signature bytes give "signature
			// 2 bytes".
			_shell.WaitForServer("PICKUP DONE dispatch 1001 no delay odometer 120345 fuel 5400 documents True pallet list 208v1 pallets 1x10 2x3 list 206v1 answers 1=\"Y\" signature 2 bytes");

			PalletsDeliveryCompletedAction delivered = new PalletsDeliveryCompletedAction();
			delivered.PalletListId = new ListId(208, 1);
			delivered.Pallets.Add(JobTrafficTests.Load(1, 9));
			delivered.RejectedPallets.Add(JobTrafficTests.Load(1, 1));
			delivered.RejectReasonId = 2;
			delivered.RejectListId = new ListId(209, 1);
			delivered.ExchangedPalletsOrderNumber = "EX-99";
			delivered.ExchangedPallets.Add(JobTrafficTests.Load(1, 3));
			delivered.ReturnedPallets.Add(JobTrafficTests.Load(2, 2));
			PalletsQuestionCompletedAction deliveryAnswers = new PalletsQuestionCompletedAction();
			// Empty answers on list 0v0 with no signature go as "no answers signature 0 bytes".
			deliveryAnswers.AnsweredQuestions = new AnsweredQuestions(new ListId(0, 0), new List<Answer>(), null);
			deliveryAnswers.Pod = "J Smith";
			deliveryLeg.CompletedActions.Add(delivered);
			deliveryLeg.CompletedActions.Add(deliveryAnswers);
			Handler.SendLegCompleted(deliveryLeg);
			_shell.WaitForServer("DELIVERY DONE dispatch 1001 leg 2 return rejected False no delay reject list 209v1 reason 2 odometer 120345 fuel 5400 pod \"J Smith\" "
				+ "pallet list 208v1 pallets 1x9 rejected 1x1 exchange order \"EX-99\" exchanged 1x3 returned 2x2 no answers signature 0 bytes");

			// Version 3's fuel price in thousandths; the vehicle usage list with its id.
			Handler.SendFuelReport(4, 2, 7, 1.855f, 120.5f, 222.93f, 0);
			_shell.WaitForServer("FUEL list 4v2 station 7 price 1.855 litres");
			Handler.SendVehicleUsageReport(true, 3, 2);
			// The arguments give "start True", version 3 of the vehicle usage list and id 2.
			_shell.WaitForServer("VEHICLE USAGE list " + jobs.VehicleUsages.Id.Id + "v3 id 2 start True");
			_shell.LogOut();
		}

		public void Dispose()
		{
			_shell.Dispose();
		}
	}
}
