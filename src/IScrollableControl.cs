using System.Drawing;
using System.Windows.Forms;

namespace MelbeMex.Transport.CE.Gui
{
    /// <summary>
    /// Signature of the IScrollableControl.Changed event, which passes the control whose scroll
    /// state changed.
    /// </summary>
    public delegate void ScrollableEvent(IScrollableControl scrollableControl);

	public interface IScrollableControl
	{
		/// <summary>
		/// Requests a user to scroll up
		/// </summary>
		void Up();

		/// <summary>
		/// Requests a user to scroll down
		/// </summary>
		void Down();

		/// <summary>
		/// Indicates that another way to scroll up is available
		/// </summary>
		bool EnableUp{get;}

		/// <summary>
		/// Indicates that another way to scroll down is available
		/// </summary>
		bool EnableDown{get;}

 		/// <summary>
 		/// Raised when the scroll state changes, so a listener can refresh the up and down controls
 		/// and their text.
 		/// </summary>
 		event ScrollableEvent Changed;

		/// <summary>
		/// Indicates what a caller should place in a control (such as
		/// a graphic) associated with the up request.
		/// </summary>
		string UpText{get;}

		/// <summary>
		/// Indicates what a caller should place in a control (such as
		/// a graphic) associated with the down request.
		/// </summary>
		string DownText{get;}

		/// <summary>
		/// Font style
		/// </summary>
		string TextFontStyle{get;}
	}
}
