namespace MelbeMex.Transport.CE.API.Events
{
	/// <summary>
	/// Priority of a task; Priority0 is the highest.
	/// </summary>
	public enum TaskPriority
	{
		Priority0,
		Priority1
	}
}
