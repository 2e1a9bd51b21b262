namespace MelbeMex.Transport.CE.Gui
{
	using System;
	using System.Collections;
	using System.Threading;

	/// <summary>
	/// Blocking stack: Pop waits until an item is pushed or the stack is disposed, and returns null
	/// once disposed.
	/// </summary>
	public class AtomicStack : IDisposable
	{
		private Stack _stack;
		private AutoResetEvent _pushEvent;
		private readonly object _sync = new object();

		public AtomicStack()
		{
			_stack = new Stack();
			// stack is empty initially
			_pushEvent = new AutoResetEvent(false);
		}

		public object Pop()
		{
			// The empty check and the pop run under the lock. A thread that wakes to find the item
			// taken by another waits again; one that leaves items behind, or finds the stack
			// disposed, sets the event again so the next waiting thread wakes too.
			while (true)
			{
				lock(_sync)
				{
					if (_stack == null || _stack.Count > 1)
						_pushEvent.Set();
					if (_stack == null)
						return null;
					if (_stack.Count > 0)
						return _stack.Pop();
				}
				// wait for item to be pushed
				_pushEvent.WaitOne();
			}
		}

		public void Push(object o)
		{
			lock(_sync)
			{
				if (_stack != null)
				{
					_stack.Push(o);
					// signal that item pushed to thread(s)
					_pushEvent.Set();
				}
			}
		}

		public void Dispose()
		{
			Clear();
			lock(_sync)
			{
				_stack = null;
			}
			if (_pushEvent != null)
			{
				// Setting the event wakes a thread blocked in Pop so it sees the null stack, sets
				// the event for the next one and returns. The event stays open, as threads still
				// waking wait on it.
				_pushEvent.Set();
			}
		}

		public void Clear()
		{
			if (_stack != null)
			{
				lock(_sync)
				{
					if (_stack.Count > 0)
						_stack.Clear();
					_stack = new Stack();
				}
			}
		}
	}
}
