using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using log4net.Config;

using MelbeMex.Sys.Config;
using MelbeMex.Sys.IO;
using MelbeMex.Transport.CE.Core;
using MelbeMex.Transport.CE.Gui;

namespace MelbeMex.Transport.CE.Shell
{
	/// <summary>
	/// The program start: loads TransportShell.config and the log4net configuration, initialises
	/// the theme, and runs the shell window in a form.
	/// </summary>
	public static class Program
	{
		[STAThread]
		public static void Main()
		{
			XmlConfigurator.Configure(new FileInfo(SatelliteFile.ResolveFileName("log4net.config")));
			ConfigurationSettings settings = new ConfigurationSettings(SatelliteFile.ResolveFileName("TransportShell.config"), null, null);
			Consts.Initialise(settings.GetConfigSection("Consts"));

			Form form = new Form();
			form.Text = "Transport Shell";
			form.ClientSize = Consts.ScreenSize;
			form.KeyPreview = true;
			// The services the process starts raise their events through UISafeInvoker: with the
			// window's handle made first, those calls queue onto its thread and run once the
			// screens are configured.
			IntPtr handle = form.Handle;
			UISafeInvoker.Instance.Control = form;

			WinCEProcess process = new WinCEProcess(form.Text, settings.GetConfigSection("Target"), settings, Color.Black, Consts.ScreenSize.Width, Consts.ScreenSize.Height);
			form.Controls.Add(process);
			form.KeyPress += delegate(object sender, KeyPressEventArgs e) { e.Handled = process.Translate(e.KeyChar); };
			process.Start();

			// Dims the screen once no control has been used for the configured time (0: never);
			// each use counts again. A touch on the dimmed screen wakes it.
			int dimSeconds = settings.GetConfigSection("Consts")["DimScreenAfterSeconds", 0];
			if (dimSeconds > 0)
			{
				Timer idle = new Timer();
				idle.Interval = dimSeconds * 1000;
				idle.Tick += delegate { idle.Stop(); process.DimScreen(); };
				BaseControl.UserInterfaceActive += delegate { idle.Stop(); idle.Start(); };
				idle.Start();
			}

			Application.Run(form);
		}
	}
}
