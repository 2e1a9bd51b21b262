using MelbeMex.Sys.Services;
using MelbeMex.Transport.CE.API.Events;

namespace MelbeMex.Transport.CE.API
{
	/// <summary>
	/// The list model (list download and caching); it runs and raises POI alerts.
	/// </summary>
	public interface IListModel : IModel, IRunnable, IAlertCreator
	{
	}
}
