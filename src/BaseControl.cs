using System;
using System.Drawing;
using System.Windows.Forms;
using log4net;

using MelbeMex.Transport.CE.Core;
using MelbeMex.Sys;

namespace MelbeMex.Transport.CE.Gui
{
	public abstract class BaseControl : Control
	{
		private static readonly ILog _log = LogManager.GetLogger(typeof(BaseControl));
		private static readonly bool _logIsDebugEnabled = _log.IsDebugEnabled;
		private static readonly bool _logIsErrorEnabled = _log.IsErrorEnabled;
		private static readonly bool _logIsFatalEnabled = _log.IsFatalEnabled;
		private static readonly bool _logIsInfoEnabled = _log.IsInfoEnabled;
		private static readonly bool _logIsWarnEnabled = _log.IsWarnEnabled;
		/// <summary>
		/// Shared by every BaseControl: the buffer only grows, to the largest control painted so
		/// far, so all controls reuse one bitmap.
		/// </summary>
		protected static Bitmap _largestOffscreenBitmap;
		private object _userTag;
		protected bool _disposed;
		protected bool _renderOffscreen = true;
		protected bool _renderBackground = true;
		public static EventHandler UserInterfaceActive;
		/// <summary>
		/// Holds the handle captured on the UI thread so IsVisible can be read from other threads
		/// without touching Control.Handle.
		/// </summary>
		IntPtr _threadSafeHandle = new IntPtr();

		protected abstract void RenderForeground(System.Windows.Forms.PaintEventArgs e);

		// this is called from the Application Thread so its safe to 
		// cache the handle.
		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated (e);
			_threadSafeHandle = this.Handle;
		}


		public bool IsVisible
		{
			get
			{
				// Use Win32 api
				if (_threadSafeHandle == System.IntPtr.Zero) return false;
				// Returns false until the handle has been created.
				return MelbeMex.Sys.Win32.IsWindowVisible(_threadSafeHandle);
			}
		}



		public BaseControl()
		{
			MouseDown			+= new System.Windows.Forms.MouseEventHandler(this.BaseControl_MouseEvent);
			MouseUp				+= new System.Windows.Forms.MouseEventHandler(this.BaseControl_MouseEvent);
			MouseMove			+= new System.Windows.Forms.MouseEventHandler(this.BaseControl_MouseEvent);
		}

		/// <summary>
		/// Every press, release and move is reported through the static UserInterfaceActive hook,
		/// with this control as sender.
		/// </summary>
		private void BaseControl_MouseEvent(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if(UserInterfaceActive != null)
				UserInterfaceActive(this, e);
		}
		
		public virtual void PressKey(char code)
		{
			
		}

		

		/// <summary>
		/// Safe UI Invokation method
		/// no exceptions will be thrown
		/// </summary>
		/// <param name="invoker"></param>
		/// <param name="arguments"></param>
		protected void SafeInvoke( MethodCallInvoker invoker, object [] arguments )
		{
			// Skipped after Dispose so no queued repaint targets a destroyed control.
			if( _disposed )
				return;
			
			UISafeInvoker.Instance.BeginInvoke( invoker, arguments );
		}

		/// <summary>
		/// Invalidates the control - invoking on the app thread if required.
		/// </summary>
		public void SafeInvalidate()
		{
			// An empty argument array means invalidate the whole control; a single Rectangle means
			// invalidate just that area.
			SafeInvoke( new MethodCallInvoker( InvokedInvalidate), new object[]{});
		}

		/// <summary>
		/// Invalidates the control - invoking on the app thread if required.
		/// </summary>
		protected void SafeInvalidate( Rectangle bounds )
		{
			if (!bounds.IsEmpty)
				SafeInvoke( new MethodCallInvoker( InvokedInvalidate), new object[]{bounds});
		}

		
		protected void InvokedInvalidate( object [] arguments )
		{
			if( arguments.Length == 0 )
				this.Invalidate();
			else
				this.UnsafeInvalidate((System.Drawing.Rectangle)arguments[0]);
		}

		protected void UnsafeInvalidate( Rectangle bounds )
		{
			if (!bounds.IsEmpty)
				this.Invalidate(bounds);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			if (e.ClipRectangle.IsEmpty)
				return;
			
			Bitmap backBuffer = null;
			Graphics g = e.Graphics;
			Rectangle dirtyRect = e.ClipRectangle;

			try
			{
				if (_renderOffscreen)
				{
					// Regrown when either dimension is too small; a 300x200 buffer meeting a
					// 400x100 control becomes 400x100, then grows again for the next tall control.
					if (_largestOffscreenBitmap == null ||
						_largestOffscreenBitmap.Width < this.Width ||
						_largestOffscreenBitmap.Height < this.Height)
					{
						// Resize
						if (_largestOffscreenBitmap != null)
							_largestOffscreenBitmap.Dispose();
						_largestOffscreenBitmap = new Bitmap(this.Width, this.Height);
					}

					backBuffer = _largestOffscreenBitmap;
					// All drawing goes to the buffer, and only the dirty rectangle is copied to
					// the screen, which avoids flicker.
					g = Graphics.FromImage(_largestOffscreenBitmap);
				}

				PaintEventArgs newE = new System.Windows.Forms.PaintEventArgs(g, dirtyRect);
				RenderWithBackground(newE);

				// if we're drawing offscreen, this is when we draw the backbuffer back onto
				// the video display
				if (backBuffer != null)
					e.Graphics.DrawImage(backBuffer, dirtyRect.Left, dirtyRect.Top, dirtyRect, GraphicsUnit.Pixel);
			}
			catch(Exception excp)
			{
				// Paint failures are logged and swallowed so one bad control does not stop the
				// rest of the screen painting.
				if( _logIsErrorEnabled )
					_log.ErrorFormat("BaseControl.OnPaint() Failed {0}", excp.Message );
			}
			finally
			{
				// Only the Graphics made from the bitmap is disposed; the one passed in by the
				// paint event belongs to the caller.
				if (backBuffer != null)
					g.Dispose();
			}
			base.OnPaint (e);
		}

		
		protected virtual void RenderWithBackground(PaintEventArgs e)
		{
			if (_renderBackground)
				PaintBackground(e.Graphics, e.ClipRectangle, this);
			RenderForeground(e);
		}

		/// <summary>
		/// Left empty so the system erase does not flash before the shared background is drawn.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
			// do nothing, we'll do it ourselves
		}

		public static void PaintBackground(Graphics g, Rectangle clipRect, Control controlToPaint)
		{
			// walk up the control hierachy; asking each control if it's a background control.
			// stop when we find one (government taxation exemption?)
			// because some controls perform a 'big paint' at objects drawn outside their client rectangle
			// we need to identify both the original controlToPaint whose boundaries need redrawing and the
			// parent that knows how to redraw them.  We pass both to the background control.
			// We'll let the background control worry about the annoying 'control.Top' etc.. (getting the
			// handle is theoretically slow)
			for (Control c = controlToPaint; c != null; c = c.Parent)
			{
				IBackgroundControl backgroundControl = c as IBackgroundControl;
				if (backgroundControl != null)
				{
					backgroundControl.BackgroundPaint(g, clipRect, controlToPaint);
					return;
				}
			}
		}

		public object UserTag
		{
			get {return _userTag;}
			set { _userTag = value;}
		}



		protected override void Dispose( bool disposing )
		{
			base.Dispose (disposing);
			_disposed = true;
		}

		/// <summary>
		/// Depth-first search for a visible, enabled child that accepts the key; returns true at
		/// the first one that does.
		/// </summary>
		protected bool TranslateChild(char ascii, System.Windows.Forms.Control control)
		{
			if (!control.Visible || !control.Enabled)
				return false;

			foreach (Control child in control.Controls)
			{
				ITranslateKeyPress iTranslateKeyPress = child as ITranslateKeyPress;
				if (iTranslateKeyPress != null && child.Visible && child.Enabled && iTranslateKeyPress.Translate(ascii))
					return true;
				else if (TranslateChild(ascii, child))
					return true;
			}
			return false;
		}
	}
}
