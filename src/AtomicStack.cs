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
			// The empty check runs outside the lock, so two waiting threads may both wake for one
			// push; the locked recheck below makes the loser return null.
			while (_stack != null && _stack.Count == 0)
				// wait for item to be pushed
				_pushEvent.WaitOne();
			lock(_sync)
			{
				if (_stack != null && _stack.Count > 0)
					return _stack.Pop();
			}
			return null;
		}

		public void Push(object o)
		{
			if (_stack != null)
			{
				_stack.Push(o);
				// signal that item pushed to thread(s)
				_pushEvent.Set();
			}
		}

		public void Dispose()
		{
			Clear();
			_stack = null;
			if (_pushEvent != null)
			{
				// Setting the event before closing it wakes a thread blocked in Pop so it sees the
				// null stack and returns.
				_pushEvent.Set();
				_pushEvent.Close();
				_pushEvent = null;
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
