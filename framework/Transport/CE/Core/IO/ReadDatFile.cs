using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using MelbeMex.Sys.IO;

namespace MelbeMex.Transport.CE.Core.IO
{
	/// <summary>
	/// Reads a data file written by WriteDatFile: the version number on the first line, then lines
	/// read whole (ReadNextLineAsInt) or split into values (SplitNextLine, then ReadNextSplitAs...).
	/// With ignoreVersion a first line that is not a number is taken as the first data line of a
	/// file without a version line (VersionNumber -1); without it such a file is an error.
	/// Missing values and values of the wrong form throw.
	/// </summary>
	public class ReadDatFile : IDisposable
	{
		private StreamReader _reader;
		private int _versionNumber = -1;
		private string _pendingLine;
		private string _line;
		private string[] _splits;
		private int _splitIndex;

		public ReadDatFile(string fileName, bool ignoreVersion)
		{
			_reader = new StreamReader(SatelliteFile.ResolveFileName(fileName), Encoding.UTF8);
			string first = _reader.ReadLine();
			int version;
			if (first != null && int.TryParse(first.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out version))
			{
				_versionNumber = version;
			}
			else if (ignoreVersion)
			{
				_pendingLine = first;
			}
			else
			{
				_reader.Close();
				throw new InvalidDataException(string.Format("{0} has no version number", fileName));
			}
		}

		public static bool FileExists(string fileName)
		{
			return File.Exists(SatelliteFile.ResolveFileName(fileName));
		}

		/// <summary>
		/// The version on the first line, or -1 if the file has none.
		/// </summary>
		public int VersionNumber { get { return _versionNumber; } }

		/// <summary>
		/// The last line read, as it stands in the file.
		/// </summary>
		public string Line { get { return _line; } }

		private string ReadLine()
		{
			if (_pendingLine != null)
			{
				_line = _pendingLine;
				_pendingLine = null;
			}
			else
			{
				_line = _reader.ReadLine();
			}
			return _line;
		}

		public int ReadNextLineAsInt()
		{
			string[] values = SplitNextLine('\n');
			if (values == null)
			{
				throw new EndOfStreamException("No more lines");
			}
			return int.Parse(values.Length > 0 ? values[0].Trim() : string.Empty, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Reads the next line and splits it at the unescaped split characters. An empty line has
		/// no values; the end of the file returns null.
		/// </summary>
		public string[] SplitNextLine(char splitChar)
		{
			_splitIndex = 0;
			string line = ReadLine();
			if (line == null)
			{
				_splits = null;
				return null;
			}

			List<string> values = new List<string>();
			if (line.Length > 0)
			{
				StringBuilder value = new StringBuilder();
				for (int i = 0; i < line.Length; i++)
				{
					char c = line[i];
					if (c == '\\' && i + 1 < line.Length)
					{
						i++;
						char escaped = line[i];
						value.Append(escaped == 'n' ? '\n' : escaped == 'r' ? '\r' : escaped);
					}
					else if (c == splitChar)
					{
						values.Add(value.ToString());
						value.Length = 0;
					}
					else
					{
						value.Append(c);
					}
				}
				values.Add(value.ToString());
			}
			_splits = values.ToArray();
			return _splits;
		}

		/// <summary>
		/// As SplitNextLine(char), but a line with another number of values throws.
		/// </summary>
		public string[] SplitNextLine(char splitChar, int expectedSplits)
		{
			string[] values = SplitNextLine(splitChar);
			if (values != null && values.Length != expectedSplits)
			{
				throw new InvalidDataException(string.Format("Expected {0} values, found {1}: {2}", expectedSplits, values.Length, _line));
			}
			return values;
		}

		public bool HasAnotherSplit()
		{
			return _splits != null && _splitIndex < _splits.Length;
		}

		public string ReadNextSplitAsString()
		{
			if (!HasAnotherSplit())
			{
				throw new InvalidDataException("No more values on the line: " + _line);
			}
			return _splits[_splitIndex++];
		}

		public int ReadNextSplitAsInt()
		{
			return int.Parse(ReadNextSplitAsString().Trim(), CultureInfo.InvariantCulture);
		}

		public bool ReadNextSplitAsBool()
		{
			return bool.Parse(ReadNextSplitAsString().Trim());
		}

		/// <summary>
		/// Dates are read in the current culture, as the callers write them with ToString().
		/// </summary>
		public DateTime ReadNextSplitAsDateTime()
		{
			return DateTime.Parse(ReadNextSplitAsString(), CultureInfo.CurrentCulture);
		}

		public void Close()
		{
			if (_reader != null)
			{
				_reader.Close();
				_reader = null;
			}
		}

		public void Dispose()
		{
			Close();
		}
	}
}
