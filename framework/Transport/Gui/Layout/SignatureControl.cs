using System;
using System.Drawing;
using System.Windows.Forms;
using MelbeMex.Transport.CE.Gui.Controls;

namespace MelbeMex.Transport.Gui.Layout
{
	/// <summary>
	/// Signature capture: the pen (mouse) draws black lines on a white bitmap the size of the
	/// control. The extreme top-left and bottom-right points drawn are kept for the encoder.
	/// </summary>
	public class SignatureControl : Control
	{
		private const int PEN_WIDTH = 2;

		private Bitmap _bitmap;
		private Pen _pen = new Pen(Color.Black, PEN_WIDTH);
		private bool _drawing;
		private Point _lastPoint;
		private bool _hasSignature;
		private Point _extremeTopLeft;
		private Point _extremeBottomRight;

		public SignatureControl()
		{
			BackColor = Color.White;
			_bitmap = NewBitmap(Width, Height);
		}

		#region Signature
		public bool HasSignature()
		{
			return _hasSignature;
		}

		public void Clear()
		{
			using (Graphics g = Graphics.FromImage(_bitmap))
			{
				g.Clear(Color.White);
			}
			_hasSignature = false;
			Invalidate();
		}

		/// <summary>
		/// A copy of the drawing with the corners of the drawn area.
		/// </summary>
		public SignatureBitmap GetSignature()
		{
			SignatureBitmap signature = new SignatureBitmap((Bitmap)_bitmap.Clone());
			signature.ExtremeTopLeft = _extremeTopLeft;
			signature.ExtremeBottomRight = _extremeBottomRight;
			return signature;
		}

		/// <summary>
		/// Shows a stored signature, which counts as drawn.
		/// </summary>
		public void SetSignature(SignatureBitmap signatureBitmap)
		{
			using (Graphics g = Graphics.FromImage(_bitmap))
			{
				g.Clear(Color.White);
				g.DrawImage(signatureBitmap.Bitmap, 0, 0, signatureBitmap.Bitmap.Width, signatureBitmap.Bitmap.Height);
			}
			_extremeTopLeft = signatureBitmap.ExtremeTopLeft;
			_extremeBottomRight = signatureBitmap.ExtremeBottomRight;
			_hasSignature = true;
			Invalidate();
		}
		#endregion

		#region Drawing
		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			_drawing = true;
			_lastPoint = new Point(e.X, e.Y);
			DrawTo(_lastPoint);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			if (_drawing)
			{
				DrawTo(new Point(e.X, e.Y));
			}
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			_drawing = false;
		}

		private void DrawTo(Point point)
		{
			using (Graphics g = Graphics.FromImage(_bitmap))
			{
				if (point == _lastPoint)
				{
					g.FillRectangle(Brushes.Black, point.X, point.Y, PEN_WIDTH, PEN_WIDTH);
				}
				else
				{
					g.DrawLine(_pen, _lastPoint, point);
				}
			}
			Extend(_lastPoint);
			_hasSignature = true;
			Extend(point);

			Rectangle dirty = Rectangle.FromLTRB(Math.Min(_lastPoint.X, point.X), Math.Min(_lastPoint.Y, point.Y),
				Math.Max(_lastPoint.X, point.X) + 1, Math.Max(_lastPoint.Y, point.Y) + 1);
			dirty.Inflate(PEN_WIDTH, PEN_WIDTH);
			Invalidate(dirty);
			_lastPoint = point;
		}

		/// <summary>
		/// Grows the drawn area to hold the point and the pen's width, within the bitmap.
		/// </summary>
		private void Extend(Point point)
		{
			int left = Math.Max(0, point.X - PEN_WIDTH / 2);
			int top = Math.Max(0, point.Y - PEN_WIDTH / 2);
			int right = Math.Min(_bitmap.Width - 1, point.X + PEN_WIDTH);
			int bottom = Math.Min(_bitmap.Height - 1, point.Y + PEN_WIDTH);
			if (!_hasSignature)
			{
				_extremeTopLeft = new Point(left, top);
				_extremeBottomRight = new Point(right, bottom);
				return;
			}
			_extremeTopLeft = new Point(Math.Min(_extremeTopLeft.X, left), Math.Min(_extremeTopLeft.Y, top));
			_extremeBottomRight = new Point(Math.Max(_extremeBottomRight.X, right), Math.Max(_extremeBottomRight.Y, bottom));
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			Bitmap old = _bitmap;
			_bitmap = NewBitmap(Width, Height);
			using (Graphics g = Graphics.FromImage(_bitmap))
			{
				g.DrawImage(old, 0, 0, old.Width, old.Height);
			}
			old.Dispose();
			Invalidate();
		}

		protected override void OnPaintBackground(PaintEventArgs e)
		{
			// the bitmap covers the whole control
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			e.Graphics.DrawImage(_bitmap, 0, 0, _bitmap.Width, _bitmap.Height);
			base.OnPaint(e);
		}

		private static Bitmap NewBitmap(int width, int height)
		{
			Bitmap bitmap = new Bitmap(Math.Max(1, width), Math.Max(1, height));
			using (Graphics g = Graphics.FromImage(bitmap))
			{
				g.Clear(Color.White);
			}
			return bitmap;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				_bitmap.Dispose();
				_pen.Dispose();
			}
			base.Dispose(disposing);
		}
		#endregion
	}
}
