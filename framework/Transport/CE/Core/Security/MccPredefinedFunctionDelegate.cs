using MelbeMex.Transport.GenericProtocol.Logistics.PreDefinedFunction;

namespace MelbeMex.Transport.CE.Core.Security
{
	/// <summary>
	/// The MCC asks the unit to start (or stop) a predefined function with its parameters.
	/// </summary>
	public delegate void MccPredefinedFunctionDelegate(PredefinedFunction function, bool start, byte[] parameters);
}
