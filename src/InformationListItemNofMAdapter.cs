namespace MelbeMex.Transport.CE.Gui
{
	public class InformationListItemNofMAdapter
	{
		private InformationList _informationList;
		public InformationListItemNofMAdapter(InformationList informationList, ItemNofMControl itemNofMControl)
		{
			_informationList = informationList;
			_informationList.Changed += new ScrollableEvent(_informationList_Changed);
			_itemNofMControl = itemNofMControl;
		}

		private void _informationList_Changed(IScrollableControl scrollableControl)
		{
			// The top index is zero-based, and the next page index is exclusive, so it is already
			// the one-based last shown: top 10 and next 17 give "11 to 17".
			_itemNofMControl.IndexStart = _informationList.GetTopIndex() + 1;
			_itemNofMControl.IndexEnd = _informationList.GetNextPageIndex();
			_itemNofMControl.Count = _informationList.List.Length;
		}

		private ItemNofMControl _itemNofMControl;
	}
}
