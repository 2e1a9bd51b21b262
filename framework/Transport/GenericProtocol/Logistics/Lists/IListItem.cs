using MelbeMex.Sys.IO;

namespace MelbeMex.Transport.GenericProtocol.Logistics.Lists
{
	/// <summary>
	/// One entry of a list. Each kind writes and reads all its values, so a list can be sent and
	/// saved whole.
	/// </summary>
	public interface IListItem
	{
		int ItemId { get; }
		string Name { get; }
		void Encode(ByteStreamWriter writer);
		void Decode(ByteStreamReader reader);
	}
}
