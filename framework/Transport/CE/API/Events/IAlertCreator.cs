namespace MelbeMex.Transport.CE.API.Events
{
	/// <summary>
	/// Something that raises alerts for the screen controller to show.
	/// </summary>
	public interface IAlertCreator
	{
		event AlertCreatorEvent AddAlert;
		event AlertCreatorEvent RemoveAlert;
	}
}
