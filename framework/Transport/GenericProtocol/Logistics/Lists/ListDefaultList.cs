using System.Collections.Generic;

namespace MelbeMex.Transport.GenericProtocol.Logistics.Lists
{
	/// <summary>
	/// The lists a fleet uses by default (for example its POI lists), by id and version.
	/// </summary>
	public class ListDefaultList
	{
		private ListFleetDefaultsMultiTypes _type;
		private List<ListId> _lists = new List<ListId>();

		public ListDefaultList()
		{
		}

		public ListFleetDefaultsMultiTypes Type
		{
			get { return _type; }
			set { _type = value; }
		}

		public List<ListId> Lists
		{
			get { return _lists; }
		}
	}
}
