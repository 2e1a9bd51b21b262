using MelbeMex.Sys.Services;

namespace MelbeMex.Transport.CE.API
{
	/// <summary>
	/// The service holding the data models.
	/// </summary>
	public interface IModelList : IService
	{
		IModel GetModel(string id);
	}
}
