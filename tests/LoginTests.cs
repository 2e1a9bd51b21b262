using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

using MelbeMex.Stubs.Devices;
using MelbeMex.Sys.Config;
using MelbeMex.Sys.IO;
using MelbeMex.Sys.Services;
using MelbeMex.Transport.CE.API;
using MelbeMex.Transport.CE.Core.Security;
using MelbeMex.Transport.CE.Gui;
using MelbeMex.Transport.CE.Gui.Controls;
using MelbeMex.Transport.CE.Gui.Security;
using MelbeMex.Transport.GenericProtocol;
using MelbeMex.Transport.GenericProtocol.Logistics;
using MelbeMex.Transport.GenericProtocol.Logistics.Lists;
using MelbeMex.Transport.GenericProtocol.Logistics.Message;
using Xunit;

namespace MelbeMex.Transport.CE.Tests
{
	/// <summary>
	/// The driver login and logout (J1, J2, J23) against the fixture's MCC stand-in, typed on the
	/// keypad as a driver would, through the program's MccLoginProvider, LoginService and
	/// LogisticsDataHandler; then the rules they rest on.
	/// </summary>
	[Collection("Shell")]
	public class LoginTests
	{
		private readonly ShellFixture _shell;

		public LoginTests(ShellFixture shell)
		{
			_shell = shell;
		}

		private const BindingFlags PRIVATE = BindingFlags.NonPublic | BindingFlags.Instance;
		private const string PROVIDER = "MccLoginProvider";

		private static MccLoginProvider Provider
		{
			get
			{
				foreach (object provider in (IEnumerable)ShellFixture.Logins)
				{
					if (provider is MccLoginProvider)
					{
						return (MccLoginProvider)provider;
					}
				}
				return null;
			}
		}

		private static LogisticsDataHandler Handler
		{
			get { return (LogisticsDataHandler)((InterfaceCommsService)ServicesList.Instance["Mcc"]).DataHandler; }
		}

		/// <summary>
		/// Waits for the program and its MCC link, as every job starts.
		/// </summary>
		private void WaitForShell()
		{
			ShellFixture.Wait(delegate { return ShellFixture.ReadLog().Contains("connected to the MCC at"); }, 20000);
			ShellFixture.Wait(delegate { return _shell.CurrentScreen != null; }, 10000);
		}

		/// <summary>
		/// What the MCC stand-in has printed since mark (a length of its output).
		/// </summary>
		private string ServerSince(int mark)
		{
			return _shell.ServerOutput.Substring(mark);
		}

		/// <summary>
		/// login.dat as it is (empty while it is being replaced).
		/// </summary>
		private static string ReadLoginDat()
		{
			try
			{
				return File.ReadAllText(Path.Combine(ShellFixture.BaseDirectory, "login.dat"));
			}
			catch (IOException)
			{
				return string.Empty;
			}
		}

		private void ServerCommand(string command, string answer)
		{
			int mark = _shell.ServerOutput.Length;
			_shell.ServerCommand(command);
			ShellFixture.Wait(delegate { return ServerSince(mark).Contains(answer); }, 5000);
		}

		/// <summary>
		/// A tester's lines to the NEC stand-in, over its port (one connection keeps their order).
		/// </summary>
		private static void NecLines(params string[] lines)
		{
			NecLink nec = (NecLink)ServicesList.Instance["NEC"];
			using (TcpClient client = new TcpClient("127.0.0.1", nec.Port))
			{
				byte[] bytes = Encoding.ASCII.GetBytes(string.Join("\n", lines) + "\n");
				client.GetStream().Write(bytes, 0, bytes.Length);
			}
		}

		/// <summary>
		/// The section of a MccLoginProvider as TransportShell.config gives it, with the cache file
		/// and the reboot setting of a test.
		/// </summary>
		private static ConfigurationSection ProviderSection(string fileName, bool saveLoginState)
		{
			ConfigurationSection section = new ConfigurationSection(PROVIDER);
			section.GetStrings()["LoginCacheFileName"] = fileName;
			section.GetStrings()["LoginCacheTimeoutDays"] = "7";
			section.GetStrings()["SaveLoginStateBetweenReboots"] = saveLoginState ? "true" : "false";
			return section;
		}

		/// <summary>
		/// A MccLoginProvider as the program starts one, initialised from its section.
		/// </summary>
		private static MccLoginProvider NewProvider(string fileName, bool saveLoginState)
		{
			MccLoginProvider provider = new MccLoginProvider();
			provider.Initialise(PROVIDER, ProviderSection(fileName, saveLoginState));
			return provider;
		}

		/// <summary>
		/// Takes target's private method off source's event (what Run subscribed).
		/// </summary>
		private static void Detach(object source, string eventName, object target, string methodName)
		{
			EventInfo info = source.GetType().GetEvent(eventName);
			MethodInfo method = target.GetType().GetMethod(methodName, PRIVATE);
			info.RemoveEventHandler(source, Delegate.CreateDelegate(info.EventHandlerType, target, method));
		}

		/// <summary>
		/// Shows the initial screen, as the shell is left for the other tests.
		/// </summary>
		private void RevealInitialScreen()
		{
			_shell.Invoke(delegate
			{
				ScreenController controller = (ScreenController)typeof(WinCEProcess).GetField("_screenController", PRIVATE).GetValue(_shell.Process);
				controller.RevealInitialScreen();
				return null;
			});
		}

		[Fact]
		public void DriverLogsInOnTheKeypadAfterAWrongPin()
		{
			ShellFixture.Wait(delegate { return ShellFixture.ReadLog().Contains("connected to the MCC at"); }, 20000);
			ShellFixture.Wait(delegate { return _shell.CurrentScreen != null; }, 10000);

			// As a screen configured with Login = MccLoginProvider does when revealed with nobody
			// logged in (the "Login" menu item alone shows the screen without the provider behind it).
			_shell.Invoke(delegate { ShellFixture.Logins.Login("MccLoginProvider", null, null); return null; });
			Assert.Equal("Disclaimer", _shell.CurrentScreen.Name);
			_shell.Press("I agree");

			_shell.TypeOnKeypad("123456");
			_shell.TypeOnKeypad("9999");
			ShellFixture.Wait(delegate { return "Login Failed: Invalid Pin".Equals(_shell.MessageText()); }, 10000);
			Assert.Contains("LOGIN driver 123456 pin 9999", _shell.ServerOutput);
			_shell.Press("Ok");

			_shell.TypeOnKeypad("777777");
			_shell.TypeOnKeypad("1234");
			ShellFixture.Wait(delegate { return "Login Failed: Invalid Driver Id".Equals(_shell.MessageText()); }, 10000);
			_shell.Press("Ok");

			_shell.TypeOnKeypad("123456");
			_shell.TypeOnKeypad("1234");
			ShellFixture.Wait(delegate { return ShellFixture.Logins.UsersLoggedIn("MccLoginProvider").Length == 1; }, 10000);
			Assert.Equal("123456", ShellFixture.Logins.UsersLoggedIn("MccLoginProvider")[0].UserName);
			Assert.Contains("LOGIN driver 123456 pin 1234", _shell.ServerOutput);
			Assert.Contains("-> LOGIN RESPONSE LoggedIn driver 123456", _shell.ServerOutput);
			ShellFixture.Wait(delegate { return _shell.CurrentScreen.Name == "About"; }, 5000);
			Assert.Contains("123456|1234|", File.ReadAllText(Path.Combine(ShellFixture.BaseDirectory, "login.dat")));

			// The MCC clears the cached logins while the driver is in: asked for, the driver info
			// is not there any more, and asking does not throw.
			ServerCommand("predef clearcache", "PREDEF RESULT ClearCachedLogin");
			Assert.Null(_shell.Invoke(delegate { return Provider.GetDriverInfo(); }));

			// Logging out again leaves the shell as the other tests expect it: the disclaimer first.
			_shell.Invoke(delegate { ShellFixture.Logins.LogoutAllUsersAllProviders(); return null; });
			ShellFixture.Wait(delegate { return ShellFixture.Logins.UsersLoggedIn("MccLoginProvider").Length == 0; }, 10000);
		}

		[Fact]
		public void DriverWhoLoggedInLatelyLogsInFromTheCacheWhileTheMccIsSilentAndTheMccGetsTheLoginOnceBack()
		{
			WaitForShell();
			_shell.LogIn("123456", "1234");
			_shell.LogOut();
			ShellFixture.Wait(delegate { return ReadLoginDat().Contains("123456|1234|"); }, 10000);

			ServerCommand("silent on", "Silent on");
			int mark = _shell.ServerOutput.Length;
			try
			{
				// A driver not in the cache is refused for want of the MCC, and that login is dropped.
				_shell.LogIn("777777", "1234", "Login Failed: No connection to the MCC");
				_shell.Press("Ok");
				_shell.TypeOnKeypad("123456");
				_shell.TypeOnKeypad("1234");
				ShellFixture.Wait(delegate { return "123456" == ShellFixture.LoggedIn(); }, 10000);
				ShellFixture.Wait(delegate { return _shell.CurrentScreen.Name == "About"; }, 5000);
				Assert.True(Handler.IsLoginCacheBeingProcessed);
				Assert.DoesNotContain("LOGIN driver", ServerSince(mark));
			}
			finally
			{
				ServerCommand("silent off", "Silent off");
			}

			// The login not acked is sent again (every AckTimeout) until the MCC answers it.
			ShellFixture.Wait(delegate { return ServerSince(mark).Contains("-> LOGIN RESPONSE LoggedIn driver 123456"); }, 30000);
			Assert.Contains("LOGIN driver 123456 pin 1234 terminal True", ServerSince(mark));
			Assert.DoesNotContain("LOGIN driver 777777", ServerSince(mark));
			ShellFixture.Wait(delegate { return !Handler.IsLoginCacheBeingProcessed; }, 5000);
			Assert.Equal("123456", ShellFixture.LoggedIn());
			_shell.LogOut();
		}

		[Fact]
		public void IgnitionOffWarnsOfTheAutoLogoffOkCancelsItAndLeftAloneTheDriverIsLoggedOut()
		{
			WaitForShell();
			_shell.LogIn("123456", "1234");
			// The shipped configuration has AutoLogoffAfterIgnitionTimeout 0 (off), read at
			// Initialise only: this test sets the provider's field to one second.
			FieldInfo timeout = typeof(MccLoginProvider).GetField("_autoLogoffAfterIgnitionTime", PRIVATE);
			object shipped = timeout.GetValue(Provider);
			timeout.SetValue(Provider, 1000);
			try
			{
				const string warning = "You are about to be logged out, Press Ok to cancel";
				NecLines("IGNITION_ON", "IGNITION_OFF");
				ShellFixture.Wait(delegate { return warning.Equals(_shell.MessageText()); }, 10000);
				int mark = _shell.ServerOutput.Length;
				_shell.Press("Ok");
				ShellFixture.Wait(delegate { return _shell.CurrentScreen.Name == "About"; }, 5000);
				Thread.Sleep(11000);
				Assert.Equal("123456", ShellFixture.LoggedIn());
				Assert.DoesNotContain("LOGOUT", ServerSince(mark));

				NecLines("IGNITION_ON", "IGNITION_OFF");
				ShellFixture.Wait(delegate { return warning.Equals(_shell.MessageText()); }, 10000);
				ShellFixture.Wait(delegate { return ShellFixture.LoggedIn() == null; }, 20000);
				Assert.Contains("LOGOUT odometer 120345", ServerSince(mark));
				ShellFixture.Wait(delegate { return _shell.CurrentScreen.Name == "About"; }, 5000);
			}
			finally
			{
				timeout.SetValue(Provider, shipped);
			}
		}

		[Fact]
		public void ForcedLogoutFromTheMccIsShownAndAfterOkTheLoginIsAskedAgain()
		{
			WaitForShell();
			_shell.LogIn("123456", "1234");
			// As the shipped configuration's initial screen asks for the login (the fixture's does not).
			Screen about = _shell.CurrentScreen;
			Assert.Equal("About", about.Name);
			typeof(Screen).GetField("_loginProvider", PRIVATE).SetValue(about, PROVIDER);
			typeof(Screen).GetField("_loginService", PRIVATE).SetValue(about, ShellFixture.Logins);
			try
			{
				int mark = _shell.ServerOutput.Length;
				_shell.ServerCommand("forcelogout");
				ShellFixture.Wait(delegate { return "You have been logged out of this unit as you have logged into another one.".Equals(_shell.MessageText()); }, 10000);
				ShellFixture.Wait(delegate { return ShellFixture.LoggedIn() == null; }, 10000);
				ShellFixture.Wait(delegate { return ServerSince(mark).Contains("LOGOUT odometer"); }, 10000);

				_shell.Press("Ok");
				ShellFixture.Wait(delegate { return _shell.CurrentScreen.Name == "Disclaimer"; }, 5000);
				_shell.Press("I agree");
				_shell.TypeOnKeypad("123456");
				_shell.TypeOnKeypad("1234");
				ShellFixture.Wait(delegate { return "123456" == ShellFixture.LoggedIn(); }, 10000);
				ShellFixture.Wait(delegate { return _shell.CurrentScreen.Name == "About"; }, 5000);
			}
			finally
			{
				typeof(Screen).GetField("_loginProvider", PRIVATE).SetValue(about, null);
				typeof(Screen).GetField("_loginService", PRIVATE).SetValue(about, null);
			}
			_shell.LogOut();
		}

		[Fact]
		public void AfterARestartTheDriverIsStillLoggedInWithSaveLoginStateElseLoggedOutOnTheMcc()
		{
			// The program runs once per test run: a restart is a second MccLoginProvider initialised
			// from the same section keys and a copy of login.dat written while the driver was in.
			WaitForShell();
			_shell.LogIn("123456", "1234");
			string loginDat = Path.Combine(ShellFixture.BaseDirectory, "login.dat");
			string kept = Path.Combine(ShellFixture.BaseDirectory, "restart-kept-login.dat");
			string notKept = Path.Combine(ShellFixture.BaseDirectory, "restart-login.dat");
			string probe = Path.Combine(ShellFixture.BaseDirectory, "restart-probe-login.dat");
			// A provider may rewrite its cache file on a thread of its own, so each copy is taken
			// from login.dat and the check reads a copy of its own.
			ShellFixture.Wait(delegate
			{
				try
				{
					File.Copy(loginDat, probe, true);
					if (NewProvider(probe, true).UsersLoggedIn().Length != 1)
					{
						return false;
					}
					File.Copy(loginDat, kept, true);
					File.Copy(loginDat, notKept, true);
					return true;
				}
				catch (IOException)
				{
					return false;
				}
			}, 15000);
			_shell.LogOut();

			MccLoginProvider restarted = NewProvider(kept, true);
			Assert.Equal("123456", restarted.UsersLoggedIn()[0].UserName);

			restarted = NewProvider(notKept, false);
			Assert.Empty(restarted.UsersLoggedIn());
			// Started before the M16 gave the unit's id: the logout waits for it, goes as soon as
			// the M16 answers the program's poll, and the next driver's login stays.
			M16Modem m16 = (M16Modem)ServicesList.Instance["M16"];
			FieldInfo unitId = typeof(M16Modem).GetField("_unitId", PRIVATE);
			object id = unitId.GetValue(m16);
			unitId.SetValue(m16, 0);
			int mark = _shell.ServerOutput.Length;
			_shell.Invoke(delegate { restarted.Run(); return null; });
			try
			{
				Thread.Sleep(1000);
				Assert.DoesNotContain("LOGOUT", ServerSince(mark));
				// The M16's answers to the program's poll, on the window's thread.
				unitId.SetValue(m16, id);
				MelbeMex.Transport.CE.Core.M16.MDTServerAddress answer = (MelbeMex.Transport.CE.Core.M16.MDTServerAddress)typeof(M16Modem).GetField("OnMDTServerAddress", PRIVATE).GetValue(m16);
				_shell.Invoke(delegate { answer(new IPEndPoint(IPAddress.Loopback, 5100)); return null; });
				ShellFixture.Wait(delegate { return ServerSince(mark).Contains("LOGOUT odometer 120345") && Handler.Status == LoginStatus.LoggedOut; }, 10000);
				Assert.Contains("driver 123456 fleet", ServerSince(mark));
				_shell.LogIn("123456", "1234");
				Thread.Sleep(3000);
				Assert.Equal("123456", ShellFixture.LoggedIn());
				Assert.Equal(1, Regex.Matches(ServerSince(mark), "LOGOUT odometer").Count);
			}
			finally
			{
				unitId.SetValue(m16, id);
				Detach(Handler, "OnMccLoginStatus", restarted, "OnMccLoginStatusChanged");
				Detach(Handler, "OnPredefinedFunction", restarted, "PredefinedFunctionStart");
				Detach(ServicesList.Instance["M16"], "OnM16LoginStateChanged", restarted, "OnM16LoginStateChanged");
				Detach(_shell.Process.Timer, "ResponseTimedOut", restarted, "Timer_ResponseTimedOut");
			}
			_shell.LogOut();
		}

		[Fact]
		public void DriverReportedByTheM16IsLoggedInWithoutTheScreenAndRemovedLogsOut()
		{
			WaitForShell();
			// The shipped start asks for the login on the initial screen, which attaches the
			// provider's screen handlers; the fixture's does not, so a logout of nobody does it.
			_shell.Invoke(delegate { ShellFixture.Logins.LogoutAllUsersAllProviders(); return null; });
			M16Modem m16 = (M16Modem)ServicesList.Instance["M16"];
			int mark = _shell.ServerOutput.Length;
			m16.LineReceived("LOGIN 222222 2222");
			ShellFixture.Wait(delegate { return "222222" == ShellFixture.LoggedIn(); }, 10000);
			Assert.Equal("About", _shell.CurrentScreen.Name);
			Assert.Contains("LOGIN driver 222222 pin 2222 terminal False", ServerSince(mark));

			mark = _shell.ServerOutput.Length;
			m16.LineReceived("REMOVED 222222");
			ShellFixture.Wait(delegate { return ShellFixture.LoggedIn() == null; }, 10000);
			Assert.Contains("LOGOUT odometer", ServerSince(mark));
			// The last driver, as login.dat keeps it for the "Logged off at" status text.
			ShellFixture.Wait(delegate { return Regex.IsMatch(ReadLoginDat(), @"^Sam Driver\|.+\|222222\r?$", RegexOptions.Multiline); }, 5000);
			ShellFixture.Wait(delegate { return "You have been logged out as you have logged into another vehicle".Equals(_shell.MessageText()); }, 5000);
			_shell.Press("Ok");
			ShellFixture.Wait(delegate { return _shell.CurrentScreen.Name == "About"; }, 5000);
		}

		[Fact]
		public void LoginWaitsForAGpsTimeAfterMinValidDateTimeWhenTimeSyncIsEnforced()
		{
			WaitForShell();
			// The shipped configuration has EnforceTimeSyncBeforeLogin false, read at Initialise
			// only: this test sets the provider's field.
			FieldInfo enforce = typeof(MccLoginProvider).GetField("_enforceTimeSyncBeforeLogin", PRIVATE);
			enforce.SetValue(Provider, true);
			try
			{
				// A receiver that lost its week count reports 1999, before MinValidDateTime.
				_shell.GpsFix(new DateTime(1999, 8, 22, 10, 15, 0), -37.7, 145.1);
				_shell.LogIn("123456", "1234", "Waiting for time synchronisation. Please try again once valid GPS time is acquired.");
				_shell.Press("Ok");
				_shell.GpsFix(DateTime.UtcNow, -37.7, 145.1);
				_shell.TypeOnKeypad("123456");
				_shell.TypeOnKeypad("1234");
				ShellFixture.Wait(delegate { return "123456" == ShellFixture.LoggedIn(); }, 10000);
				ShellFixture.Wait(delegate { return _shell.CurrentScreen.Name == "About"; }, 5000);
			}
			finally
			{
				enforce.SetValue(Provider, false);
			}
			_shell.LogOut();
		}

		#region Rules

		[Fact]
		public void CachedLoginNeedsTheSamePinWithinLoginCacheTimeoutDays()
		{
			WaitForShell();
			MccLoginProvider provider = NewProvider("no-such-login.dat", false);
			Type cachedType = typeof(MccLoginProvider).GetNestedType("CachedLogin", BindingFlags.NonPublic);
			IDictionary cache = (IDictionary)typeof(MccLoginProvider).GetField("_cachedLogins", PRIVATE).GetValue(provider);
			MethodInfo check = typeof(MccLoginProvider).GetMethod("CheckChacheForUser", PRIVATE);
			Func<int, string, bool> cachedAfter = delegate(int days, string pin)
			{
				object login = Activator.CreateInstance(cachedType);
				cachedType.GetField("UserName").SetValue(login, "123456");
				cachedType.GetField("Password").SetValue(login, "1234");
				cachedType.GetField("LoginTime").SetValue(login, DateTime.Now.AddDays(-days).AddMinutes(1));
				cache["123456"] = login;
				object processing = Activator.CreateInstance(cachedType);
				cachedType.GetField("UserName").SetValue(processing, "123456");
				cachedType.GetField("Password").SetValue(processing, pin);
				typeof(MccLoginProvider).GetField("_loginProcessing", PRIVATE).SetValue(provider, processing);
				return (bool)check.Invoke(provider, null);
			};

			Assert.True(cachedAfter(0, "1234"));
			Assert.True(cachedAfter(7, "1234"));
			Assert.False(cachedAfter(8, "1234"));
			Assert.False(cachedAfter(0, "9999"));
		}

		/// <summary>
		/// A Mcc service of its own with a LogisticsDataHandler (keep-alives 10 minutes apart).
		/// </summary>
		private static InterfaceCommsService NewMccService(ConfigurationSection section, out LogisticsDataHandler handler)
		{
			ConfigurationSection handlerSection = new ConfigurationSection("LogisticsDataHandler");
			handlerSection.GetStrings()["KeepAliveMilliSeconds"] = "600000";
			InterfaceCommsService service = new InterfaceCommsService();
			service.Initialise("Mcc", section);
			handler = new LogisticsDataHandler();
			handler.Initialise("LogisticsDataHandler", handlerSection);
			service.AddProvider(handler);
			return service;
		}

		[Fact]
		public void AckOfALoginAwaitsItsResponseAndSplitPacketsAreDoneWithTheirLastPart()
		{
			WaitForShell();
			// A handler of its own, in a Mcc service that is not started (what it sends stays queued).
			LogisticsDataHandler handler;
			using (NewMccService(new ConfigurationSection("Mcc"), out handler))
			{
				AcksAndRetries(handler);
			}
		}

		[Fact]
		public void LoggedInAnswerNeverLeavesTheLoginDataEmpty()
		{
			WaitForShell();
			// A handler of its own, in a Mcc service that is not started, answered as the MCC answers
			// while another thread (the login being completed) reads its login data.
			LogisticsDataHandler handler;
			using (NewMccService(new ConfigurationSection("Mcc"), out handler))
			{
				SendLoginResponseSegment response = new SendLoginResponseSegment();
				response.FirmwareVersion = new VersionInfo(0, 0);
				response.NecVersion = new VersionInfo(0, 0);
				response.ShellConfigVersion = new VersionInfo(0, 0);
				response.LoginResult = SendLoginResponseSegment.ELoginResult.LoggedIn;
				response.DriverId = 123456;
				response.DriverName = "Sam Driver";
				response.WebServiceUrl = "user:password@http://127.0.0.1/ws";
				DeviceLayer device = new DeviceLayer();
				device.Type = (int)Commands.DeviceLayerTypes.MccDeviceLayer;
				device.StandardDeviceFlag = true;
				device.Segments.Add(response);
				byte[] answer = device.GetBytes();
				handler.ParseDataPacket(answer);

				bool done = false;
				int emptied = 0;
				Thread reader = new Thread(delegate()
				{
					while (!Volatile.Read(ref done))
					{
						if (handler.LoginData == null)
						{
							emptied++;
						}
					}
				});
				reader.Start();
				for (int i = 0; i < 300; i++)
				{
					handler.ParseDataPacket(answer);
				}
				Volatile.Write(ref done, true);
				reader.Join();
				Assert.Equal(0, emptied);
			}
		}

		private static void AcksAndRetries(LogisticsDataHandler handler)
		{
			Assert.False(handler.AcknowledgeReceived(Packet(new LoginSegment())));
			Assert.Equal(MccDataHandlerLoginStatus.LoginPacketLatched, handler.AwaitingLoginResponse);
			Assert.False(handler.AcknowledgeReceived(Packet(new KeepAliveSegment())));
			Assert.True(handler.AcknowledgeReceived(Packet(new MessageSendSegment())));

			byte[] bytes = Packet(new MessageSendSegment()).Payload;
			Assert.False(handler.AcknowledgeReceived(new MccLayer(bytes, 1, 2)));
			Assert.True(handler.AcknowledgeReceived(new MccLayer(bytes, 2, 2)));

			// Not acked: a login (no cached one in progress) reports no connection and is not sent
			// again; other traffic is, keep-alives are not.
			Assert.False(handler.PayloadRetryFail(Packet(new LoginSegment())));
			Assert.Equal(MccDataHandlerLoginStatus.NotInProgress, handler.AwaitingLoginResponse);
			Assert.True(handler.PayloadRetryFail(Packet(new MessageSendSegment())));
			Assert.False(handler.PayloadRetryFail(Packet(new KeepAliveSegment())));
		}

		/// <summary>
		/// A packet as LogisticsDataHandler builds it: the logistics header, then the segment.
		/// </summary>
		private static MccLayer Packet(SegmentLayer segment)
		{
			DeviceLayer device = new DeviceLayer();
			device.Type = (int)Commands.DeviceLayerTypes.MobileDeviceLayer;
			device.UnitId = 3456;
			device.StandardDeviceFlag = true;
			device.Segments.Add(new LogisticsHeaderSegment());
			device.Segments.Add(segment);
			return new MccLayer(device.GetBytes(), 1, 1);
		}

		/// <summary>
		/// The Mcc section of a service of its own, for the MCC at the listener's port.
		/// </summary>
		private static ConfigurationSection MccSection(TcpListener listener, string ackTimeout)
		{
			ConfigurationSection section = new ConfigurationSection("Mcc");
			section.GetStrings()["Port"] = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
			section.GetStrings()["AckTimeout"] = ackTimeout;
			section.GetStrings()["MaxPacketSize"] = "400";
			return section;
		}

		[Fact]
		public void MccServiceSendsAPacketQueuedBeforeItConnectedOnceItConnects()
		{
			WaitForShell();
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			LogisticsDataHandler handler;
			InterfaceCommsService service = NewMccService(MccSection(listener, "10000"), out handler);
			try
			{
				// A login made before the link is up, as the MccTraffic example's at its start, goes
				// once connected, after the asset report (sent first, as keep-alives are), well within
				// the ack timeout.
				handler.Login("123456", "1234", 0, true);
				service.Run();
				using (TcpClient client = listener.AcceptTcpClient())
				{
					NetworkStream stream = client.GetStream();
					stream.ReadTimeout = 5000;
					byte[] frame = ReadFrame(stream);
					Assert.Equal((int)Commands.LogisticsSegmentTypes.Asset5080, SegmentType(frame));
					Ack(stream, frame);
					Assert.Equal((int)Commands.LogisticsSegmentTypes.Login, SegmentType(ReadFrame(stream)));
				}
			}
			finally
			{
				service.Dispose();
				listener.Stop();
			}
		}

		[Fact]
		public void MccServiceResendsAPacketNotAckedAsTheHandlerSaysAndSendsASplitPacketPartByPart()
		{
			WaitForShell();
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			LogisticsDataHandler handler;
			InterfaceCommsService service = NewMccService(MccSection(listener, "500"), out handler);
			try
			{
				service.Run();
				listener.Server.ReceiveTimeout = 10000;
				using (TcpClient client = listener.AcceptTcpClient())
				{
					NetworkStream stream = client.GetStream();
					stream.ReadTimeout = 10000;

					// The asset report on connecting, not acked: dropped, never sent again.
					byte[] frame = ReadFrame(stream);
					Assert.Equal((int)Commands.LogisticsSegmentTypes.Asset5080, SegmentType(frame));
					Thread.Sleep(1500);

					// A message not acked comes again after AckTimeout, until acked.
					handler.SendMessage("hello");
					frame = ReadFrame(stream);
					Assert.Equal((int)Commands.LogisticsSegmentTypes.MessageSend, SegmentType(frame));
					byte[] again = ReadFrame(stream);
					Assert.Equal(frame, again);
					Ack(stream, again);

					// A message longer than MaxPacketSize goes in numbered parts, each after the
					// ack of the one before.
					string text = new string('x', 1000);
					handler.SendMessage(text);
					MemoryStream joined = new MemoryStream();
					for (int part = 1; part <= 3; part++)
					{
						frame = ReadFrame(stream);
						Assert.Equal((byte)'D', frame[0]);
						Assert.Equal(part, frame[1]);
						Assert.Equal(3, frame[2]);
						joined.Write(frame, 3, frame.Length - 3);
						Ack(stream, frame);
					}
					DeviceLayer device = new DeviceLayer();
					device.Decode(joined.ToArray());
					Assert.Equal(text, new MessageSendSegment(device.Segments[1]).Message);
				}
			}
			finally
			{
				service.Dispose();
				listener.Stop();
			}
		}

		/// <summary>
		/// One frame of InterfaceCommsService's framing, without its length: kind, number, total,
		/// payload.
		/// </summary>
		private static byte[] ReadFrame(NetworkStream stream)
		{
			byte[] header = ReadExactly(stream, 4);
			int length = (header[0] << 24) | (header[1] << 16) | (header[2] << 8) | header[3];
			return ReadExactly(stream, length);
		}

		private static byte[] ReadExactly(NetworkStream stream, int count)
		{
			byte[] buffer = new byte[count];
			int read = 0;
			while (read < count)
			{
				int n = stream.Read(buffer, read, count - read);
				Assert.True(n > 0, "connection closed");
				read += n;
			}
			return buffer;
		}

		private static void Ack(NetworkStream stream, byte[] frame)
		{
			byte[] ack = new byte[] { 0, 0, 0, 3, (byte)'A', frame[1], frame[2] };
			stream.Write(ack, 0, ack.Length);
		}

		private static int SegmentType(byte[] frame)
		{
			byte[] payload = new byte[frame.Length - 3];
			Array.Copy(frame, 3, payload, 0, payload.Length);
			DeviceLayer device = new DeviceLayer();
			device.Decode(payload);
			return device.Segments[device.Segments.Count - 1].Type;
		}

		#endregion
	}
}
