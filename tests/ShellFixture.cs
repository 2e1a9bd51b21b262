using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

using Screen = MelbeMex.Transport.CE.Gui.Screen;

using MelbeMex.Stubs.Devices;
using MelbeMex.Sys.Services;
using MelbeMex.Transport.CE.API;
using MelbeMex.Transport.CE.Core.Security;
using MelbeMex.Transport.CE.Gui;
using MelbeMex.Transport.CE.Gui.Controls;
using MelbeMex.Transport.GenericProtocol.Logistics.Lists;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MelbeMex.Transport.CE.Tests
{
	/// <summary>
	/// Starts the MCC stand-in (on the Mcc service's port, with --protocol2 for that data handler),
	/// then the program once, as Program.Main does, on a window thread of its own, with the
	/// TransportShell.config beside it changed in three places: the initial screen asks for no login,
	/// the command menu item touches a marker file, and the screen dims after 10 s untouched.
	/// </summary>
	public class ShellFixture : IDisposable
	{
		public static readonly string BaseDirectory = AppDomain.CurrentDomain.BaseDirectory;
		public readonly string CommandMarker = Path.Combine(BaseDirectory, "command-ran.txt");

		public Form Form;
		public WinCEProcess Process;
		public System.Diagnostics.Process Server;
		private readonly System.Text.StringBuilder _serverOutput = new System.Text.StringBuilder();

		public ShellFixture()
		{
			// The tests and the stand-in's output reader hold pool threads for long: more are kept
			// ready, so the program's timers fire on time, as they do when it runs alone.
			ThreadPool.SetMinThreads(16, 16);
			File.Delete(Path.Combine(BaseDirectory, "log.txt"));
			File.Delete(CommandMarker);
			File.Delete(Path.Combine(BaseDirectory, "login.dat"));
			File.Delete(Path.Combine(BaseDirectory, "list.dat"));
			string configFile = Path.Combine(BaseDirectory, "TransportShell.config");
			XmlDocument config = new XmlDocument();
			config.Load(configFile);
			XmlNode login = config.SelectSingleNode("//Section[@Name='About']/Item[@Key='Login']");
			if (login != null)
			{
				login.ParentNode.RemoveChild(login);
			}
			config.SelectSingleNode("//Section[@Name='Terminal']/Item[@Key='FileName']").Attributes["Value"].Value = "/bin/touch";
			config.SelectSingleNode("//Section[@Name='Terminal']/Item[@Key='Arguments']").Attributes["Value"].Value = CommandMarker;
			config.SelectSingleNode("//Section[@Name='Consts']/Item[@Key='DimScreenAfterSeconds']").Attributes["Value"].Value = "10";
			config.Save(configFile);
			// The stand-in on the Mcc service's port, speaking the protocol of its data handler.
			string port = config.SelectSingleNode("//Section[@Name='Mcc']/Item[@Key='Port']").Attributes["Value"].Value;
			StartServer(config.SelectSingleNode("//Section[@Name='LogisticsDataHandlerProtocol2']") == null ? port : port + " --protocol2");

			Thread window = new Thread(delegate() { MelbeMex.Transport.CE.Shell.Program.Main(); });
			window.SetApartmentState(ApartmentState.STA);
			window.IsBackground = true;
			window.Start();
			Wait(delegate { return Application.OpenForms.Count > 0 && Application.OpenForms[0].IsHandleCreated; }, 30000);
			Form = Application.OpenForms[0];
			Process = (WinCEProcess)Invoke(delegate { return Form.Controls[0]; });
			Wait(delegate { return ReadLog().Contains("connected to the MCC at") && CurrentScreen != null; }, 30000);
			StartLog = ReadLog();
		}

		/// <summary>
		/// The log as it stood once the program had started and reached the MCC, before any test.
		/// </summary>
		public readonly string StartLog;

		private void StartServer(string arguments)
		{
			string server = Path.GetFullPath(Path.Combine(BaseDirectory, "../../../../stubs/MccServer/bin/Debug/net48/MelbeMex.Stubs.MccServer.exe"));
			System.Diagnostics.ProcessStartInfo start = new System.Diagnostics.ProcessStartInfo("mono", "\"" + server + "\" " + arguments);
			start.WorkingDirectory = Path.GetDirectoryName(server);
			start.UseShellExecute = false;
			start.RedirectStandardInput = true;
			start.RedirectStandardOutput = true;
			Server = System.Diagnostics.Process.Start(start);
			Server.OutputDataReceived += delegate(object sender, System.Diagnostics.DataReceivedEventArgs e)
			{
				lock (_serverOutput)
				{
					_serverOutput.AppendLine(e.Data);
				}
			};
			Server.BeginOutputReadLine();
			Wait(delegate { return ServerOutput.Contains("Commands"); }, 20000);
		}

		/// <summary>
		/// What the MCC stand-in has printed so far.
		/// </summary>
		public string ServerOutput
		{
			get { lock (_serverOutput) { return _serverOutput.ToString(); } }
		}

		public void ServerCommand(string command)
		{
			Server.StandardInput.WriteLine(command);
			Server.StandardInput.Flush();
		}

		public object Invoke(Func<object> call)
		{
			return Form.Invoke(call);
		}

		public static void Wait(Func<bool> condition, int timeoutMilliseconds)
		{
			DateTime end = DateTime.UtcNow.AddMilliseconds(timeoutMilliseconds);
			while (!condition())
			{
				Assert.True(DateTime.UtcNow < end, "timed out waiting");
				Thread.Sleep(100);
			}
		}

		public static string ReadLog()
		{
			using (FileStream stream = new FileStream(Path.Combine(BaseDirectory, "log.txt"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				return new StreamReader(stream).ReadToEnd();
			}
		}

		/// <summary>
		/// A $GPRMC sentence for a valid fix at a UTC time and a place in decimal degrees, handed to
		/// the GPS stand-in as its port would; returns once the window's thread has handled it.
		/// </summary>
		public void GpsFix(DateTime utc, double latitude, double longitude)
		{
			GpsReceiver gps = (GpsReceiver)ServicesList.Instance["GPS"];
			gps.LineReceived(string.Format(CultureInfo.InvariantCulture, "$GPRMC,{0:HHmmss},A,{1},{2},{3},{4},30.0,90.0,{0:ddMMyy},,*00",
				utc, Nmea(latitude, 2), latitude < 0 ? "S" : "N", Nmea(longitude, 3), longitude < 0 ? "W" : "E"));
			Invoke(delegate { return null; });
		}

		private static string Nmea(double degrees, int width)
		{
			double value = Math.Abs(degrees);
			double whole = Math.Floor(value);
			return ((int)whole).ToString(new string('0', width)) + ((value - whole) * 60).ToString("00.0000", CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// The first visible control of type T under parent that matches (any if match is null).
		/// </summary>
		public static T Find<T>(Control parent, Func<T, bool> match) where T : Control
		{
			foreach (Control child in parent.Controls)
			{
				if (child is T && child.Visible && (match == null || match((T)child)))
				{
					return (T)child;
				}
				T found = Find<T>(child, match);
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}

		/// <summary>
		/// Taps the visible button showing text, on the window's thread.
		/// </summary>
		public void Press(string text)
		{
			Invoke(delegate
			{
				PictureButton button = Find<PictureButton>(Process, delegate(PictureButton b) { return text.Equals(b.TextObject); });
				Assert.True(button != null, "no button " + text);
				button.Press();
				return null;
			});
		}

		public Screen CurrentScreen
		{
			get { return (Screen)Invoke(delegate { return Find<Screen>(Process, null); }); }
		}

		public void WaitForServer(string text)
		{
			Wait(delegate { return ServerOutput.Contains(text); }, 15000);
		}

		#region The driver's login

		public static LoginService Logins
		{
			get { return (LoginService)ServicesList.Instance["LoginService"]; }
		}

		/// <summary>
		/// The driver MccLoginProvider has logged in (null: nobody).
		/// </summary>
		public static string LoggedIn()
		{
			IUser[] users = Logins.UsersLoggedIn("MccLoginProvider");
			return users.Length == 0 ? null : users[0].UserName;
		}

		/// <summary>
		/// Taps the keypad's buttons for each digit, then Ok.
		/// </summary>
		public void TypeOnKeypad(string digits)
		{
			Invoke(delegate
			{
				StringNumberPanel keypad = Find<StringNumberPanel>(Process, null);
				Assert.True(keypad != null, "no keypad");
				foreach (char digit in digits + "!")
				{
					string text = digit == '!' ? "Ok" : digit.ToString();
					PictureButton button = Find<PictureButton>(keypad, delegate(PictureButton b) { return text.Equals(b.TextObject); });
					Assert.True(button != null, "no key " + text);
					button.Press();
				}
				return null;
			});
		}

		/// <summary>
		/// The text of the message on show (null when another screen shows).
		/// </summary>
		public string MessageText()
		{
			MessageScreen message = CurrentScreen as MessageScreen;
			if (message == null)
			{
				return null;
			}
			TextCell text = (TextCell)typeof(MessageScreen).GetField("_messageText", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(message);
			return text.Text;
		}

		/// <summary>
		/// A driver logs in on the keypad (the disclaimer first when it is asked), back on the
		/// initial screen.
		/// </summary>
		public void LogIn(string driver, string pin)
		{
			LogIn(driver, pin, null);
			Wait(delegate { return CurrentScreen.Name == "About"; }, 5000);
		}

		/// <summary>
		/// A driver tries to log in on the keypad: logged in, or refused with the message given.
		/// </summary>
		public void LogIn(string driver, string pin, string refusal)
		{
			Wait(delegate { return CurrentScreen != null; }, 10000);
			Invoke(delegate { Logins.Login("MccLoginProvider", null, null); return null; });
			if (CurrentScreen.Name == "Disclaimer")
			{
				Press("I agree");
			}
			TypeOnKeypad(driver);
			TypeOnKeypad(pin);
			Wait(delegate { return refusal == null ? driver == LoggedIn() : refusal.Equals(MessageText()); }, 20000);
		}

		public void LogOut()
		{
			Invoke(delegate { Logins.LogoutAllUsersAllProviders(); return null; });
			Wait(delegate { return LoggedIn() == null; }, 15000);
		}

		#endregion

		public void Dispose()
		{
			Server.Kill();
			Form.BeginInvoke(new MethodInvoker(Form.Close));
		}
	}

	/// <summary>
	/// What a test's handlers raised, in order: as text to wait for, or as raised to take one by one.
	/// </summary>
	public class Events
	{
		private readonly List<object> _events = new List<object>();

		public void Add(string format, params object[] values)
		{
			Raised(string.Format(CultureInfo.InvariantCulture, format, values));
		}

		/// <summary>
		/// The values of one event (one value alone, several as an array).
		/// </summary>
		public void Raised(params object[] values)
		{
			lock (_events)
			{
				_events.Add(values.Length == 1 ? values[0] : values);
			}
		}

		public int Count
		{
			get { lock (_events) { return _events.Count; } }
		}

		public void Clear()
		{
			lock (_events)
			{
				_events.Clear();
			}
		}

		public void WaitFor(string text)
		{
			ShellFixture.Wait(delegate { lock (_events) { return _events.Contains(text); } }, 10000);
		}

		/// <summary>
		/// Waits for the next event and takes it.
		/// </summary>
		public T Next<T>()
		{
			ShellFixture.Wait(delegate { lock (_events) { return _events.Count > 0; } }, 10000);
			lock (_events)
			{
				object next = _events[0];
				_events.RemoveAt(0);
				return (T)next;
			}
		}
	}

	[CollectionDefinition("Shell")]
	public class ShellCollection : ICollectionFixture<ShellFixture>
	{
	}

	/// <summary>
	/// The jobs model, a part of the terminal the shell has not, as far as the Mcc data handlers
	/// read it: the vehicle usages list, the pickup and delivery questions lists (ids that tell
	/// them apart), every other list with the id 0v0.
	/// </summary>
	public class JobsModel : BaseModel, IJobsModel
	{
		private readonly List _usages = new List(ListTypes.VehicleUsages);
		private readonly List _pickupQuestions = new List(ListTypes.QuestionList);
		private readonly List _deliveryQuestions = new List(ListTypes.QuestionList);
		private readonly List _lists = new List();

		public JobsModel()
		{
			_usages.Id = new ListId(8, 3);
			_pickupQuestions.Id = new ListId(11, 1);
			_deliveryQuestions.Id = new ListId(13, 1);
			_lists.Id = new ListId(0, 0);
		}

		public event IJobsModelEvent OnDriverMessageReadChanged { add { } remove { } }
		public event IJobsModelEvent OnJobReadChanged { add { } remove { } }
		public ListId GetDriversEmailAddressListId(int driverId) { return null; }
		public IList VehicleUsages { get { return _usages; } }
		public IList DelayReasons { get { return _lists; } }
		public IList DeliveryQuestions { get { return _deliveryQuestions; } }
		public IList Divisions { get { return _lists; } }
		public IList DriverEmailAddressList { get { return _lists; } }
		public IList FleetEmailAddressList { get { return _lists; } }
		public IList FuelStations { get { return _lists; } }
		public IList JobTemplates { get { return _lists; } }
		public IList PalletTypes { get { return _lists; } }
		public IList PickupQuestions { get { return _pickupQuestions; } }
		public IList PredefinedMessages { get { return _lists; } }
		public IList RejectReasons { get { return _lists; } }
		public IList Trailers { get { return _lists; } }
		public bool UnreadJobs { get { return false; } }
		public bool UnreadMessages { get { return false; } }
		public string JobsScreenName { get { return null; } }
	}
}
