namespace MelbeMex.Transport.CE.API
{
	/// <summary>
	/// Driver points (score) model.
	/// </summary>
	public interface IDriverPoints
	{
		event DriverCurrentPointsChanged OnDriverPointsChanged;

		int CurrentScore { get; set; }
	}
}
