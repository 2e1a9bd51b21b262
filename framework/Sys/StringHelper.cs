using System;

namespace MelbeMex.Sys
{
	/// <summary>
	/// String helpers for logging.
	/// </summary>
	public class StringHelper
	{
		/// <summary>
		/// The bytes as hex pairs separated by '-', e.g. "0A-FF-12"; null gives an empty string.
		/// </summary>
		public static string GetBufferHexString(byte[] buffer)
		{
			if (buffer == null)
			{
				return string.Empty;
			}
			return BitConverter.ToString(buffer);
		}
	}
}
