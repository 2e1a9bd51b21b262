using System;
using System.Diagnostics;
using System.Drawing.Text;
using System.Windows.Forms;
using log4net;

namespace MelbeMex.Sys
{
	/// <summary>
	/// The few Windows CE API calls the shell makes, done with .NET means so that they also work
	/// under Mono: fonts go into a shared private font collection, window visibility comes from the
	/// Control behind a handle and processes are started with System.Diagnostics.Process.
	/// </summary>
	public class Win32
	{
		private static readonly ILog _log = LogManager.GetLogger(typeof(Win32));

		private static PrivateFontCollection _fonts = new PrivateFontCollection();

		/// <summary>
		/// Adds a font file to the shared font collection. Returns the number of fonts added
		/// (1), or 0 when the file could not be loaded.
		/// </summary>
		public static int AddFontResource(string font)
		{
			try
			{
				lock (_fonts)
				{
					_fonts.AddFontFile(font);
				}
				return 1;
			}
			catch (Exception ex)
			{
				_log.WarnFormat("AddFontResource({0}) failed: {1}", font, ex.Message);
				return 0;
			}
		}

		/// <summary>
		/// True when the control with this handle exists and is visible (with all its parents).
		/// </summary>
		public static bool IsWindowVisible(IntPtr hWnd)
		{
			Control control = Control.FromHandle(hWnd);
			if (control == null)
			{
				return false;
			}
			return control.Visible;
		}

		/// <summary>
		/// Starts the program imageName with the arguments commandLine and fills processInfo with
		/// its process id. The other parameters are those of the CE call and are not used. A
		/// program that cannot be started throws (the caller reports the failure).
		/// </summary>
		public static bool CreateProcess(string imageName, string commandLine, IntPtr processAttributes, IntPtr threadAttributes,
			int inheritHandles, int creationFlags, IntPtr environment, IntPtr currentDirectory, byte[] startupInfo, ProcessInfo processInfo)
		{
			ProcessStartInfo startInfo = new ProcessStartInfo(imageName, commandLine ?? string.Empty);
			startInfo.UseShellExecute = false;
			Process process = Process.Start(startInfo);
			_log.InfoFormat("CreateProcess({0} {1})", imageName, commandLine);
			if (processInfo != null && process != null)
			{
				processInfo.ProcessId = process.Id;
			}
			return process != null;
		}
	}
}
