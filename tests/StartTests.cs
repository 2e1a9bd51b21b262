using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

using MelbeMex.Transport.CE.Gui;
using MelbeMex.Transport.CE.Gui.Controls;
using Xunit;

namespace MelbeMex.Transport.CE.Tests
{
	/// <summary>
	/// The jobs of the start: the main window, the menu and the M16 poll, through the program as
	/// Program.Main joins it.
	/// </summary>
	[Collection("Shell")]
	public class StartTests
	{
		private readonly ShellFixture _shell;

		public StartTests(ShellFixture shell)
		{
			_shell = shell;
		}

		[Fact]
		public void StartShowsStatusBarMenuScrollButtonsAndInitialScreen()
		{
			ShellFixture.Wait(delegate { return _shell.CurrentScreen != null && _shell.CurrentScreen.Name == "About"; }, 10000);

			Assert.True((bool)_shell.Invoke(delegate
			{
				return ShellFixture.Find<MelbeMex.Transport.CE.Gui.StatusBar.StatusBar>(_shell.Process, null) != null
					&& ShellFixture.Find<Menu>(_shell.Process, null) != null
					&& ShellFixture.Find<ScrollButtons>(_shell.Process, null) != null;
			}));
			string log = _shell.StartLog;
			Assert.Contains("Loading screen About from config", log);
			// The asset report sent on connecting logs each assembly of the original product that
			// is not here (one assembly here) as an error; nothing else may be.
			Assert.DoesNotMatch(new Regex(" (ERROR|FATAL) (?!MelbeMex.Transport.CE.Gui.Security.LogisticsDataHandler - can't find assembly)"), log);
		}

		[Fact]
		public void StatusBarClockShowsTheGpsTimeInLocalTime()
		{
			ShellFixture.Wait(delegate { return _shell.CurrentScreen != null; }, 10000);
			// 10:15 UTC in June is 20:15 in the program's zone (AUS Eastern, with no time zone file).
			_shell.GpsFix(new System.DateTime(2026, 6, 13, 10, 15, 0), -37.7, 145.1);
			try
			{
				TextCell time = (TextCell)typeof(MelbeMex.Transport.CE.Gui.StatusBar.StatusBar).GetField("_timeCell", BindingFlags.NonPublic | BindingFlags.Instance)
					.GetValue(_shell.Invoke(delegate { return ShellFixture.Find<MelbeMex.Transport.CE.Gui.StatusBar.StatusBar>(_shell.Process, null); }));
				ShellFixture.Wait(delegate { return "20:15:00 13/06/26".Equals(_shell.Invoke(delegate { return time.Text; })); }, 5000);
			}
			finally
			{
				_shell.GpsFix(System.DateTime.UtcNow, -37.7, 145.1);
			}
		}

		[Fact]
		public void MenuRevealsScreensStartsCommandsAndReportsUnknownScreens()
		{
			ShellFixture.Wait(delegate { return _shell.CurrentScreen != null; }, 10000);

			_shell.Press("Disclaimer");
			Assert.Equal("Disclaimer", _shell.CurrentScreen.Name);
			_shell.Press("Cancel");
			Assert.Equal("About", _shell.CurrentScreen.Name);

			_shell.Press("Terminal");
			ShellFixture.Wait(delegate { return File.Exists(_shell.CommandMarker); }, 10000);

			_shell.Invoke(delegate { _shell.Process.RevealScreen("Map"); return null; });
			MessageScreen message = (MessageScreen)_shell.CurrentScreen;
			Assert.Equal("ShowMessage", message.Name);
			TextCell text = (TextCell)typeof(MessageScreen).GetField("_messageText", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(message);
			Assert.Equal("Can't find screen Map", text.Text);
			_shell.Press("Ok");
			Assert.Equal("About", _shell.CurrentScreen.Name);

			// Two more messages with the Ok button, each with a user menu of its own, the first
			// with an image: each shows its own image (or none) and its own menu.
			foreach (string item in new string[] { "First", "Second" })
			{
				bool showsImage = (bool)_shell.Invoke(delegate
				{
					SubMenu menu = new SubMenu("User", 6);
					menu.AddMenuItem(item, 1);
					message.SetMessage("Test", item, "User menu", item == "First" ? new System.Drawing.Bitmap(10, 10) : null, MessageScreenButtons.OK, MessageScreenMenu.UserDefined, menu);
					message.Reveal();
					object image = typeof(MessageScreen).GetField("_imageCell", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(message);
					return new List<object>(((IEnumerable)typeof(MessageScreen).GetField("_rows", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(message)).Cast<object>()).Contains(image);
				});
				Assert.Equal(item == "First", showsImage);
				_shell.Press(item);
				_shell.Press("Main");
				Assert.Equal("About", _shell.CurrentScreen.Name);
			}

			// A menu placed lower in the window shows its sub-menu inside itself; a menu and scroll
			// buttons disposed again follow no more reveals.
			object[] made = (object[])_shell.Invoke(delegate
			{
				ScreenController controller = (ScreenController)typeof(WinCEProcess).GetField("_screenController", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_shell.Process);
				Menu menu = new Menu(controller);
				menu.Bounds = new System.Drawing.Rectangle(0, 400, 800, 80);
				SubMenu below = new SubMenu("Below", -1);
				menu.AddSubMenu(below);
				ScrollButtons buttons = new ScrollButtons();
				buttons.Configure(controller, null);
				menu.Dispose();
				buttons.Dispose();
				return new object[] { below.Bounds, System.Array.Find(Screen.OnRevealed.GetInvocationList(), delegate(System.Delegate d) { return d.Target == menu || d.Target == buttons; }) };
			});
			Assert.Equal(new System.Drawing.Rectangle(0, 0, 800, 80), made[0]);
			Assert.Null(made[1]);
		}

		[Fact]
		public void M16IsPolledUntilItReportsItsIds()
		{
			ShellFixture.Wait(delegate { return ShellFixture.ReadLog().Contains("M16 request: tracking flags"); }, 10000);
			// The stand-in reports fleet 12 and unit 3456 half a second after the first poll, so
			// the polls after it are a minute apart, not 3 s.
			System.Threading.Thread.Sleep(7000);

			string log = ShellFixture.ReadLog();
			MatchCollection polls = Regex.Matches(log, @"^(\S+ \S+) .*M16 request: fleet and unit id", RegexOptions.Multiline);
			System.DateTime first = System.DateTime.Parse(polls[0].Groups[1].Value.Replace(',', '.'));
			double minutes = (System.DateTime.Now - first).TotalMinutes;
			Assert.True(polls.Count <= (int)minutes + 1, polls.Count + " polls in " + minutes + " minutes");
			foreach (string request in new string[] { "MDT server address", "listener", "revision", "comms", "satellite status", "tracking flags" })
			{
				Assert.Equal(polls.Count, Regex.Matches(log, "M16 request: " + request).Count);
			}
		}
	}
}
