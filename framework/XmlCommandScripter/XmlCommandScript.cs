using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;
using log4net;
using MelbeMex.Sys.IO;

namespace MelbeMex.XmlCommandScripter
{
	/// <summary>
	/// A script of file commands the back office sends, run in order:
	/// <code>
	/// &lt;Script&gt;
	///   &lt;Run FileName="setup.exe" Arguments="/q"/&gt;
	///   &lt;Copy Source="a.txt" Destination="b.txt"/&gt;
	///   &lt;Delete File="old.txt"/&gt;
	/// &lt;/Script&gt;
	/// </code>
	/// Run waits for the program to end. Paths are resolved against the program's folder. A script
	/// that is not well-formed or names an unknown command throws before any command runs.
	/// </summary>
	public class XmlCommandScript
	{
		private static readonly ILog _log = LogManager.GetLogger(typeof(XmlCommandScript));

		private MemoryStream _stream;

		public XmlCommandScript(MemoryStream ms)
		{
			_stream = ms;
		}

		public void Execute()
		{
			XmlDocument document = new XmlDocument();
			document.Load(_stream);

			foreach (XmlElement command in document.DocumentElement.ChildNodes.OfType<XmlElement>())
			{
				if (command.Name != "Run" && command.Name != "Copy" && command.Name != "Delete")
				{
					throw new InvalidOperationException("Unknown script command " + command.Name);
				}
			}

			foreach (XmlElement command in document.DocumentElement.ChildNodes.OfType<XmlElement>())
			{
				switch (command.Name)
				{
					case "Run":
						Run(Resolve(command, "FileName"), command.GetAttribute("Arguments"));
						break;
					case "Copy":
						string source = Resolve(command, "Source");
						string destination = Resolve(command, "Destination");
						_log.InfoFormat("Script: copy {0} to {1}", source, destination);
						File.Copy(source, destination, true);
						break;
					case "Delete":
						string file = Resolve(command, "File");
						_log.InfoFormat("Script: delete {0}", file);
						File.Delete(file);
						break;
				}
			}
		}

		private static void Run(string fileName, string arguments)
		{
			_log.InfoFormat("Script: run {0} {1}", fileName, arguments);
			ProcessStartInfo startInfo = new ProcessStartInfo(fileName, arguments);
			startInfo.UseShellExecute = false;
			using (Process process = Process.Start(startInfo))
			{
				process.WaitForExit();
			}
		}

		private static string Resolve(XmlElement command, string attribute)
		{
			return SatelliteFile.ResolveFileName(command.GetAttribute(attribute));
		}
	}
}
