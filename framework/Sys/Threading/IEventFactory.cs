using System.Threading;

namespace MelbeMex.Sys.Threading
{
	/// <summary>
	/// Creates the wait handles that threads (such as the ResponseTimer's) wait on. The
	/// configuration names the implementation (EventFactoryType).
	/// </summary>
	public interface IEventFactory
	{
		EventWaitHandle CreateEvent(bool initialState, bool manualReset);
	}
}
