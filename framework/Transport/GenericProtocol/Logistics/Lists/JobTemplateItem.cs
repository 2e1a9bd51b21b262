using System.Collections.Generic;
using MelbeMex.Sys.IO;

namespace MelbeMex.Transport.GenericProtocol.Logistics.Lists
{
	/// <summary>
	/// A job template: the lists its job uses and its generic values.
	/// </summary>
	public class JobTemplateItem : IListItem
	{
		private int _itemId;
		private string _name;
		private List<ListId> _listIds = new List<ListId>();
		private JobTemplateGenericInfo _genericInfo = new JobTemplateGenericInfo();

		public JobTemplateItem()
		{
		}

		public int ItemId
		{
			get { return _itemId; }
			set { _itemId = value; }
		}

		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		public List<ListId> ListIds
		{
			get { return _listIds; }
		}

		public JobTemplateGenericInfo GenericInfo
		{
			get { return _genericInfo; }
			set { _genericInfo = value; }
		}

		public void Encode(ByteStreamWriter writer)
		{
			writer.Write4ByteInteger(_itemId);
			List.WriteString(writer, _name);
			writer.Write2ByteInteger(_listIds.Count);
			foreach (ListId listId in _listIds)
			{
				List.WriteListId(writer, listId);
			}
			// The title list id follows the counted ids, so Decode reads it only after all of
			// them.
			List.WriteListId(writer, _genericInfo.TitleListId);
		}

		public void Decode(ByteStreamReader reader)
		{
			_itemId = reader.Read4ByteInteger();
			_name = List.ReadString(reader);
			int count = reader.Read2ByteInteger();
			// Cleared and replaced so that decoding into a used item keeps no old ids or info.
			_listIds.Clear();
			for (int i = 0; i < count; i++)
			{
				_listIds.Add(List.ReadListId(reader));
			}
			_genericInfo = new JobTemplateGenericInfo();
			// A null title id is written as 0/0 and comes back as ListId(0,0), never null.
			_genericInfo.TitleListId = List.ReadListId(reader);
		}
	}
}
