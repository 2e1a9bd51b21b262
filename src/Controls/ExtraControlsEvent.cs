namespace MelbeMex.Transport.CE.Gui.Controls
{
    /// <summary>
    /// Signature of the IExtraControl.ExtraControlsChanged event, which passes the control whose
    /// extra controls changed.
    /// </summary>
    public delegate void ExtraControlsEvent(IExtraControl scrollableControl);
}
