using System;

namespace MelbeMex.Transport.CE.Core
{
	/// <summary>
	/// Enum parsing that falls back to a default instead of throwing.
	/// </summary>
	public static class EnumHelper
	{
		/// <summary>
		/// Enum.Parse of the text, or defaultValue when the text names no member.
		/// </summary>
		public static object Parse(Type type, string value, bool ignoreCase, object defaultValue)
		{
			if (value == null)
			{
				return defaultValue;
			}
			try
			{
				return Enum.Parse(type, value, ignoreCase);
			}
			catch (ArgumentException)
			{
				return defaultValue;
			}
		}
	}
}
