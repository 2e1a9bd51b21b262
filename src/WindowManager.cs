using System;
using System.Xml.Serialization;
using System.Drawing;
using MelbeMex.Transport.CE.Gui;
using System.Collections;
using System.Collections.Specialized;
using MelbeMex.Sys.Config;

namespace MelbeMex.Transport.CE.Gui
{
	/// <summary>
	/// Controls the sizes and positions of the various windows
	/// </summary>
	public class WindowManager
	{
        /// <summary>
        /// The hashtable of windows
        /// </summary>
        /// <remarks>
        /// Typed as Hashtable and not HybridDictionary so that it is serialized
        /// correctly
        /// </remarks>
		protected Hashtable _windowBounds = new Hashtable();

        /// <summary>
        /// Constructor
        /// </summary>
		public WindowManager()
		{
		}

		/// <param name="configSection">A config section that represents a list of windows - name value pairs</param>
		public void Initialise(IConfigSection configSection)
		{
			// Each value is read as "X, Y, Width, Height" in pixels; "10, 20, 300, 200" gives a
			// rectangle at (10,20) that is 300 wide and 200 high.
			NameValueCollection nameValues = configSection.GetStrings();
			// One entry per configured key; keys must be unique, since Hashtable.Add throws on a
			// key already held, including one added by an earlier call to Initialise.
			foreach (string key in nameValues.Keys)
			{
				// Fewer than four comma-separated parts throws IndexOutOfRangeException, and a
				// non-integer part makes int.Parse throw FormatException, so one bad entry stops
				// the whole load. Parts after the fourth are ignored.
				String [] values = nameValues[key].Split(',');
				Rectangle rectangle = new Rectangle();
				rectangle.X = int.Parse(values[0].Trim());
				rectangle.Y = int.Parse(values[1].Trim());
				rectangle.Width = int.Parse(values[2].Trim());
				rectangle.Height = int.Parse(values[3].Trim());
				// The rectangle is boxed into the Hashtable and unboxed by the indexer.
				_windowBounds.Add(key, rectangle);
				// Uses the flag cached at type load, so the message string is built only when info
				// logging was enabled at that time.
				if ( _logIsInfoEnabled )
					_log.Info("Window[" + key + "] = " + rectangle.ToString());
			}
		}
		
        /// <summary>
        /// Indexer to the bounds of known windows
        /// </summary>
		public Rectangle this[string key]
		{
			// A key that was never configured returns null from the Hashtable, and unboxing that
			// null throws NullReferenceException instead of giving an empty rectangle.
			get
			{
				return (Rectangle)_windowBounds[key];
			}
		}

		/// <summary>
		/// The level flags below are read once when the class is first used, so a logging level
		/// changed at run time is not picked up.
		/// </summary>
		private static log4net.ILog _log = log4net.LogManager.GetLogger(typeof(WindowManager));
		private static readonly bool _logIsDebugEnabled = _log.IsDebugEnabled;
		private static readonly bool _logIsErrorEnabled = _log.IsErrorEnabled;
		private static readonly bool _logIsFatalEnabled = _log.IsFatalEnabled;
		private static readonly bool _logIsInfoEnabled = _log.IsInfoEnabled;
		private static readonly bool _logIsWarnEnabled = _log.IsWarnEnabled;
	}

	/// <summary>
	/// Signature of the IInformationCell.Changed event, which passes the cell that changed.
	/// </summary>
	public delegate void InformationCellMethod(IInformationCell informationCell);

	/// <summary>
	/// Which kinds of hyperlink may be shown; None and Everything are the two extremes.
	/// </summary>
	public enum HyperLinkTypes
	{
		/// <summary>
		/// Allow no hyperlinks
		/// </summary>
		None,

		/// <summary>
		/// Allow only phone numbers
		/// </summary>
		PhoneNumber,

		/// <summary>
		/// Allow only positions
		/// </summary>
		Position,

		/// <summary>
		/// Allow everything
		/// </summary>
		Everything
	}

	/// <summary>
	/// The kind of hyperlink a cell holds
	/// </summary>
	public enum HyperLinkCellType
	{
		/// <summary>
		/// A phone number
		/// </summary>
		PhoneNumber,

		/// <summary>
		/// A position
		/// </summary>
		Position,

		/// <summary>
		/// A phone number and a position
		/// </summary>
		PhoneNumberAndPosition,

		/// <summary>
		/// Everything
		/// </summary>
		Everything
	}

	/// <summary>
	/// The alignment of the text within a railcell
	/// </summary>
	/// <remarks>
	/// Allow 9 places - 4 corners, the middle, and the 4 middle sides
	/// </remarks>
	public enum Alignment
	{
		/// <summary>
		/// Top left
		/// </summary>
		TopLeft,

		/// <summary>
		/// Top, centered
		/// </summary>
		Top,

		/// <summary>
		/// Top right
		/// </summary>
		TopRight,

		/// <summary>
		/// Left, centered
		/// </summary>
		Left,

		/// <summary>
		/// Center everything
		/// </summary>
		Centre,

		/// <summary>
		/// Right, centered
		/// </summary>
		Right,

		/// <summary>
		/// Bottom left
		/// </summary>
		BottomLeft,

		/// <summary>
		/// Bottom, centered
		/// </summary>
		Bottom,

		/// <summary>
		/// Bottom right
		/// </summary>
		BottomRight
	}

	/// <summary>
	/// Interface for all rail cells
	/// </summary>
	/// <remarks>
	/// These are cells within rows
	/// </remarks>
	public interface IInformationCell
	{
		/// <summary>
		/// A "change occurred" event - informs anyone interested in changes that occur
		/// to the information cell
		/// </summary>
		event InformationCellMethod Changed;

		/// <summary>
		/// Draws the cell - called to do the actual drawing of the cell in its bounds
		/// </summary>
		/// <param name="g">The Graphics object to draw with (high level drawing surface)</param>
		/// <param name="bounds">The bounds of the cell, it is the caller that takes responsibility
		///  to make sure all drawing is inside these</param>
		/// <remarks>If an event is required to enact some behaviour caused by the mouse or
		/// keyboard then user the UserTag and through some other means receive it.</remarks>
		void Draw(Graphics g, Rectangle bounds);

		/// <summary>
		/// The cell receives this event at a time when it must determine the minimum
		/// size it wishes to be.
		/// </summary>
		/// <param name="g">The Graphics object to draw with (high level drawing surface)</param>
		/// <param name="maxSize">Maximum size it could be</param>
		/// <returns>The size it wants to be</returns>
		Size MeasureSize(Graphics g, Size maxSize);

		/// <summary>
		/// Indicates whtether a number is displayed next to this particular cell.
		/// </summary>
		bool IsNumbered { get; }

		/// <summary>
		/// The color of the number, if <seealso cref="IsNumbered"/> returns
		/// <c>true</c>
		/// </summary>
		Color NumberColor { get; }

		/// <summary>
		/// Indicates that this item is visible and should be drawn.
		/// </summary>
		/// <remarks>
		/// If an entire column of items are rendered as not visible then the
		/// column will resize itself (<see cref="FixedSizeListBar"/>).
		/// </remarks>
		bool Visible { get; }

		/// <summary>
		/// Indicates that this item is not disabled and therefore
		/// accepts input
		/// </summary>
		bool Enabled { get; set; }

		/// <summary>
		/// Indicates that this item is selected
		/// </summary>
		bool Checked { get; set; }

		/// <summary>
		/// Gets the last bounds that the item was drawn at
		/// </summary>
		Rectangle LastBounds { get; }

		/// <summary>
		/// A caller can place data here using this get/set property for whatever purpose
		/// is required.
		/// </summary>
		/// <remarks>
		/// Not used by the <see cref="IInformationCell"/> or its implementors, except
		/// in the context of those that implement both <see cref="IInformationCell"/> and
		/// <see cref="IInteractiveCell"/>, where an item is selectable.  In this context
		/// the item returns the 'tag' or item selected on a say <see cref="IInteractiveCell.MouseDown"/>
		/// event
		/// </remarks>
		object UserTag { get; set; }
	}
	
	/// <summary>
	/// Indicates that a control supports the ability to be given/have its background
	/// specified externally. 
	/// </summary>
    /// <remarks>This interface is necessary because a transparency image does not
    /// always just blit to the background.  Rendering can occur in the context
    /// of other screen effects.  A typical example is when the screen is scrolling.
    /// </remarks>
	public interface IBackgroundControl
	{
		/// <summary>
		/// Asks the control to paint its background to the specified graphc object
		/// </summary>
		void BackgroundPaint(Graphics g, Rectangle clipRect, System.Windows.Forms.Control controlToPaint);
	}
	
	/// <summary>
	/// Interface that yields an <see cref="IInformationCell"/>.
	/// </summary>
	public interface IInformationCellSource
	{
		/// <summary>
		/// Returns the cell
		/// </summary>
		IInformationCell InformationCell{get;}
	}

    /// <summary>
    /// The key replacement events when the KeyASCII unsafe event is raised
    /// </summary>
	public enum KeyCodesASCII
	{
		/// <summary>
		/// Up, Down, Left and Right take the Windows virtual key codes for the arrow keys (37 to
		/// 40), while the other members take the character codes of the keys they stand for.
		/// </summary>
		None				= (int)'\0',
		Up					= 38,
		Down				= 40,
		Left				= 37,
		Right				= 39,
		OK					= (int)'\r',
		Star				= '*',
		Hash				= '#',
		/// <summary>
		/// Colour keys run from '@' to 'F' in order, so Color0 through Color6 are consecutive
		/// values.
		/// </summary>
		Color0				= (int)'@',
		Color1				= (int)'A',
		Color2				= (int)'B',
		Color3				= (int)'C',
		Color4				= (int)'D',
		Color5				= (int)'E',
		Color6				= (int)'F',
		/// <summary>
		/// Digit keys keep their own character codes, so D0 to D9 are '0' to '9'.
		/// </summary>
		D0					= (int)'0',
		D1					= (int)'1',
		D2					= (int)'2',
		D3					= (int)'3',
		D4					= (int)'4',
		D5					= (int)'5',
		D6					= (int)'6',
		D7					= (int)'7',
		D8					= (int)'8',
		D9					= (int)'9'
	}
}
