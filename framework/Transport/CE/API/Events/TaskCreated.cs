namespace MelbeMex.Transport.CE.API.Events
{
	/// <summary>
	/// A task creator created a new task.
	/// </summary>
	public delegate void TaskCreated(Task task);
}
