using System.Threading;

namespace MelbeMex.Sys.Threading
{
	/// <summary>
	/// Creates unnamed .NET events.
	/// </summary>
	public class EventFactory : IEventFactory
	{
		public EventFactory()
		{
		}

		public EventWaitHandle CreateEvent(bool initialState, bool manualReset)
		{
			// With manualReset the event stays signalled until Reset. Otherwise it releases one
			// waiter and resets itself.
			return new EventWaitHandle(initialState, manualReset ? EventResetMode.ManualReset : EventResetMode.AutoReset);
		}
	}
}
