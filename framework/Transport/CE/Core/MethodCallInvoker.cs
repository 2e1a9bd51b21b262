namespace MelbeMex.Transport.CE.Core
{
	/// <summary>
	/// A call queued through UISafeInvoker; the arguments are passed on as given.
	/// </summary>
	public delegate void MethodCallInvoker(object[] arguments);
}
