using System;
using System.Windows.Forms;
using log4net;

namespace MelbeMex.Transport.CE.Core
{
	/// <summary>
	/// Queues calls onto the thread of the shell's main control: the one set as Control, else the
	/// program's first open form. Until there is such a control with its handle, calls run directly
	/// on the caller's thread. A failing call is logged, never thrown.
	/// </summary>
	public class UISafeInvoker
	{
		private static readonly ILog _log = LogManager.GetLogger(typeof(UISafeInvoker));
		private static readonly UISafeInvoker _instance = new UISafeInvoker();

		private Control _control;

		private UISafeInvoker()
		{
		}

		public static UISafeInvoker Instance
		{
			get { return _instance; }
		}

		/// <summary>
		/// The control whose thread runs the queued calls; by default the first open form.
		/// </summary>
		public Control Control
		{
			get { return _control ?? (System.Windows.Forms.Application.OpenForms.Count > 0 ? System.Windows.Forms.Application.OpenForms[0] : null); }
			set { _control = value; }
		}

		/// <summary>
		/// Queues the call onto the control's thread, even from that thread.
		/// </summary>
		public void BeginInvoke(MethodCallInvoker invoker, params object[] arguments)
		{
			Control control = Control;
			if (control == null || control.IsDisposed || !control.IsHandleCreated)
			{
				Invoke(invoker, arguments);
				return;
			}
			control.BeginInvoke(new MethodInvoker(delegate { Invoke(invoker, arguments); }));
		}

		/// <summary>
		/// Runs the call at once when already on the control's thread, else queues it there.
		/// </summary>
		public void BeginInvokeIfRequired(MethodCallInvoker invoker, params object[] arguments)
		{
			Control control = Control;
			if (control != null && !control.IsDisposed && control.IsHandleCreated && control.InvokeRequired)
			{
				control.BeginInvoke(new MethodInvoker(delegate { Invoke(invoker, arguments); }));
				return;
			}
			Invoke(invoker, arguments);
		}

		private static void Invoke(MethodCallInvoker invoker, object[] arguments)
		{
			try
			{
				invoker(arguments);
			}
			catch (Exception ex)
			{
				_log.Error(string.Format("Invoked call {0} failed", invoker.Method.Name), ex);
			}
		}
	}
}
