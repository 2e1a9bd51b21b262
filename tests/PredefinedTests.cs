using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

using ICSharpCode.SharpZipLib.Zip;

using MelbeMex.Stubs.Devices;
using MelbeMex.Sys.Config;
using MelbeMex.Sys.Services;
using MelbeMex.Transport.CE.API.Events;
using MelbeMex.Transport.CE.Core;
using MelbeMex.Transport.CE.Core.Security;
using MelbeMex.Transport.CE.Gui;
using MelbeMex.Transport.CE.Gui.Controls;
using MelbeMex.Transport.GenericProtocol.Logistics.PreDefinedFunction;
using Xunit;

namespace MelbeMex.Transport.CE.Tests
{
	/// <summary>
	/// Predefined functions the MCC stand-in starts (J15), the NEC co-processor's power and screen
	/// events (J20) and dim/wake (J19). Calls into coredll/GpioLib are read back from the native
	/// stand-in's native-calls.txt. Hardware-specific paths switch Utility's hardware type for the
	/// length of one test (the fixture runs as NEC).
	/// </summary>
	[Collection("Shell")]
	public class PredefinedTests
	{
		private readonly ShellFixture _shell;

		public PredefinedTests(ShellFixture shell)
		{
			_shell = shell;
			// Each test starts only once the log shows the link to the MCC, waiting up to 20 s, so
			// the commands it sends have a connection to travel over.
			ShellFixture.Wait(delegate { return ShellFixture.ReadLog().Contains("connected to the MCC at"); }, 20000);
		}

		#region Helpers

		private static string NativeCallsFile
		{
			get { return Path.Combine(Environment.CurrentDirectory, "native-calls.txt"); }
		}

		/// <summary>
		/// Returns what was appended after a mark taken with NativeCallsLength. A missing file
		/// reads as empty. Math.Min keeps Substring in range if the file is shorter than the mark.
		/// The mark is a byte length used as a character index; the two agree for ASCII text.
		/// </summary>
		private static string NativeCallsSince(long length)
		{
			if (!File.Exists(NativeCallsFile))
			{
				return "";
			}
			string text = File.ReadAllText(NativeCallsFile);
			return text.Substring((int)Math.Min(length, text.Length));
		}

		private static long NativeCallsLength()
		{
			// A file not yet written counts as 0, so its whole content is read later as new.
			return File.Exists(NativeCallsFile) ? new FileInfo(NativeCallsFile).Length : 0;
		}

		private static int Count(string text, string part)
		{
			// Escaped so that parentheses and commas in a recorded call are matched literally.
			// Matches do not overlap.
			return Regex.Matches(text, Regex.Escape(part)).Count;
		}

		/// <summary>
		/// Sends "predef ..." and returns the bytes of the next result of that function the stand-in
		/// saves.
		/// </summary>
		private byte[] Predef(string command, string function)
		{
			return Predef(command, function, 1)[0];
		}

		/// <summary>
		/// Sends "predef ..." and returns the bytes of the next count results of that function.
		/// </summary>
		private byte[][] Predef(string command, string function, int count)
		{
			// "." does not match "\n" but does match "\r", so a matched line can end in "\r". It
			// is trimmed below.
			Regex result = new Regex("PREDEF RESULT " + function + " .*");
			// Results already in the output are counted first, so only results after this command
			// are taken. The "Shell" collection runs its tests one at a time, so no other test
			// adds results in between.
			int before = result.Matches(_shell.ServerOutput).Count;
			_shell.ServerCommand("predef " + command);
			ShellFixture.Wait(delegate { return result.Matches(_shell.ServerOutput).Count >= before + count; }, 15000);
			MatchCollection lines = result.Matches(_shell.ServerOutput);
			byte[][] results = new byte[count][];
			for (int i = 0; i < count; i++)
			{
				string line = lines[before + i].Value.TrimEnd('\r');
				// The saved result's path is the last space-separated word of the line, so it must
				// contain no space.
				results[i] = File.ReadAllBytes(line.Substring(line.LastIndexOf(' ') + 1));
			}
			return results;
		}

		/// <summary>
		/// The one entry of a zip: its name and text (UTF-8, a byte-order mark kept).
		/// </summary>
		private static string Unzip(byte[] zip, out string name)
		{
			using (ZipInputStream input = new ZipInputStream(new MemoryStream(zip)))
			{
				ZipEntry entry = input.GetNextEntry();
				name = entry.Name;
				MemoryStream content = new MemoryStream();
				input.CopyTo(content);
				// Exactly one entry: a second one fails the test.
				Assert.Null(input.GetNextEntry());
				// Encoding.UTF8.GetString keeps a byte-order mark as U+FEFF, so the text compares
				// character for character with RawLog.
				return Encoding.UTF8.GetString(content.ToArray());
			}
		}

		/// <summary>
		/// log.txt as written (a byte-order mark kept, as in what the terminal sends).
		/// </summary>
		private static string RawLog()
		{
			// FileShare.ReadWrite lets the file open while the program still holds log.txt open
			// for writing.
			using (FileStream stream = new FileStream(Path.Combine(ShellFixture.BaseDirectory, "log.txt"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				MemoryStream content = new MemoryStream();
				stream.CopyTo(content);
				return Encoding.UTF8.GetString(content.ToArray());
			}
		}

		private static void SetStatic(Type type, string field, object value)
		{
			// GetField returns null for an unknown name, so a renamed field fails here with a
			// NullReferenceException.
			type.GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, value);
		}

		private static object GetStatic(Type type, string field)
		{
			return type.GetField(field, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
		}

		private static void SetHardware(Utility.HardwareTypes hardware)
		{
			// The settings are read once, on first use; read them before the value is changed.
			if (Utility.HardwareType != hardware)
			{
				SetStatic(typeof(Utility), "_hardwareType", hardware);
			}
		}

		private static void NecLine(string line)
		{
			NecLink nec = (NecLink)ServicesList.Instance["NEC"];
			// One connection per line, closed after the write. The NEC link reads
			// newline-terminated ASCII.
			using (TcpClient client = new TcpClient("127.0.0.1", nec.Port))
			{
				byte[] bytes = Encoding.ASCII.GetBytes(line + "\n");
				client.GetStream().Write(bytes, 0, bytes.Length);
			}
		}

		private static string LoginCache()
		{
			string path = Path.Combine(ShellFixture.BaseDirectory, "login.dat");
			return File.Exists(path) ? File.ReadAllText(path) : "";
		}

		private DimScreenControl DimControl()
		{
			return (DimScreenControl)_shell.Invoke(delegate
			{
				// Only direct children of the process control are searched. Null if there is no
				// DimScreenControl.
				foreach (Control control in _shell.Process.Controls)
				{
					if (control is DimScreenControl)
					{
						return control;
					}
				}
				return null;
			});
		}

		private void Tap(Control control)
		{
			_shell.Invoke(delegate
			{
				// OnMouseDown is protected, so it is called through reflection on the UI thread.
				// This runs the control's MouseDown handlers as a tap at (10, 10) would.
				typeof(Control).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance)
					.Invoke(control, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 10, 10, 0) });
				return null;
			});
		}

		#endregion

		#region Jobs

		[Fact]
		public void SendConfigFileSendsTheConfigurationZipped()
		{
			string name;
			string text = Unzip(Predef("sendconfig", "SendConfigFile"), out name);

			Assert.Equal("TransportShell.config", name);
			Assert.Equal(Encoding.UTF8.GetString(File.ReadAllBytes(Path.Combine(ShellFixture.BaseDirectory, "TransportShell.config"))), text);
			Assert.False(File.Exists(Path.Combine(ShellFixture.BaseDirectory, "config.zip")));
		}

		[Fact]
		public void SendLogFileSendsTheWholeLogZipped()
		{
			// A request with too short parameters is answered empty and does not fail the next one.
			Regex empty = new Regex("PREDEF RESULT SendLogFile complete True 0 bytes");
			int before = empty.Matches(_shell.ServerOutput).Count;
			_shell.Invoke(delegate
			{
				// Called directly with a one-byte parameter array, shorter than what the "predef"
				// command sends.
				typeof(WinCEProcess).GetMethod("PredefinedFunctionStart", BindingFlags.NonPublic | BindingFlags.Instance)
					.Invoke(_shell.Process, new object[] { PredefinedFunction.SendLogFile, true, new byte[1] });
				return null;
			});
			ShellFixture.Wait(delegate { return empty.Matches(_shell.ServerOutput).Count > before; }, 15000);

			string name;
			string text = Unzip(Predef("sendlog 0", "SendLogFile"), out name);

			Assert.Equal("log.txt", name);
			// xunit's StartsWith takes the expected start first. The log must start with the
			// zipped text, because the log may have grown since it was zipped.
			Assert.StartsWith(text, RawLog());
			Assert.Contains("connected to the MCC at", text);
			Assert.False(File.Exists(Path.Combine(ShellFixture.BaseDirectory, "log_copy.txt")));
			Assert.False(File.Exists(Path.Combine(ShellFixture.BaseDirectory, "log.zip")));
		}

		[Fact]
		public void SendDataUsageLogSendsThePacketSizes()
		{
			string name;
			string text = Unzip(Predef("sendusage 0", "SendDataUsageLogFile"), out name);

			Assert.Equal("DataUsageLog.txt", name);
			Assert.Matches(@"Sent \d+ bytes", text);
			Assert.Matches(@"Received \d+ bytes", text);
			// Packet sizes go to DataUsageLog.txt only, never into log.txt.
			Assert.DoesNotContain("Sent ", ShellFixture.ReadLog());
		}

		[Fact]
		public void RunScriptCopiesAFileAndAnswersOne()
		{
			string source = Path.Combine(ShellFixture.BaseDirectory, "script-source.txt");
			string destination = Path.Combine(ShellFixture.BaseDirectory, "script-copy.txt");
			File.WriteAllText(source, "copied by a script");
			File.Delete(destination);
			string script = Path.Combine(ShellFixture.BaseDirectory, "copy-script.xml");
			File.WriteAllText(script, "<Script><Copy Source=\"script-source.txt\" Destination=\"script-copy.txt\"/></Script>");

			Assert.Equal(new byte[] { 1 }, Predef("runscript " + script, "RunScript"));
			Assert.Equal("copied by a script", File.ReadAllText(destination));
		}

		[Fact]
		public void RetrieveFileSendsAFileWithinTheLimitZipped()
		{
			string path = Path.Combine(ShellFixture.BaseDirectory, "retrieve-me.txt");
			File.WriteAllText(path, "0123456789");

			string name;
			string text = Unzip(Predef("retrieve " + path + " 100", "RetrieveFile"), out name);

			Assert.Equal("retrieve-me.txt", name);
			Assert.Equal("0123456789", text);
			Assert.False(File.Exists(Path.Combine(Environment.CurrentDirectory, "retrieve.zip")));
		}

		[Fact]
		public void RebootRunsTheConfiguredCommandOrPingsTheNec()
		{
			string marker = Path.Combine(ShellFixture.BaseDirectory, "reboot-ran.txt");
			File.Delete(marker);
			// These statics outlive the test in the shared fixture. They are saved here and
			// restored in finally.
			object command = GetStatic(typeof(Consts), "_rebootCommand");
			object arguments = GetStatic(typeof(Consts), "_rebootArgs");
			try
			{
				// /bin/touch stands in for the reboot command; the marker file proves it was
				// started.
				SetStatic(typeof(Consts), "_rebootCommand", "/bin/touch");
				SetStatic(typeof(Consts), "_rebootArgs", marker);
				Assert.Equal(new byte[] { 1 }, Predef("reboot", "RebootWinCE"));
				ShellFixture.Wait(delegate { return File.Exists(marker); }, 5000);

				SetStatic(typeof(Consts), "_rebootViaNec", true);
				// Pings counted before the request, so only a new one satisfies the wait.
				int pings = Count(ShellFixture.ReadLog(), "NEC sent NEC_PRIVATE_COMMAND");
				Assert.Equal(new byte[] { 1 }, Predef("reboot", "RebootWinCE"));
				ShellFixture.Wait(delegate { return Count(ShellFixture.ReadLog(), "NEC sent NEC_PRIVATE_COMMAND") > pings; }, 5000);
				Assert.Contains("Dispatch Ack() NEC_PRIVATE_COMMAND PING_SLOS", ShellFixture.ReadLog());
			}
			finally
			{
				SetStatic(typeof(Consts), "_rebootViaNec", false);
				SetStatic(typeof(Consts), "_rebootCommand", command);
				SetStatic(typeof(Consts), "_rebootArgs", arguments);
			}
		}

		[Fact]
		public void ClearCachedLoginEmptiesTheLoginCache()
		{
			_shell.LogIn("123456", "1234");
			ShellFixture.Wait(delegate { return LoginCache().Contains("123456|1234|"); }, 10000);
			_shell.LogOut();

			Assert.Equal(new byte[] { 1 }, Predef("clearcache", "ClearCachedLogin"));
			ShellFixture.Wait(delegate { return !LoginCache().Contains("123456|1234|"); }, 10000);
		}

		[Fact]
		public void PowerOffLogsTheDriverOutThenSuspends()
		{
			_shell.LogIn("123456", "1234");
			int logouts = Count(_shell.ServerOutput, "LOGOUT odometer");
			long calls = NativeCallsLength();

			NecLine("POWER_OFF");

			ShellFixture.Wait(delegate { return ShellFixture.Logins.UsersLoggedIn("MccLoginProvider").Length == 0; }, 10000);
			ShellFixture.Wait(delegate { return Count(_shell.ServerOutput, "LOGOUT odometer") > logouts; }, 10000);
			ShellFixture.Wait(delegate { return NativeCallsSince(calls).Contains("SetSystemPowerState(null, 0x00200000, 0x00001000)"); }, 5000);
			Assert.True(_shell.Form.Visible);
		}

		[Fact]
		public void ScreenOffAndOnSetAndRestoreTheMarlinPins()
		{
			long calls = NativeCallsLength();
			try
			{
				SetHardware(Utility.HardwareTypes.Marlin);
				NecLine("SCREEN_OFF");
				ShellFixture.Wait(delegate { return NativeCallsSince(calls).Contains("SetPinLevel(82, 0)"); }, 5000);
				NecLine("SCREEN_ON");
				ShellFixture.Wait(delegate { return NativeCallsSince(calls).Contains("SetPinAltFn(82, 0, 0)"); }, 5000);
			}
			finally
			{
				SetHardware(Utility.HardwareTypes.NEC);
			}
			// Hardware is set back before this assertion. Whole-string equality also proves no
			// other native call came between the two events.
			Assert.Equal(
				"SetPinAltFn(68, -1, 1)\nSetPinDir(68, 1)\nSetPinLevel(68, 0)\n" +
				"SetPinAltFn(82, -1, 1)\nSetPinDir(82, 1)\nSetPinLevel(82, 0)\n" +
				"SetPinAltFn(68, 0, 0)\nSetPinAltFn(82, 0, 0)\n",
				NativeCallsSince(calls));
		}

		[Fact]
		public void ScreenEventsTouchNoPinsOnOtherHardware()
		{
			long calls = NativeCallsLength();
			NecLine("SCREEN_OFF");
			NecLine("SCREEN_ON");
			ShellFixture.Wait(delegate { return Count(ShellFixture.ReadLog(), "CE_PRIVATE_COMMAND SCREEN_ON") > 0; }, 5000);
			// The log line only shows SCREEN_ON arrived. The pause gives any late native call time
			// to be recorded before asserting there was none.
			System.Threading.Thread.Sleep(300);
			Assert.Equal("", NativeCallsSince(calls));
		}

		[Fact]
		public void ScreenDimsWhenNoControlIsUsedForTheSetTimeAndATapWakesIt()
		{
			IConfigSection section = ConfigurationSettings.Singleton.GetConfigSection("ScreenController");
			// The display address must be loopback for the UdpClient below to receive the packets.
			Assert.Equal("127.0.0.1", section["TD42DisplayAddress", ""]);
			using (UdpClient display = new UdpClient(new IPEndPoint(IPAddress.Loopback, section["TD42DisplayPort", 0])))
			{
				// Receive throws after 5 s instead of blocking the test run.
				display.Client.ReceiveTimeout = 5000;
				IPEndPoint from = null;
				DimScreenControl dim = DimControl();
				// Start from an undimmed screen whatever an earlier test left.
				_shell.Invoke(delegate { _shell.Process.HideDimScreen(); return null; });
				try
				{
					SetHardware(Utility.HardwareTypes.TD42);
					// A control used: the fixture's DimScreenAfterSeconds (10) counts from here.
					_shell.Press("About");
					// 8 s is short of the 10 s, so the screen must still be lit. The wait below
					// allows up to 10 s more.
					System.Threading.Thread.Sleep(8000);
					Assert.False((bool)_shell.Invoke(delegate { return dim.Visible; }));
					ShellFixture.Wait(delegate { return (bool)_shell.Invoke(delegate { return dim.Visible; }); }, 10000);
					// The display gets 2 when the screen dims and 3 when it wakes.
					Assert.Equal(new byte[] { 2 }, display.Receive(ref from));
					Assert.Equal(new System.Drawing.Rectangle(0, 0, 800, 480), (System.Drawing.Rectangle)_shell.Invoke(delegate { return dim.Bounds; }));
					// Child index 0 is the top of the Windows Forms z-order, so the dim control
					// covers every other control.
					Assert.Equal(0, (int)_shell.Invoke(delegate { return _shell.Process.Controls.GetChildIndex(dim); }));

					Tap(dim);
					Assert.False((bool)_shell.Invoke(delegate { return dim.Visible; }));
					Assert.Equal(new byte[] { 3 }, display.Receive(ref from));
				}
				finally
				{
					SetHardware(Utility.HardwareTypes.NEC);
					_shell.Invoke(delegate { _shell.Process.HideDimScreen(); return null; });
				}
			}
		}

		[Fact]
		public void AnAlertThatSwitchesTheScreenOnWakesItTellsTheNecAndStartsOnceAroundATask()
		{
			DimScreenControl dim = DimControl();
			// Dimmed first so that the wake can be seen.
			_shell.Invoke(delegate { _shell.Process.DimScreen(); return null; });
			int switches = Count(ShellFixture.ReadLog(), "Send switch screen on message to NEC");
			ScreenController controller = (ScreenController)typeof(WinCEProcess)
				.GetField("_screenController", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_shell.Process);
			Alert alert = new Alert(AlertPriority.High, "WakeTest", true);
			int started = 0;
			alert.AlertStarted += delegate { started++; };

			_shell.Invoke(delegate
			{
				typeof(ScreenController).GetMethod("AddAlert", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(controller, new object[] { alert });
				return null;
			});
			try
			{
				ShellFixture.Wait(delegate { return !(bool)_shell.Invoke(delegate { return dim.Visible; }); }, 5000);
				Assert.True(Count(ShellFixture.ReadLog(), "Send switch screen on message to NEC") > switches);
				Assert.Matches(@"NEC sent CommandRecord: [0-9A-F-]*-10-01", ShellFixture.ReadLog());

				// A task with a timeout replaced by a higher one without: the timeout stops neither,
				// and the alert still showing when the higher one finishes is not started again.
				Task timed = new Task(TaskPriority.Priority1, 300, "TimedTest", false);
				Task higher = new Task(TaskPriority.Priority0, Task.NO_TIMEOUT, "HigherTest", false);
				bool stopped = false;
				higher.TaskStopped += delegate { stopped = true; };
				MethodInfo created = typeof(ScreenController).GetMethod("NewTaskCreated", BindingFlags.NonPublic | BindingFlags.Instance);
				_shell.Invoke(delegate { created.Invoke(controller, new object[] { timed }); created.Invoke(controller, new object[] { higher }); return null; });
				// Well past the 300 given to the timed task, so its timeout has passed.
				System.Threading.Thread.Sleep(800);
				Assert.False(stopped);
				_shell.Invoke(delegate { higher.FinishTask(); return null; });
				// The alerts resume 1.5 s after the last task.
				System.Threading.Thread.Sleep(2000);
				// Started once, when added. It is not started again after the task.
				Assert.Equal(1, started);
			}
			finally
			{
				// Finished even on failure, so the alert does not stay queued for later tests.
				_shell.Invoke(delegate { alert.FinishAlert(); return null; });
			}
		}

		#endregion

		#region Rules

		[Fact]
		public void SendLogFileSendsOnlyTheLastBytesAskedFor()
		{
			string name;
			string text = Unzip(Predef("sendlog 300", "SendLogFile"), out name);

			// 300 characters for 300 bytes asked, as the log text is single-byte.
			Assert.Equal(300, text.Length);
			Assert.Contains(text, RawLog());
		}

		[Fact]
		public void SendDataUsageLogWithoutTheFileSendsAnEmptyResult()
		{
			string usage = Path.Combine(ShellFixture.BaseDirectory, "DataUsageLog.txt");
			string moved = usage + ".moved";
			// File.Move throws if the target exists, so a stale copy from an aborted run is
			// deleted first.
			File.Delete(moved);
			File.Move(usage, moved);
			try
			{
				Assert.Empty(Predef("sendusage 0", "SendDataUsageLogFile"));
			}
			finally
			{
				File.Move(moved, usage);
			}
		}

		[Fact]
		public void RetrieveFileOverTheLimitOrMissingSendsAnEmptyResult()
		{
			string path = Path.Combine(ShellFixture.BaseDirectory, "retrieve-limit.txt");
			File.WriteAllText(path, "0123456789");

			// The limit is inclusive: a 10-byte file is refused at 9 and sent at 10.
			Assert.Empty(Predef("retrieve " + path + " 9", "RetrieveFile"));
			Assert.Empty(Predef("retrieve " + path + ".missing 100", "RetrieveFile"));
			string name;
			Assert.Equal("0123456789", Unzip(Predef("retrieve " + path + " 10", "RetrieveFile"), out name));
		}

		[Fact]
		public void ABrokenScriptAnswersZero()
		{
			string script = Path.Combine(ShellFixture.BaseDirectory, "broken-script.xml");
			// The Script element is never closed, so the XML does not parse.
			File.WriteAllText(script, "<Script><Copy Source=\"a\" Destination=\"b\">");

			Assert.Equal(new byte[] { 0 }, Predef("runscript " + script, "RunScript"));
		}

		[Fact]
		public void AScriptWithAnUnknownCommandRunsNothingAndAnswersZero()
		{
			string marker = Path.Combine(ShellFixture.BaseDirectory, "script-ran.txt");
			File.Delete(marker);
			string script = Path.Combine(ShellFixture.BaseDirectory, "unknown-script.xml");
			// Run comes before the unknown Format, yet the marker must not appear. The whole
			// script is checked before any command runs.
			File.WriteAllText(script, "<Script><Run FileName=\"/bin/touch\" Arguments=\"" + marker + "\"/><Format Drive=\"C\"/></Script>");

			Assert.Equal(new byte[] { 0 }, Predef("runscript " + script, "RunScript"));
			Assert.False(File.Exists(marker));
		}

		[Fact]
		public void ARunCommandInAScriptStartsTheProgram()
		{
			string marker = Path.Combine(ShellFixture.BaseDirectory, "script-ran.txt");
			File.Delete(marker);
			string script = Path.Combine(ShellFixture.BaseDirectory, "run-script.xml");
			File.WriteAllText(script, "<Script><Run FileName=\"/bin/touch\" Arguments=\"" + marker + "\"/></Script>");

			Assert.Equal(new byte[] { 1 }, Predef("runscript " + script, "RunScript"));
			Assert.True(File.Exists(marker));
		}

		[Fact]
		public void RebootThatCannotRunAnswersOneThenZero()
		{
			object command = GetStatic(typeof(Consts), "_rebootCommand");
			try
			{
				SetStatic(typeof(Consts), "_rebootCommand", "/no/such/reboot");
				// Two answers: 1 at once, then 0 when the command could not be started.
				byte[][] results = Predef("reboot", "RebootWinCE", 2);
				Assert.Equal(new byte[] { 1 }, results[0]);
				Assert.Equal(new byte[] { 0 }, results[1]);
			}
			finally
			{
				SetStatic(typeof(Consts), "_rebootCommand", command);
			}
		}

		#endregion
	}
}
