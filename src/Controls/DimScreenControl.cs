/*
 * Covers its area with solid black and waits for a tap to hide itself. The black bitmap is created
 * in OnPaint and rebuilt whenever the control's size no longer matches it. A mouse-down asks the
 * ScreenController to hide the dim screen, unless the status model taken from the "Models" service
 * reports the screen as disabled.
 */
using System.Windows.Forms;
using System.Drawing;
using MelbeMex.Transport.CE.API;
using MelbeMex.Sys.Services;

namespace MelbeMex.Transport.CE.Gui.Controls
{
    public class DimScreenControl : Control
    {
        ScreenController _screenController;
        IStatusModel _statusModel;
        private Bitmap _bmp;

        public DimScreenControl( ScreenController screenController )
        {
            _screenController = screenController;
            IModelList mod = ServicesList.Instance[ "Models" ] as IModelList;
            _statusModel = mod.GetModel("Status") as IStatusModel;            
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Rebuilt only when missing or when the control's size has changed, so ordinary
            // repaints reuse one bitmap.
            if (_bmp == null || _bmp.Width != this.Width || _bmp.Height != this.Height)
            {
                InitBitmap();
            }
            e.Graphics.DrawImage(_bmp, 0, 0);
        }

        private void InitBitmap()
        {
            if (_bmp != null)
                _bmp.Dispose();
            _bmp = new Bitmap(Width, Height);
            Graphics g = Graphics.FromImage(_bmp);
            g.Clear(Color.Black);
            g.Dispose();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && _bmp != null)
                _bmp.Dispose();
            base.Dispose(disposing);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // While the screen is disabled a tap is ignored and the overlay stays up.
            if (_statusModel.IsScreenDisabled)
            {
                return;
            }
            _screenController.HideDimScreen();
        }
    }
}
