/*
 * Hosts a real WinForms control inside a margined layout cell. The cell measures itself from the
 * control's size and, when drawn, moves the control onto the frame the base class worked out from
 * alignment and margins. The control's Resize event is hooked while the control is attached, so
 * any size change raises Changed and lets the owning layout measure again. Swapping the control,
 * disposing the cell and setting Visible keep that subscription and the control's visibility in
 * step with the cell.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MelbeMex.Transport.CE.Gui
{
	/// <summary>
	/// Places a control in the cell
	/// </summary>
	public class ControlCell : MarginedCell, IDisposable
	{
	    /// <summary>
	    /// Can be null; the constructor and the Control setter hook Resize only when it is not.
	    /// </summary>
	    private Control _control;

        public ControlCell(Control control, Alignment alignment, Rectangle margin, int fixedWidth, int fixedHeight)
            : base(alignment, margin, fixedWidth, fixedHeight)
        {
            _control = control;
            if (_control != null)
            {
                _control.Resize += _control_Resize;
            }
        }

        /// <summary>
        /// A fixed width and height of -1 mean neither dimension is fixed.
        /// </summary>
        public ControlCell(Control control, Alignment alignment)
            : this(control, alignment, Rectangle.Empty, -1, -1)
        {
        }

        public ControlCell(Control control, Alignment alignment, Rectangle margin)
            : this(control, alignment, margin, -1, -1)
        {
        }

        public ControlCell(Control control)
            : this(control, Alignment.Left)
        {
        }

        void _control_Resize(object sender, EventArgs e)
        {
            raiseChanged();
        }

        public override bool Visible
        {
            get { return base.Visible; }

            set
            {
                base.Visible = value;
                if (_control != null)
                {
                    // Reads base.Visible back rather than using value, so the control gets
                    // whatever the base setter stored.
                    _control.Visible = base.Visible;
                }
            }
        }

        public Control Control
        {
            get { return _control; }

            set
            {
                // Unhooks the old control before hooking the new one, so the cell never listens to
                // two controls; Changed is raised only on an actual swap.
                if (_control != value)
                {
                    if (_control != null)
                    {
                        _control.Resize -= _control_Resize;
                    }
                    _control = value;
                    if (_control != null)
                    {
                        _control.Resize += _control_Resize;
                    }
                    raiseChanged();
                }

            }
        }

        protected override Size getSize(Graphics g, Size size)
        {
            // The frame handed to drawCell takes the control's current size, so margins and fixed
            // sizes affect only where the control is placed.
            return _control.Size;
        }

        protected override void drawCell(Graphics g, Rectangle bounds, Rectangle f)
        {
            Rectangle controlRectangle = new Rectangle(f.Left, f.Top, f.Width, f.Height);
            // If the frame's size differs from the control's, Changed is raised so the layout
            // measures again; the Bounds assignment below then resizes the control, which also
            // fires Resize.
            if (_control.Size != controlRectangle.Size)
            {
                raiseChanged();
            }
            if (_control.Bounds != controlRectangle)
            {
                _control.Bounds = controlRectangle;
            }

            // Don't show the control if it's not supposed to be visible.
            _control.Visible = _visible;
        }

        /// <summary>
        /// Measures as control size plus margins (Left + Width across, Top + Height down) unless a
        /// fixed width or height is set; with a fixed width, that width is capped by maxSize.
        /// </summary>
        public override Size MeasureSize(Graphics g, Size maxSize)
        {
            selectAppearance();

            if (_fixedWidth == -1 && _fixedHeight == -1)
            {
                // Example: a 50x20 control with margin Left 2, Top 3, Width 4, Height 5 gives
                // Right 6 and Bottom 8, so it measures 56x28.
                return new Size(_control.Width + _margin.Right, _control.Height + _margin.Bottom);
            }
            if (_fixedWidth != -1)
            {
                // A fixed width of 70 with a maxSize width of 60 gives width 60; height falls back
                // to control height plus margin unless it is also fixed.
                return new Size(Math.Min(_fixedWidth, maxSize.Width), _fixedHeight != -1 ? _fixedHeight : _control.Height + _margin.Bottom);
            }
            return new Size(_control.Width + _margin.Right, _fixedHeight);
        }

        public override void Dispose()
        {
            base.Dispose();
            if (_control != null)
            {
                // Removes the handler so later resizes of a control that outlives the cell no
                // longer call into it.
                _control.Resize -= _control_Resize;
            }
        }
	}
}
