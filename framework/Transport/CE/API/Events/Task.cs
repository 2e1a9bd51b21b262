namespace MelbeMex.Transport.CE.API.Events
{
	/// <summary>
	/// A job that owns the screen for a while (e.g. the login screen). The screen controller keeps
	/// one current task: a new task replaces it only when of higher priority; restartable tasks that
	/// lose are restarted later.
	/// </summary>
	public class Task
	{
		public delegate void TaskEvent(Task task);

		/// <summary>
		/// Asks the creator to resume the task; it returns false when the task cannot restart.
		/// </summary>
		public delegate bool TaskRestartedEvent(Task task);

		/// <summary>
		/// Timeout value of a task that never times out.
		/// </summary>
		public const int NO_TIMEOUT = -1;

		private TaskPriority _priority;
		private int _timeout;
		private string _name;
		private bool _taskRestartable;

		public event TaskEvent TaskFinished;
		public event TaskEvent TaskStopped;
		public event TaskRestartedEvent TaskRestarted;

		public Task(TaskPriority priority, int timeoutMilliseconds, string name, bool restartable)
		{
			_priority = priority;
			_timeout = timeoutMilliseconds;
			_name = name;
			_taskRestartable = restartable;
		}

		#region Properties

		public string Name
		{
			get { return _name; }
		}

		/// <summary>
		/// Timeout in milliseconds, or NO_TIMEOUT.
		/// </summary>
		public int Timeout
		{
			get { return _timeout; }
		}

		public TaskPriority Priority
		{
			get { return _priority; }
		}

		public bool TaskRestartable
		{
			get { return _taskRestartable; }
		}

		#endregion

		#region Actions

		/// <summary>
		/// The creator has finished the task.
		/// </summary>
		public void FinishTask()
		{
			TaskEvent handler = TaskFinished;
			if (handler != null)
			{
				handler(this);
			}
		}

		/// <summary>
		/// The task is stopped from outside (a higher priority task, a timeout).
		/// </summary>
		public void StopTask()
		{
			TaskEvent handler = TaskStopped;
			if (handler != null)
			{
				handler(this);
			}
		}

		/// <summary>
		/// Resumes a stopped task; false when nobody resumes it.
		/// </summary>
		public bool RestartTask()
		{
			TaskRestartedEvent handler = TaskRestarted;
			if (handler != null)
			{
				return handler(this);
			}
			return false;
		}

		#endregion

		#region Operators

		/// <summary>
		/// True when a is of the same or a higher priority than b (Priority0 is the highest).
		/// </summary>
		public static bool operator >=(Task a, Task b)
		{
			return a._priority <= b._priority;
		}

		/// <summary>
		/// True when a is of the same or a lower priority than b.
		/// </summary>
		public static bool operator <=(Task a, Task b)
		{
			return a._priority >= b._priority;
		}

		#endregion
	}
}
