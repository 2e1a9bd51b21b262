using System.Drawing;
using System.Collections;
using System.Windows.Forms;

using MelbeMex.Transport.CE.Core;

namespace MelbeMex.Transport.CE.Gui
{
	/// <summary>
	/// Screen of label/value rows below the title; derived classes add rows in BuildInfoCells.
	/// </summary>
	public class BaseInformationScreen : BaseTitledScreen
	{
		protected InformationList _infoList;
		protected ArrayList _cells;
		protected int _labelWidth = 200;
		protected bool _createList = true;

		public BaseInformationScreen(string name) : base(name)
		{
			// The resize handler is attached in both constructors only when a list will be made,
			// since it sizes the list.
			this.Resize +=new System.EventHandler(this.BaseCommsScreen_Resize);
		}

		public BaseInformationScreen(string name, bool createList) : base(name)
		{
			_createList = createList;
			if (_createList)
				this.Resize +=new System.EventHandler(this.BaseCommsScreen_Resize);
		}

		private void BaseCommsScreen_Resize(object sender, System.EventArgs e)
		{
			if (_infoList == null)
				return;

			// Uses the title-adjusted ClientRectangle, so the list starts below the title.
			_infoList.Bounds = ClientRectangle;
		}

		public override IScrollableControl ScrollableControl
		{
			get
			{
				return _infoList;
			}
		}

		public override void Configure(ScreenController screenController, Sys.Config.IConfigSection config)
		{
			this._screenController = screenController;
			base.Configure (screenController, config);

			if (!_createList)
				return;

			// Created in Configure, not the constructor, so the list is null until Configure runs.
			_infoList = new InformationList(1, false, false);
			Controls.Add(this._infoList);
			_infoList.Visible = true;

			_infoList.SetHeader(
				new IInformationCell[]{new HorizontalLineCell(5)});


			_cells = new ArrayList();

			// Rows are added before RefreshList; rows added afterwards appear only after
			// RefreshList is called again.
			BuildInfoCells();

			RefreshList();
		}

		public void RefreshList()
		{
			_infoList.SetList((IInformationCell[])_cells.ToArray(typeof(IInformationCell)));
		}

		protected TextCell AddInfo(string title)
		{
			return AddInfo(title, "Cell");
		}

		protected TextCell CreateLabelCell(string title, string fontId)
		{
			// Font and brush keys come from the prefix, e.g. "Cell" gives "CellLabel".
			return new TextCell(title, Consts.Fonts[fontId + "Label"], Consts.Brushes[fontId + "Label", "White"],
			                Alignment.Left, Rectangle.Empty, _labelWidth, -1);
		}

		/// <summary>
		/// Each row is a label of width _labelWidth followed by an empty value cell; the value cell
		/// is returned so callers can set its text later.
		/// </summary>
		protected TextCell AddInfo(string title, string fontId)
		{
			FlowLayoutManager flm = new FlowLayoutManager();
			flm.Add(CreateLabelCell(title, fontId));

			TextCell t = new TextCell("", Consts.Fonts[fontId + "Data"], Consts.Brushes[fontId + "Data", "White"]);
			flm.Add(t);
			_cells.Add(flm);
			
			return t;
		}

		protected void StartNewGroup()
		{
			_cells.Add(new HorizontalLineCell(5));
		}

		protected void StartNewGroup(string header)
		{
			_cells.Add(new HorizontalLineCell(5));
			_cells.Add(new TextCell(header, Consts.Fonts["CellHeader"], Consts.Brushes["CellHeader", "Yellow"],
			                    Alignment.Left, new Rectangle(0,10,0,0), 200 , -1));
		}

		protected virtual void BuildInfoCells()
		{
		}

		public void AddCell(IInformationCell cell)
		{
			_cells.Add(cell);
		}
	}
}
