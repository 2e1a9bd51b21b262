using System.Windows.Forms;

namespace MelbeMex.Transport.CE.Gui.Controls
{
    /// <summary>
    /// A control that can host extra cells alongside its own content.
    /// </summary>
    public interface IExtraControl
    {
        /// <summary>
        /// Notifies the control that its extra controls have been removed.
        /// </summary>
        void ControlsRemoved();

        /// <summary>
        /// Adds the cells in the given list as extra controls.
        /// </summary>
        void AddControls(InformationList _extraCell);

        /// <summary>
        /// True while the extra controls are on screen.
        /// </summary>
        bool ExtraControlsVisible { get; }

        /// <summary>
        /// Raised when the extra controls are added, removed or change visibility.
        /// </summary>
        event ExtraControlsEvent ExtraControlsChanged;
    }
}
