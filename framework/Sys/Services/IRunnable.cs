namespace MelbeMex.Sys.Services
{
	/// <summary>
	/// A service or provider that ServicesList.Start runs once everything is initialised.
	/// </summary>
	public interface IRunnable
	{
		void Run();
	}
}
