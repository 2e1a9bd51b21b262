namespace MelbeMex.Transport.CE.API.Events
{
	/// <summary>
	/// Something that creates tasks for the screen controller to arbitrate.
	/// </summary>
	public interface ITaskCreator
	{
		event TaskCreated NewTaskCreated;

		/// <summary>
		/// The task running now, or null.
		/// </summary>
		Task CurrentTask { get; }
	}
}
