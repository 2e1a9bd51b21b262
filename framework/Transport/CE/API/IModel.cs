namespace MelbeMex.Transport.CE.API
{
	/// <summary>
	/// A data model registered with the model list.
	/// </summary>
	public interface IModel
	{
		string Name { get; }
	}
}
