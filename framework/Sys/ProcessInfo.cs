using System;

namespace MelbeMex.Sys
{
	/// <summary>
	/// What Win32.CreateProcess fills in about the process it started.
	/// </summary>
	public class ProcessInfo
	{
		private int _processId;

		public ProcessInfo()
		{
		}

		public int ProcessId { get { return _processId; } set { _processId = value; } }
	}
}
