using System.IO;
using System.Reflection;

using MelbeMex.Sys.Services;
using MelbeMex.Transport.CE.Core.Security;
using MelbeMex.Transport.CE.Gui;
using MelbeMex.Transport.CE.Gui.Controls;
using Xunit;

namespace MelbeMex.Transport.CE.Tests
{
	/// <summary>
	/// The driver login (J1) against the fixture's MCC stand-in, typed on the keypad as a driver would.
	/// </summary>
	[Collection("Shell")]
	public class LoginTests
	{
		private readonly ShellFixture _shell;

		public LoginTests(ShellFixture shell)
		{
			_shell = shell;
		}

		private static LoginService Logins
		{
			get { return (LoginService)ServicesList.Instance["LoginService"]; }
		}

		/// <summary>
		/// Taps the keypad's buttons for each digit, then Ok.
		/// </summary>
		private void TypeOnKeypad(string digits)
		{
			_shell.Invoke(delegate
			{
				StringNumberPanel keypad = ShellFixture.Find<StringNumberPanel>(_shell.Process, null);
				Assert.True(keypad != null, "no keypad");
				foreach (char digit in digits + "!")
				{
					string text = digit == '!' ? "Ok" : digit.ToString();
					PictureButton button = ShellFixture.Find<PictureButton>(keypad, delegate(PictureButton b) { return text.Equals(b.TextObject); });
					Assert.True(button != null, "no key " + text);
					button.Press();
				}
				return null;
			});
		}

		private string MessageText()
		{
			MessageScreen message = _shell.CurrentScreen as MessageScreen;
			if (message == null)
			{
				return null;
			}
			TextCell text = (TextCell)typeof(MessageScreen).GetField("_messageText", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(message);
			return text.Text;
		}

		[Fact]
		public void DriverLogsInOnTheKeypadAfterAWrongPin()
		{
			ShellFixture.Wait(delegate { return ShellFixture.ReadLog().Contains("connected to the MCC at"); }, 20000);
			ShellFixture.Wait(delegate { return _shell.CurrentScreen != null; }, 10000);

			// As a screen configured with Login = MccLoginProvider does when revealed with nobody
			// logged in (the "Login" menu item alone shows the screen without the provider behind it).
			_shell.Invoke(delegate { Logins.Login("MccLoginProvider", null, null); return null; });
			Assert.Equal("Disclaimer", _shell.CurrentScreen.Name);
			_shell.Press("I agree");

			TypeOnKeypad("123456");
			TypeOnKeypad("9999");
			ShellFixture.Wait(delegate { return "Login Failed: Invalid Pin".Equals(MessageText()); }, 10000);
			Assert.Contains("LOGIN driver 123456 pin 9999", _shell.ServerOutput);
			_shell.Press("Ok");

			TypeOnKeypad("123456");
			TypeOnKeypad("1234");
			ShellFixture.Wait(delegate { return Logins.UsersLoggedIn("MccLoginProvider").Length == 1; }, 10000);
			Assert.Equal("123456", Logins.UsersLoggedIn("MccLoginProvider")[0].UserName);
			Assert.Contains("LOGIN driver 123456 pin 1234", _shell.ServerOutput);
			Assert.Contains("-> LOGIN RESPONSE LoggedIn driver 123456", _shell.ServerOutput);
			ShellFixture.Wait(delegate { return _shell.CurrentScreen.Name == "About"; }, 5000);
			Assert.Contains("123456|1234|", File.ReadAllText(Path.Combine(ShellFixture.BaseDirectory, "login.dat")));

			// Logging out again leaves the shell as the other tests expect it: the disclaimer first.
			_shell.Invoke(delegate { Logins.LogoutAllUsersAllProviders(); return null; });
			ShellFixture.Wait(delegate { return Logins.UsersLoggedIn("MccLoginProvider").Length == 0; }, 10000);
		}
	}
}
