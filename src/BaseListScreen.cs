using System.Drawing;
using System.Collections;
using System.Windows.Forms;

using MelbeMex.Transport.CE.Core;

namespace MelbeMex.Transport.CE.Gui
{
	/// <summary>
	/// Screen with a thin separator, a selectable multi-column list and an item N of M indicator.
	/// </summary>
	public class BaseListScreen : BaseTitledScreen
	{
		protected InformationList _list;
		protected ArrayList _cells;
		protected int _columns;

		private ItemNofMControl _itemNofM;
		private InformationList _header;
		
		public event InformationList.CellEvent CellSelected;

		public BaseListScreen(string title, int columns) : base(title)
		{
			_columns = columns;
			Resize += new System.EventHandler(BaseListScreen_Resize);
		}

		public override void Configure(ScreenController screenController, Sys.Config.IConfigSection configSection)
		{
			base.Configure(screenController, configSection);

			// Separator
			this._header = new InformationList(1, false, false);
			_header.SetHeader( new IInformationCell[]{new HorizontalLineCell()} );
			_header.Visible = true;
			this.Controls.Add(_header);
	
			// Job
			_list = new InformationList(_columns, true, true);
			_list.CellSelected += new InformationList.CellEvent(listCellSelected);
			Controls.Add(_list);

			// ItemNofM
			_itemNofM = new ItemNofMControl();
			Controls.Add(_itemNofM);

			// The adapter is not stored; it keeps the list and indicator in step through its own
			// wiring.
			new InformationListItemNofMAdapter(_list, _itemNofM);
		}

		void listCellSelected(InformationList informationList, IInformationCell informationCell)
		{
			if (CellSelected!=null)
				CellSelected(informationList, informationCell);
		}

		private void BaseListScreen_Resize(object sender, System.EventArgs e)
		{
			// Resize can fire before Configure has created the child controls.
			if (_list == null)
				return;

			// OK
			Rectangle rec = ClientRectangle;
			// The separator takes a 5-pixel strip at the top of the area below the title, and the
			// list fills the rest.
			rec.Height = 5;
			_header.Bounds = rec;

			// Job
			Rectangle jobRect = this.ClientRectangle;
			jobRect.X = jobRect.X;
			jobRect.Width = jobRect.Width ;
			jobRect.Y = rec.Bottom;
			jobRect.Height -= rec.Height;
			_list.Bounds = jobRect;

			Rectangle itemNofMRect = this.ClientRectangle;
			int width = Consts.Ints["ItemNofMWidth"];
			// The indicator is pinned to the right edge at the title's Y, inside the title band,
			// and is 50 pixels tall.
			itemNofMRect.X = itemNofMRect.Width - width;
			itemNofMRect.Width = width;
			itemNofMRect.Y = DEFAULT_Y_START;
			itemNofMRect.Height = 50;
			_itemNofM.Bounds = itemNofMRect;
		}

		public override IScrollableControl ScrollableControl
		{
			get
			{
				return this._list;
			}
		}

	}
}
