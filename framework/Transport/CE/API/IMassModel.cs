using MelbeMex.Transport.GenericProtocol.Logistics.Lists;

namespace MelbeMex.Transport.CE.API
{
	/// <summary>
	/// Mass declaration model.
	/// </summary>
	public interface IMassModel : IModel
	{
		ListId MassSchemeListID { get; }
	}
}
