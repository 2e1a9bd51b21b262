/*
 * Holds the GUI library's static build number and read-only build date; Number is a public
 * writable field.
 */
using System;
using MelbeMex.Transport.GenericProtocol;
using MelbeMex.Transport.GenericProtocol.Commands;
using System.Windows.Forms;

namespace MelbeMex.Transport.CE.Gui
{
	/// <summary>
    /// Startup Version for the Gui Library
	/// </summary>
	public class Version
	{
        private static DateTime _date = new DateTime(2008, 3, 17, 10, 0, 0);
        public static ushort Number = 1;

        public static DateTime Date
        {
            get { return _date; }
        }
	}
}
