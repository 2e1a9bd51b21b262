using MelbeMex.Sys.IO;

namespace MelbeMex.Transport.GenericProtocol.Logistics.Lists
{
	/// <summary>
	/// A list of points of interest that all belong to one category: an item of a category list,
	/// found by its item id or its unique key.
	/// </summary>
	public class PoiList : List
	{
		private ListId _categoryListId;
		private int _categoryListItemId;
		private int _categoryListItemUniqueKey;

		public PoiList() : base(ListTypes.Poi)
		{
		}

		public ListId CategoryListId
		{
			get { return _categoryListId; }
			set { _categoryListId = value; }
		}

		public int CategoryListItemId
		{
			get { return _categoryListItemId; }
			set { _categoryListItemId = value; }
		}

		public int CategoryListItemUniqueKey
		{
			get { return _categoryListItemUniqueKey; }
			set { _categoryListItemUniqueKey = value; }
		}

		protected override void EncodeValues(ByteStreamWriter writer)
		{
			WriteNullableListId(writer, _categoryListId);
			writer.Write4ByteInteger(_categoryListItemId);
			writer.Write4ByteInteger(_categoryListItemUniqueKey);
		}

		protected override void DecodeValues(ByteStreamReader reader)
		{
			_categoryListId = ReadNullableListId(reader);
			_categoryListItemId = reader.Read4ByteInteger();
			_categoryListItemUniqueKey = reader.Read4ByteInteger();
		}
	}
}
