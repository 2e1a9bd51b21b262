using MelbeMex.Sys.IO;

namespace MelbeMex.Transport.GenericProtocol.Logistics.Lists
{
	/// <summary>
	/// A part of a part library, with the question list asked for it (id 0 for none).
	/// </summary>
	public class PartItem : IListItem
	{
		private int _itemId;
		private string _name;
		private ListId _questionList;

		public PartItem()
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

		public ListId QuestionList
		{
			get { return _questionList; }
			set { _questionList = value; }
		}

		public void Encode(ByteStreamWriter writer)
		{
			writer.Write4ByteInteger(_itemId);
			List.WriteString(writer, _name);
			List.WriteListId(writer, _questionList);
		}

		public void Decode(ByteStreamReader reader)
		{
			_itemId = reader.Read4ByteInteger();
			_name = List.ReadString(reader);
			_questionList = List.ReadListId(reader);
		}
	}
}
