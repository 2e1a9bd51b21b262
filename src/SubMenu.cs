using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using log4net;

using MelbeMex.Sys.Services;
using MelbeMex.Transport.CE.API;
using MelbeMex.Transport.CE.Core.Security;

namespace MelbeMex.Transport.CE.Gui
{
	/// <summary>
	/// A menu of buttons in numbered slots (0-6, the colour keys Color0-Color6), laid out along
	/// the longer side of the control. Several items may share a slot: the last visible one added
	/// is shown. Clicking an item raises OnMenuClick with its name; a command item starts its
	/// program instead.
	/// </summary>
	public class SubMenu : BaseControl
	{
		private static readonly ILog _log = LogManager.GetLogger(typeof(SubMenu));

		private const int SLOT_COUNT = 7;

		public delegate void SubMenuEvent(string name);

		public event SubMenuEvent OnMenuClick;

		/// <summary>
		/// One button of the menu; the command fields are set for command items only.
		/// </summary>
		private class MenuItem
		{
			public string Name;
			public int Position;
			public bool Visible = true;
			public PictureButton Button;
			public bool IsCommand;
			public string FileName;
			public string Arguments;
			public bool SingleInstance;
			public string LoginProvider;
			public Process Process;
		}

		private List<MenuItem> _items = new List<MenuItem>();
		private int _mainMenuPosition;

		public SubMenu(string name, int mainMenuPosition)
		{
			Name = name;
			_mainMenuPosition = mainMenuPosition;
			Resize += new EventHandler(SubMenu_Resize);
		}

		/// <summary>
		/// Slot of the "Main" (home) item, -1 for none.
		/// </summary>
		public int MainMenuPosition
		{
			get { return _mainMenuPosition; }
			set { _mainMenuPosition = value; }
		}

		#region Items
		public void AddMenuItem(string name, int position)
		{
			if (FindItem(name, position) != null)
			{
				return;
			}
			MenuItem item = new MenuItem();
			item.Name = name;
			item.Position = position;
			AddItem(item);
		}

		/// <summary>
		/// Adds the item in the first slot that holds nothing.
		/// </summary>
		public void AppendMenuItem(string name)
		{
			int position = 0;
			while (SlotUsed(position))
			{
				position++;
			}
			AddMenuItem(name, position);
		}

		/// <summary>
		/// An item that starts fileName with arguments: only once at a time when singleInstance,
		/// and only with a user logged in to loginProvider when that is not empty (otherwise it
		/// starts that provider's login).
		/// </summary>
		public void AddMenuCommandItem(string label, int position, string filename, string arguments, bool singleInstance, string loginProvider)
		{
			MenuItem item = new MenuItem();
			item.Name = label;
			item.Position = position;
			item.IsCommand = true;
			item.FileName = filename;
			item.Arguments = arguments;
			item.SingleInstance = singleInstance;
			item.LoginProvider = loginProvider;
			AddItem(item);
		}

		public void RemoveMenuItem(string name, int position)
		{
			MenuItem item = FindItem(name, position);
			if (item == null)
			{
				return;
			}
			_items.Remove(item);
			Controls.Remove(item.Button);
			item.Button.Dispose();
			LayoutItems();
		}

		public void SetVisible(string name, int position, bool visible)
		{
			MenuItem item = FindItem(name, position);
			if (item != null)
			{
				item.Visible = visible;
				LayoutItems();
			}
		}

		/// <summary>
		/// Shows the menu from its start; all slots fit on one page, so this lays the buttons out
		/// afresh.
		/// </summary>
		public void ResetMenuPage()
		{
			LayoutItems();
		}

		private void AddItem(MenuItem item)
		{
			KeyCodesASCII key = KeyCodesASCII.None;
			if (item.Position >= 0 && item.Position < SLOT_COUNT)
			{
				key = KeyCodesASCII.Color0 + item.Position;
			}
			item.Button = new PictureButtonColor(key, PictureButtonColor.ButtonColor.White, item.Name, Consts.Ints["MenuTextSize"]);
			item.Button.UserTag = item;
			item.Button.Click += new EventHandler(Item_Click);
			_items.Add(item);
			Controls.Add(item.Button);
			LayoutItems();
		}

		private MenuItem FindItem(string name, int position)
		{
			foreach (MenuItem item in _items)
			{
				if (item.Position == position && item.Name == name)
				{
					return item;
				}
			}
			return null;
		}

		private bool SlotUsed(int position)
		{
			foreach (MenuItem item in _items)
			{
				if (item.Position == position)
				{
					return true;
				}
			}
			return false;
		}
		#endregion

		#region Layout
		private void SubMenu_Resize(object sender, EventArgs e)
		{
			LayoutItems();
		}

		/// <summary>
		/// Centres each shown button in its slot; slots split the longer side equally.
		/// </summary>
		private void LayoutItems()
		{
			int slots = SLOT_COUNT;
			foreach (MenuItem item in _items)
			{
				slots = Math.Max(slots, item.Position + 1);
			}
			bool horizontal = Width >= Height;
			int slotSize = (horizontal ? Width : Height) / slots;

			Dictionary<int, MenuItem> shown = new Dictionary<int, MenuItem>();
			foreach (MenuItem item in _items)
			{
				if (item.Visible && item.Position >= 0)
				{
					shown[item.Position] = item;
				}
			}
			foreach (MenuItem item in _items)
			{
				PictureButton button = item.Button;
				MenuItem slotItem;
				button.Visible = shown.TryGetValue(item.Position, out slotItem) && slotItem == item;
				if (horizontal)
				{
					button.Location = new Point(item.Position * slotSize + (slotSize - button.Width) / 2, (Height - button.Height) / 2);
				}
				else
				{
					button.Location = new Point((Width - button.Width) / 2, item.Position * slotSize + (slotSize - button.Height) / 2);
				}
			}
		}

		protected override void RenderForeground(PaintEventArgs e)
		{
		}
		#endregion

		#region Clicks
		private void Item_Click(object sender, EventArgs e)
		{
			MenuItem item = (MenuItem)((PictureButton)sender).UserTag;
			if (item.IsCommand)
			{
				RunCommand(item);
			}
			else if (OnMenuClick != null)
			{
				OnMenuClick(item.Name);
			}
		}

		private void RunCommand(MenuItem item)
		{
			if (item.LoginProvider != null && item.LoginProvider.Length > 0)
			{
				LoginService loginService = ServicesList.Instance["LoginService"] as LoginService;
				if (loginService != null)
				{
					IUser[] users = loginService.UsersLoggedIn(item.LoginProvider);
					if (users == null || users.Length == 0)
					{
						_log.InfoFormat("{0}: nobody logged in to {1}, starting login", item.Name, item.LoginProvider);
						loginService.Login(item.LoginProvider, null, null);
						return;
					}
				}
			}

			if (item.SingleInstance && item.Process != null && !item.Process.HasExited)
			{
				_log.InfoFormat("{0} is already running", item.FileName);
				return;
			}

			try
			{
				ProcessStartInfo startInfo = new ProcessStartInfo(item.FileName, item.Arguments);
				startInfo.UseShellExecute = false;
				item.Process = Process.Start(startInfo);
				_log.InfoFormat("Started {0} {1}", item.FileName, item.Arguments);
			}
			catch (Exception ex)
			{
				_log.ErrorFormat("Cannot start {0}: {1}", item.FileName, ex.Message);
			}
		}
		#endregion
	}
}
