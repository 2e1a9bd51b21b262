using System.Collections.Generic;
using System.IO;

namespace MelbeMex.Transport.GenericProtocol.Logistics.Lists
{
	/// <summary>
	/// A list sent by the back office: its id and version, its kind and its items.
	/// </summary>
	public interface IList
	{
		ListId Id { get; }
		ListTypes ListType { get; }
		List<IListItem> ListItems { get; }
		void Decode(byte[] rawData, ref int offset);
		void Encode(Stream stream);
	}
}
