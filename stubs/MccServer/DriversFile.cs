// Stand-in for the MCC back-office server: the drivers it accepts at login.
using System;
using System.IO;

namespace MelbeMex.Stubs.MccServer
{
	/// <summary>
	/// The drivers file: one driver a line as "id,pin,name"; empty lines and lines starting with
	/// '#' are skipped. It is read again at every login, so edits apply at once.
	/// </summary>
	public class DriversFile
	{
		private readonly string _path;

		public DriversFile(string path)
		{
			_path = path;
		}

		public string Path
		{
			get { return _path; }
		}

		/// <summary>
		/// Finds a driver by id; false when the file does not name it.
		/// </summary>
		public bool Find(int driverId, out int pin, out string name)
		{
			foreach (string line in File.ReadAllLines(_path))
			{
				string text = line.Trim();
				if (text.Length == 0 || text.StartsWith("#"))
				{
					continue;
				}
				string[] fields = text.Split(new char[] { ',' }, 3);
				if (Int32.Parse(fields[0].Trim()) == driverId)
				{
					pin = Int32.Parse(fields[1].Trim());
					name = fields.Length > 2 ? fields[2].Trim() : string.Empty;
					return true;
				}
			}
			pin = 0;
			name = null;
			return false;
		}
	}
}
