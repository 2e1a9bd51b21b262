namespace MelbeMex.Transport.CE.Gui.Controls
{
	/// <summary>
	/// Which set of buttons a message screen shows.
	/// </summary>
	public enum MessageScreenButtons
	{
		/// <summary>
		/// Shows no buttons.
		/// </summary>
		None,

		OK,

		/// <summary>
		/// The two-button sets are OK_CANCEL, YES_NO and DETAIL_CANCEL.
		/// </summary>
		OK_CANCEL,

		YES_NO,
		
		DETAIL_CANCEL,

		/// <summary>
		/// Display only a single user defined button (text on right soft key)
		/// </summary>
		USER_DEFINED_OK
	}
	
	/// <summary>
	/// The menu choice for a message screen.
	/// </summary>
	public enum MessageScreenMenu
	{
		/// <summary>
		/// Main comes first, so it is the default (value zero) rather than None.
		/// </summary>
		Main,

		None,

		/// <summary>
		/// Display only a single user defined button (text on right soft key)
		/// </summary>
		UserDefined
	}
}
