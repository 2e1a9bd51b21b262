using System;
using System.Xml;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;

namespace MelbeMex.Transport.CE.Gui.CellFactories
{
	/// <summary>
	/// Cel factory assistant interface
	/// </summary>
	public interface ICellFactoryAssistant
	{
		/// <summary>
		/// Notify that a control is being added 
		/// </summary>
		void AddControl(Control control);

		/// <summary>
		/// Notify that a disposable object was created
		/// </summary>
		void AddDisposable(IDisposable disposable);

		/// <summary>
		/// Shared values available while cells are being built, keyed by name.
		/// </summary>
		Hashtable Environment{get;}

		/// <summary>
		/// Retrieveces the font to use
		/// </summary>
		/// <returns>Return font to use</returns>
		Font GetFontToUse(XmlNode node);

		/// <summary>
		/// Gets the brush to use
		/// </summary>
		/// <returns>Return brush to use</returns>
		Brush GetBrushToUse(XmlNode node);

		/// <summary>
		/// Gets the pen to use
		/// </summary>
		/// <returns>Return pen to use</returns>
		Pen GetPenToUse(XmlNode node);

		/// <summary>
		/// Retrieveces the font to use
		/// </summary>
		/// <returns>Return font to use</returns>
		Font GetFontToUse(XmlNode node, string name);

		/// <summary>
		/// Gets the brush to use
		/// </summary>
		/// <returns>Return brush to use</returns>
		Brush GetBrushToUse(XmlNode node, string name);

		/// <summary>
		/// Gets the pen to use
		/// </summary>
		/// <returns>Return pen to use</returns>
		Pen GetPenToUse(XmlNode node, string name);

		/// <summary>
		/// Formats text - once
		/// </summary>
		string FormatTextOnce(string text);
	}
}
