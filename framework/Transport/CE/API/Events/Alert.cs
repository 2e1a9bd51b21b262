namespace MelbeMex.Transport.CE.API.Events
{
	/// <summary>
	/// Something to show the driver when no task owns the screen. The screen controller starts the
	/// highest priority alert; the creator shows it and finishes it. Equality is by reference
	/// unless a subclass overrides Equals/GetHashCode.
	/// </summary>
	public class Alert
	{
		public delegate void AlertEvent(Alert alert);

		private AlertPriority _priority;
		private string _name;
		private bool _switchOnScreen;
		private AlertStatus _status = AlertStatus.Start;

		public event AlertEvent AlertStarted;
		public event AlertEvent AlertFinished;

		public Alert(AlertPriority priority, string name, bool switchOnScreen)
		{
			_priority = priority;
			_name = name;
			_switchOnScreen = switchOnScreen;
		}

		#region Properties

		public string Name
		{
			get { return _name; }
		}

		public AlertPriority Priority
		{
			get { return _priority; }
		}

		/// <summary>
		/// Start until the creator acknowledges the start (AcknowledgedStart) or shows it (Showing);
		/// Stopped once finished.
		/// </summary>
		public AlertStatus Status
		{
			get { return _status; }
			set { _status = value; }
		}

		/// <summary>
		/// The screen is switched on (and undimmed) when the alert starts.
		/// </summary>
		public bool SwicthOnScreen
		{
			get { return _switchOnScreen; }
		}

		#endregion

		#region Actions

		/// <summary>
		/// The screen controller starts the alert; the creator's AlertStarted handler shows it and
		/// sets its status.
		/// </summary>
		public void StartAlert()
		{
			AlertEvent handler = AlertStarted;
			if (handler != null)
			{
				handler(this);
			}
		}

		/// <summary>
		/// The alert is done: status Stopped, then AlertFinished.
		/// </summary>
		public void FinishAlert()
		{
			_status = AlertStatus.Stopped;
			AlertEvent handler = AlertFinished;
			if (handler != null)
			{
				handler(this);
			}
		}

		#endregion
	}
}
