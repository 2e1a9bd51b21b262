using System;
using System.Windows.Forms;

namespace MelbeMex.Transport.CE.Gui
{
	/// <summary>
	/// Variable provider
	/// </summary>
	public interface IVariableProvider
	{
		/// <summary>
		/// Gets or sets a named variable. Call Has first to tell a missing variable from one that
		/// is held.
		/// </summary>
		object this[string variableName]{get; set;}

		/// <summary>
		/// Indicates whether the named variable is held
		/// </summary>
		/// <param name="variableName"></param>
		bool Has(string variableName);
	}

	/// <summary>
	/// Variable consumer interface
	/// </summary>
	public interface IVariableConsumer
	{
		/// <summary>
		/// The provider this consumer reads its variables from. It is both read and written, so it
		/// can be assigned after the consumer is created.
		/// </summary>
		IVariableProvider Provider{get; set;}
	}

	/// <summary>
	/// Delegate types
	/// </summary>
	public delegate void TextEvent(object sender, string text);
	/// <summary>
	/// Delegate
	/// </summary>
	public delegate void StringEvent(string text);
}
