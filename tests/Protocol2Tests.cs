using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using MelbeMex.Sys.Config;
using MelbeMex.Sys.IO;
using MelbeMex.Sys.Services;
using MelbeMex.Transport.CE.API;
using MelbeMex.Transport.CE.Core.Security;
using MelbeMex.Transport.CE.Gui;
using MelbeMex.Transport.CE.Gui.Security;
using MelbeMex.Transport.GenericProtocol.Logistics;
using MelbeMex.Transport.GenericProtocol.Logistics.Jobs;
using MelbeMex.Transport.GenericProtocol.Logistics.Jobs.Pallets;
using MelbeMex.Transport.GenericProtocol.Logistics.Lists;
using MelbeMex.Transport.GenericProtocol.Logistics.PreDefinedFunction;
using Xunit;

namespace MelbeMex.Transport.CE.Tests
{
	/// <summary>
	/// A protocol-2 unit beside the shell: an MCC stand-in started with --protocol2 on its own
	/// port, and an InterfaceCommsService with a LogisticsDataHandlerProtocol2 (not in the
	/// ServicesList) connected to it. The handler reads the shell's models (Status, Jobs).
	/// </summary>
	public class Protocol2Unit : IDisposable
	{
		public const int PORT = 5101;

		public readonly System.Diagnostics.Process Server;
		public readonly InterfaceCommsService Comms = new InterfaceCommsService();
		public readonly LogisticsDataHandlerProtocol2 Handler;
		private readonly StringBuilder _output = new StringBuilder();

		public Protocol2Unit(int port, int version)
		{
			Protocol2Tests.EnsureJobsModel();
			string server = Path.GetFullPath(Path.Combine(ShellFixture.BaseDirectory, "../../../../stubs/MccServer/bin/Debug/net48/MelbeMex.Stubs.MccServer.exe"));
			System.Diagnostics.ProcessStartInfo start = new System.Diagnostics.ProcessStartInfo("mono", "\"" + server + "\" " + port + " --protocol2");
			start.WorkingDirectory = Path.GetDirectoryName(server);
			start.UseShellExecute = false;
			start.RedirectStandardInput = true;
			start.RedirectStandardOutput = true;
			Server = System.Diagnostics.Process.Start(start);
			Server.OutputDataReceived += delegate(object sender, System.Diagnostics.DataReceivedEventArgs e)
			{
				lock (_output)
				{
					_output.AppendLine(e.Data);
				}
			};
			Server.BeginOutputReadLine();
			WaitFor("Commands (protocol 2):");

			Handler = Protocol2Tests.NewHandler(version);
			ConfigurationSection mcc = new ConfigurationSection("Mcc" + port);
			mcc.GetStrings()["Port"] = port.ToString();
			Comms.Initialise("Mcc" + port, mcc);
			Comms.AddProvider(Handler);
			Comms.Run();
			WaitFor("ASSET VERSIONS");
		}

		public string Output
		{
			get { lock (_output) { return _output.ToString(); } }
		}

		public void Command(string command)
		{
			Server.StandardInput.WriteLine(command);
			Server.StandardInput.Flush();
		}

		public void WaitFor(string text)
		{
			ShellFixture.Wait(delegate { return Output.Contains(text); }, 20000);
		}

		public void Dispose()
		{
			Comms.Dispose();
			Server.Kill();
		}
	}

	public class Protocol2Fixture : Protocol2Unit
	{
		public Protocol2Fixture() : base(PORT, 3)
		{
		}
	}

	/// <summary>
	/// A job over protocol 2 (issue 10) through LogisticsDataHandlerProtocol2 and the MCC stand-in
	/// started with --protocol2, with a jobs model as the jobs part would hold it; then the frame
	/// rules. The other jobs run in the program started with protocol 2 (Protocol2ShellTests).
	/// </summary>
	[Collection("Shell")]
	public class Protocol2Tests : IClassFixture<Protocol2Fixture>
	{
		private readonly Protocol2Fixture _unit;
		private readonly List<string> _events = new List<string>();

		public Protocol2Tests(ShellFixture shell, Protocol2Fixture unit)
		{
			_unit = unit;
		}

		private LogisticsDataHandlerProtocol2 Handler
		{
			get { return _unit.Handler; }
		}

		#region Helpers

		/// <summary>
		/// A handler of the version with the unit's ids (mobile 3456), not connected to any MCC.
		/// </summary>
		public static LogisticsDataHandlerProtocol2 NewHandler(int version)
		{
			ConfigurationSection section = new ConfigurationSection("LogisticsDataHandlerProtocol2");
			section.GetStrings()["ProtocolVersion"] = version.ToString();
			section.GetStrings()["FleetId"] = "12";
			section.GetStrings()["VehicleId"] = "3456";
			section.GetStrings()["MobileId"] = "3456";
			LogisticsDataHandlerProtocol2 handler = new LogisticsDataHandlerProtocol2();
			handler.Initialise("LogisticsDataHandlerProtocol2", section);
			return handler;
		}

		/// <summary>
		/// Protocol 2 reads every jobs list's id at login and the pickup questions' id with each job:
		/// without a jobs model in the shell one is added.
		/// </summary>
		public static void EnsureJobsModel()
		{
			ModelList models = (ModelList)ServicesList.Instance["Models"];
			if (models.GetModel("Jobs") == null)
			{
				JobsModel jobs = new JobsModel();
				jobs.Initialise("Jobs", null);
				models.AddProvider(jobs);
			}
		}

		private void Event(string format, params object[] values)
		{
			lock (_events)
			{
				_events.Add(string.Format(System.Globalization.CultureInfo.InvariantCulture, format, values));
			}
		}

		private void WaitForEvent(string text)
		{
			ShellFixture.Wait(delegate { lock (_events) { return _events.Contains(text); } }, 10000);
		}

		/// <summary>
		/// A frame as the MCC sends it: [ver][len16][pktNo][total][data][07][03].
		/// </summary>
		private static byte[] Frame(int version, int number, int total, byte[] data, byte spare, byte end)
		{
			ByteStreamWriter writer = new ByteStreamWriter();
			writer.WriteByte((byte)version);
			writer.Write2ByteInteger(data.Length);
			writer.WriteByte((byte)number);
			writer.WriteByte((byte)total);
			writer.WriteByteArray(data);
			writer.WriteByte(spare);
			writer.WriteByte(end);
			return writer.ToByteArray();
		}

		private static byte[] Frame(int version, int number, int total, byte[] data)
		{
			return Frame(version, number, total, data, 0x07, 0x03);
		}

		/// <summary>
		/// [cmd][mobileId32 3456] then the values.
		/// </summary>
		private static byte[] Data(char cmd, params byte[] values)
		{
			ByteStreamWriter writer = new ByteStreamWriter();
			writer.WriteChar(cmd);
			writer.Write4ByteInteger(3456);
			writer.WriteByteArray(values);
			return writer.ToByteArray();
		}

		private static byte[] Part(byte[] data, int offset, int length)
		{
			byte[] part = new byte[length];
			Array.Copy(data, offset, part, 0, length);
			return part;
		}

		private static string Pallets(List<PalletLoad> pallets)
		{
			return string.Join(" ", pallets.ConvertAll(delegate(PalletLoad p) { return p.PalletType + "x" + p.Count; }).ToArray());
		}

		private static PalletLoad Pallet(int type, int count)
		{
			PalletLoad pallet = new PalletLoad();
			pallet.PalletType = type;
			pallet.Count = count;
			return pallet;
		}

		#endregion

		[Fact]
		public void JobWithPickupAndDeliveryLegsArrivesAndCompletedLegsGoBackWithTheirPallets()
		{
			IJob job = null;
			ILeg delivery = null;
			JobEvent jobReceived = delegate(IJob j, int original) { if (j.DispatchId == 1001) { job = j; } };
			LegsEvent legsReceived = delegate(List<ILeg> legs) { if (legs[0].DispatchId == 1001) { delivery = legs[0]; } };
			Handler.OnJob += jobReceived;
			Handler.OnLegs += legsReceived;
			try
			{
				_unit.Command("job jobs/sample.txt");
				ShellFixture.Wait(delegate { return job != null && delivery != null; }, 10000);
			}
			finally
			{
				Handler.OnJob -= jobReceived;
				Handler.OnLegs -= legsReceived;
			}
			_unit.WaitFor("JOB RECEIVED allocation");

			// The stand-in's jobs/sample.txt.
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
			Assert.Equal("3|1x10 2x4", pickupAction.DivisionId + "|" + Pallets(pickupAction.Pallets));

			PalletsDeliveryLeg deliveryLeg = (PalletsDeliveryLeg)delivery;
			Assert.Equal("2|Deliver to Acme|Acme Warehouse|Dock 4 at the rear|EX-77", deliveryLeg.LegNumber + "|" + deliveryLeg.Title + "|" + deliveryLeg.Location.Name + "|" + deliveryLeg.Notes + "|" + deliveryLeg.ExchangePalletOrderNo);
			Assert.Equal(new DateTime(2024, 5, 1, 10, 45, 0), deliveryLeg.Time.DepartTime);
			PalletsDeliveryAction deliveryAction = (PalletsDeliveryAction)deliveryLeg.LegActions[0];
			Assert.Equal("1x10 2x4|1x2", Pallets(deliveryAction.Pallets) + "|" + Pallets(deliveryAction.ExchangePallets));

			// As the jobs part completes them: the pallets picked up and delivered go back.
			List<Answer> answers = new List<Answer>();
			answers.Add(new Answer(1, "Y"));
			PalletsPickupCompletedAction pickedUp = new PalletsPickupCompletedAction();
			pickedUp.PalletListId = new ListId(208, 1);
			pickedUp.Pallets.Add(Pallet(1, 10));
			pickedUp.Pallets.Add(Pallet(2, 3));
			PalletsQuestionCompletedAction pickupAnswers = new PalletsQuestionCompletedAction();
			pickupAnswers.AnsweredQuestions = new AnsweredQuestions(new ListId(206, 1), answers, new byte[] { 1, 2 });
			pickupAnswers.HasDocumentation = true;
			pickupLeg.CompletedActions.Add(pickedUp);
			pickupLeg.CompletedActions.Add(pickupAnswers);
			Handler.SendLegCompleted(pickupLeg);
			_unit.WaitFor("PICKUP DONE dispatch 1001 no delay odometer 120345 fuel 5400 documents True pallet list 208v1 pallets 1x10 2x3 list 206v1 answers 1=\"Y\" signature 2 bytes");

			PalletsDeliveryCompletedAction delivered = new PalletsDeliveryCompletedAction();
			delivered.PalletListId = new ListId(208, 1);
			delivered.Pallets.Add(Pallet(1, 9));
			delivered.RejectedPallets.Add(Pallet(1, 1));
			delivered.RejectReasonId = 2;
			delivered.RejectListId = new ListId(209, 1);
			delivered.ExchangedPalletsOrderNumber = "EX-99";
			delivered.ExchangedPallets.Add(Pallet(1, 3));
			PalletsQuestionCompletedAction deliveryAnswers = new PalletsQuestionCompletedAction();
			deliveryAnswers.AnsweredQuestions = new AnsweredQuestions(new ListId(0, 0), new List<Answer>(), null);
			deliveryAnswers.Pod = "J Smith";
			deliveryLeg.CompletedActions.Add(delivered);
			deliveryLeg.CompletedActions.Add(deliveryAnswers);
			Handler.SendLegCompleted(deliveryLeg);
			_unit.WaitFor("DELIVERY DONE dispatch 1001 leg 2 return rejected False no delay reject list 209v1 reason 2 odometer 120345 fuel 5400 pod \"J Smith\" "
				+ "pallet list 208v1 pallets 1x9 rejected 1x1 exchange order \"EX-99\" exchanged 1x3 returned 1x1 no answers signature 0 bytes");
		}

		#region Frame rules

		[Fact]
		public void SplitPacketsAreReassembledInAnyOrder()
		{
			// From the stand-in: a job in three frames arrives whole.
			IJob job = null;
			JobEvent received = delegate(IJob j, int original) { if (j.DispatchId == 1001) { job = j; } };
			Handler.OnJob += received;
			try
			{
				_unit.Command("job jobs/sample.txt 3");
				ShellFixture.Wait(delegate { return job != null; }, 10000);
				Assert.Equal("Gate 2, ask for Sam", ((PalletsJob)job).Legs[0].Notes);
				Assert.Equal("General", ((PalletsJob)job).LoadType);
			}
			finally
			{
				Handler.OnJob -= received;
			}

			// Parts in any order; a single frame amid the parts drops them and is read itself.
			LogisticsDataHandlerProtocol2 handler = NewHandler(3);
			MccLoginStatusEvent status = delegate(bool success, string text) { Event("{0}|{1}", success, text); };
			handler.OnMccLoginStatus += status;
			byte[] logout = Data('O');
			Assert.True(handler.ParseDataPacket(Frame(3, 2, 2, Part(logout, 3, 2))));
			Assert.True(handler.ParseDataPacket(Frame(3, 1, 2, Part(logout, 0, 3))));
			WaitForEvent("True|You have been logged out of this unit as you have logged into another one.");
			lock (_events)
			{
				_events.Clear();
			}
			Assert.True(handler.ParseDataPacket(Frame(3, 1, 2, Part(logout, 0, 3))));
			Assert.True(handler.ParseDataPacket(Frame(3, 1, 1, logout)));
			WaitForEvent("True|You have been logged out of this unit as you have logged into another one.");
			lock (_events)
			{
				_events.Clear();
			}
			Assert.True(handler.ParseDataPacket(Frame(3, 2, 2, Part(logout, 3, 2))));
			// A packet number outside 1..total is refused.
			Assert.False(handler.ParseDataPacket(Frame(3, 3, 2, Part(logout, 0, 3))));
			System.Threading.Thread.Sleep(300);
			lock (_events)
			{
				Assert.Empty(_events);
			}
		}

		[Fact]
		public void Version2And3LayoutsDiffer()
		{
			// In: each version takes only its own frames; lists other than divisions carry an id in v3 only.
			LogisticsDataHandlerProtocol2 v2 = NewHandler(2);
			LogisticsDataHandlerProtocol2 v3 = NewHandler(3);
			ListReceivedEvent received = delegate(object data) { Event("{0}", ((IList)data).Id); };
			v2.OnDelayReasonList += received;
			v3.OnDelayReasonList += received;
			ByteStreamWriter delays = new ByteStreamWriter();
			delays.WriteChar('E');
			delays.Write4ByteInteger(0);
			delays.Write4ByteInteger(6);
			delays.Write2ByteInteger(0);
			Assert.False(v2.ParseDataPacket(Frame(3, 1, 1, Data('C', delays.ToByteArray()))));
			Assert.False(v3.ParseDataPacket(Frame(2, 1, 1, Data('C', delays.ToByteArray()))));
			Assert.True(v2.ParseDataPacket(Frame(2, 1, 1, Data('C', new byte[] { (byte)'E', 0, 0, 0, 6, 0, 0 }))));
			Assert.True(v3.ParseDataPacket(Frame(3, 1, 1, Data('C', new byte[] { (byte)'E', 0, 0, 0, 9, 0, 0, 0, 6, 0, 0 }))));
			WaitForEvent("0v6");
			WaitForEvent("9v6");

			// Out: a version-2 unit's fuel price in cents, pickup completion without flags.
			using (Protocol2Unit unit = new Protocol2Unit(Protocol2Unit.PORT + 1, 2))
			{
				unit.Handler.SendFuelReport(4, 2, 7, 1.85f, 120.5f, 222.93f, 0);
				unit.WaitFor("FUEL list 4v2 station 7 price 1.85 litres 120.5 cost 222.93 odometer 0 fuel 5400");
				Assert.Contains("HEADER v2 cmd E fleet 12 vehicle 3456", unit.Output);
				unit.Handler.SendVehicleUsageReport(true, 3, 2);
				unit.WaitFor("VEHICLE USAGE list v3 id 2 start True");
				PalletsPickupLeg leg = new PalletsPickupLeg();
				leg.DispatchId = 503;
				PalletsPickupCompletedAction pickedUp = new PalletsPickupCompletedAction();
				pickedUp.DivisionId = 2;
				pickedUp.Pallets.Add(Pallet(1, 10));
				PalletsQuestionCompletedAction answers = new PalletsQuestionCompletedAction();
				answers.AnsweredQuestions = new AnsweredQuestions(new ListId(206, 1), new List<Answer>(), null);
				leg.CompletedActions.Add(pickedUp);
				leg.CompletedActions.Add(answers);
				unit.Handler.SendLegCompleted(leg);
				unit.WaitFor("PICKUP DONE dispatch 503 division 2 delay 0 odometer 120345 fuel 5400 documents False pallets 1x10 list 206v1 answers signature 0 bytes");
			}
			Handler.SendFuelReport(4, 2, 7, 1.855f, 120.5f, 222.93f, 0);
			_unit.WaitFor("FUEL list 4v2 station 7 price 1.855 litres");
			Handler.SendVehicleUsageReport(true, 3, 2);
			IJobsModel jobs = (IJobsModel)((ModelList)ServicesList.Instance["Models"]).GetModel("Jobs");
			_unit.WaitFor("VEHICLE USAGE list " + jobs.VehicleUsages.Id.Id + "v3 id 2 start True");
		}

		[Fact]
		public void FramesEndWithTheSpareByteAndTheEndMarker()
		{
			LogisticsDataHandlerProtocol2 handler = NewHandler(3);
			MccLoginStatusEvent status = delegate(bool success, string text) { Event("{0}", success); };
			handler.OnMccLoginStatus += status;
			Assert.False(handler.ParseDataPacket(Frame(3, 1, 1, Data('O'), 0x00, 0x03)));
			Assert.False(handler.ParseDataPacket(Frame(3, 1, 1, Data('O'), 0x07, 0x00)));
			System.Threading.Thread.Sleep(300);
			lock (_events)
			{
				Assert.Empty(_events);
			}
			Assert.True(handler.ParseDataPacket(Frame(3, 1, 1, Data('O'))));
			WaitForEvent("True");

			// What the unit sends ends so too: the stand-in reports any frame without 07 03.
			Handler.SendMessage("end marker");
			_unit.WaitFor("MESSAGE FROM DRIVER \"end marker\"");
			Assert.DoesNotContain("FRAME ERROR", _unit.Output);
		}

		#endregion
	}
}
