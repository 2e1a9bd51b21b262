using System;
using System.Drawing;
using System.IO;
using log4net;

using MelbeMex.Sys;
using MelbeMex.Sys.Config;
using MelbeMex.Sys.Services;
using MelbeMex.Transport.CE.API;
using MelbeMex.Transport.CE.Core;
using MelbeMex.Transport.CE.Core.Security;
using MelbeMex.Transport.CE.Gui.Controls;

namespace MelbeMex.Transport.CE.Gui
{
	/// <summary>
	/// Screen base: configuration, optional login before showing, reveal notification, and version
	/// details.
	/// </summary>
	public abstract class Screen : BaseControl, IInitialiseControl, IConfigureFromSection, IDisposable, IVersion
	{
		private static readonly ILog _log = LogManager.GetLogger(typeof(Screen));

		protected const int LENGTH_NODRAW = 100;
		protected const int DEFAULT_X_START = 20;

		protected IConfigSection _config;
		protected ScreenController _screenController;
		public static ScreenEvent OnRevealed;
		private bool _revealed;
		protected bool _isInitialised;
		private string _loginProvider;
		private LoginService _loginService;

		public delegate void ScreenEvent(Screen screen);

		protected int DEFAULT_Y_START
		{
			get
			{
				// 30 pixels on a 600-high screen, 24 on any other height.
				if (Consts.ScreenSize.Height == 600)
					return 30;
				return 24;
			}
		}

		public Screen()
		{
		}

		public virtual IScrollableControl ScrollableControl
		{
			get
			{
				return null;
			}
		}

		public virtual IExtraControl ExtraControl
		{
			get
			{
				return null;
			}
		}

		public bool IsInitialised
		{
			get { return _isInitialised; }
		}

		public bool IsRevealed
		{
			get { return _revealed; }
		}

		public string LoginProvider
		{
			get { return _loginProvider; }
		}

		public virtual void Configure(ScreenController screenController, IConfigSection config)
		{
			_screenController = screenController;
			_config = config;
			// The control's Name is taken from the config key.
			Name = config.Key;
		}

		public virtual void Initialise()
		{
			_isInitialised = true;
			// The "Login" setting is optional; when it is missing no login service is fetched and
			// IsLoginStarted always returns false.
			_loginProvider = _config["Login", (string)null];
			if (_loginProvider != null)
				_loginService = (LoginService)ServicesList.Instance["LoginService"];
		}

		protected override void OnResize(EventArgs e)
		{
			try
			{
				// Repaints the whole screen on resize, since the title and child layout depend on
				// its size.
				Invalidate();
			}
			catch
			{
			}
			finally
			{
				base.OnResize(e);
			}
		}

		/// <summary>
		/// Returns true only when it had to start a login because nobody is logged in with this
		/// provider; requires Initialise first.
		/// </summary>
		public bool IsLoginStarted()
		{
			if (_loginProvider != null)
			{
				IUser[] users = _loginService.UsersLoggedIn(_loginProvider);
				if (users.Length == 0)
				{
					_loginService.Login(_loginProvider, null, null);
					return true;
				}
			}
			return false;
		}

		public virtual void HideScreen()
		{
			_revealed = false;
		}

		public virtual void ShowScreen()
		{
			_revealed = true;
		}

		public void Reveal()
		{
			// Marshals onto the UI thread; OnRevealed fires only on the first reveal after being
			// hidden.
			UISafeInvoker.Instance.BeginInvokeIfRequired(new MethodCallInvoker(RevealScreen), null);
		}

		private void RevealScreen(object[] obj)
		{
			if (!_revealed)
			{
				_revealed = true;
				if (OnRevealed != null)
					OnRevealed(this);
			}
		}

		protected ShowTextReturn ShowText(Graphics gx, string sText, int x, int y, int iSize)
		{
			return ShowText(gx, sText, x, y, iSize, true, Consts.Fonts["Default"], Consts.Brushes["DefaultText", "White"], Width);
		}

		protected ShowTextReturn ShowText(Graphics gx, string sText, int x, int y, int iSize, bool bBold)
		{
			return ShowText(gx, sText, x, y, iSize, bBold, Consts.Fonts["Default"], Consts.Brushes["DefaultText", "White"], Width);
		}

		protected ShowTextReturn ShowText(Graphics gx, string sText, int x, int y, int iSize, bool bBold, Font sFont, Brush brush)
		{
			return ShowText(gx, sText, x, y, iSize, bBold, sFont, brush, Width);
		}

		protected ShowTextReturn ShowText(Graphics gx, string sText, int x, int y, int iSize, bool bBold, Font sFont, Brush brush, int x_max)
		{
			return GraphicsHelper.ShowText(gx, sText, x, y, iSize, bBold ? FontStyle.Bold : FontStyle.Regular, sFont, brush, x_max);
		}

		#region IVersion Members
		public string VersionNumber
		{
			get
			{
				return string.Format("{0}.{1}", MajorNumber, MinorNumber);
			}
		}

		public int MajorNumber
		{
			get
			{
				return this.GetType().Assembly.GetName().Version.Major;
			}
		}

		public int MinorNumber
		{
			get
			{
				return this.GetType().Assembly.GetName().Version.Minor;
			}
		}

		public DateTime Date
		{
			get
			{
				string filepath = this.GetType().Assembly.ManifestModule.FullyQualifiedName;
				FileInfo fileInfo = new FileInfo(filepath);
				return fileInfo.CreationTime;
			}
		}
		#endregion
	}
}
