using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using MelbeMex.Sys.IO;

namespace MelbeMex.Transport.CE.Core.IO
{
	/// <summary>
	/// Writes a plain text data file (login.dat, list.dat) that ReadDatFile reads back: the first
	/// line is the version number, then lines of values joined by split characters. A value that
	/// holds a split character of its line, a backslash or a line break is written with a
	/// backslash before it (line breaks as \n and \r), so it reads back as written. The file is
	/// written to a temporary file that replaces the target on Dispose, so a crash never leaves
	/// half a file.
	/// </summary>
	public class WriteDatFile : IDisposable
	{
		private readonly string _fileName;
		private readonly string _tempFileName;
		private StreamWriter _writer;
		private readonly List<string> _values = new List<string>();
		private readonly List<char> _splitChars = new List<char>();
		private readonly StringBuilder _current = new StringBuilder();
		private bool _lineStarted;

		public WriteDatFile(string fileName, int versionNumber)
		{
			_fileName = SatelliteFile.ResolveFileName(fileName);
			_tempFileName = _fileName + ".tmp";
			_writer = new StreamWriter(_tempFileName, false, new UTF8Encoding(false));
			_writer.WriteLine(versionNumber.ToString(CultureInfo.InvariantCulture));
		}

		public void Write(string value)
		{
			_current.Append(value);
			_lineStarted = true;
		}

		public void Write(int value)
		{
			Write(value.ToString(CultureInfo.InvariantCulture));
		}

		public void Write(bool value)
		{
			Write(value.ToString());
		}

		public void WriteSplitChar(char splitChar)
		{
			_values.Add(_current.ToString());
			_current.Length = 0;
			_splitChars.Add(splitChar);
			_lineStarted = true;
		}

		public void WriteNewLine()
		{
			_values.Add(_current.ToString());
			StringBuilder line = new StringBuilder();
			for (int i = 0; i < _values.Count; i++)
			{
				if (i > 0)
				{
					line.Append(_splitChars[i - 1]);
				}
				AppendEscaped(line, _values[i]);
			}
			_writer.WriteLine(line.ToString());

			_values.Clear();
			_splitChars.Clear();
			_current.Length = 0;
			_lineStarted = false;
		}

		private void AppendEscaped(StringBuilder line, string value)
		{
			foreach (char c in value)
			{
				if (c == '\n')
				{
					line.Append("\\n");
				}
				else if (c == '\r')
				{
					line.Append("\\r");
				}
				else
				{
					if (c == '\\' || _splitChars.Contains(c))
					{
						line.Append('\\');
					}
					line.Append(c);
				}
			}
		}

		/// <summary>
		/// Ends an unfinished last line and puts the file in place of the target.
		/// </summary>
		public void Dispose()
		{
			if (_writer == null)
			{
				return;
			}
			if (_lineStarted)
			{
				WriteNewLine();
			}
			_writer.Close();
			_writer = null;

			if (File.Exists(_fileName))
			{
				File.Delete(_fileName);
			}
			File.Move(_tempFileName, _fileName);
		}
	}
}
