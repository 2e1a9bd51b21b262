using MelbeMex.Transport.CE.API.Protocol.Base;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml.Serialization;
using log4net;
using MelbeMex.Transport.CE.Emulation;
using MelbeMex.Transport.CE.API.Protocol.Commands;
using MelbeMex.Transport.CE.Gui;
using MelbeMex.Transport.CE.API.Events;
using System.Security.Cryptography;
using MelbeMex.Transport.CE.API;

namespace MelbeMex.Transport.CE.Gui
{
	/// <summary>
	/// Hosts the top-level menu and one sub-menu per screen, and swaps the visible one whenever a
	/// screen is revealed.
	/// </summary>
	public class Menu : BaseControl
	{
        private static readonly ILog _log = LogManager.GetLogger(typeof(Menu));
        private static readonly string TOP_LEVEL_MENU = "TopLevelMenu";
        private static readonly string HOME_MENU_ITEM = "Main";

        private ScreenController _screenController;

        private Dictionary<string, SubMenu> _subMenus;
        private SubMenu _currentMenu;

        public Menu(ScreenController screenController)
		{
			_screenController = screenController;

			this.Resize += new System.EventHandler(this.Menu_Resize);


            _subMenus = new Dictionary<string, SubMenu>();
            _currentMenu = null;

            // The top-level menu uses -1 as its home position, so AddSubMenu's home-item handling
            // never applies to it.
            SubMenu m = new SubMenu(TOP_LEVEL_MENU, -1);
            m.OnMenuClick +=new SubMenu.SubMenuEvent(TopLevelMenuClick);
            _subMenus.Add(TOP_LEVEL_MENU, m);

            // This is a static event, so every Menu instance follows every screen reveal.
            Screen.OnRevealed += new Screen.ScreenEvent(ScreenRevealed);
		}

        public void AddMenuItem(string name, int position)
        {
            _subMenus[TOP_LEVEL_MENU].AddMenuItem(name, position);

            // Adding the item named "Main" also records its position, so ScreenRevealed can hide
            // or show it later.
            if (name.Equals(HOME_MENU_ITEM))
                _subMenus[TOP_LEVEL_MENU].MainMenuPosition = position;
        }

        public void AppendMenuItem(string name)
        {
            _subMenus[TOP_LEVEL_MENU].AppendMenuItem(name);
        }

        public void AddMenuCommandItem(string label, int position, string filename, string arguments, bool singleInstance, string loginProvider)
        {
            _subMenus[TOP_LEVEL_MENU].AddMenuCommandItem(label, position, filename, arguments, singleInstance, loginProvider);
        }


        public void AddSubMenu(SubMenu subMenu)
        {
            // A sub-menu with a name already in use replaces the old one, which first gets its
            // home item and click handler taken off.
            if (_subMenus.ContainsKey(subMenu.Name))
            {
                RemoveSubMenu(_subMenus[subMenu.Name]);
            }

            if (subMenu.MainMenuPosition != -1)
            {
                _log.DebugFormat("add main from {0}", subMenu.Name);
                // Sub-menus with a home position get a "Main" item, and clicking it leads back
                // through SubMenuClick.
                subMenu.AddMenuItem(HOME_MENU_ITEM, subMenu.MainMenuPosition);
                subMenu.OnMenuClick += new SubMenu.SubMenuEvent(SubMenuClick);
            }
            _log.DebugFormat("add {0}", subMenu.Name);
            _subMenus.Add(subMenu.Name, subMenu);

            SetBoundsForSubMenu(subMenu);
            // If the matching screen is already showing, the menu is swapped in now, since no
            // reveal event will come for it.
            if (_screenController.CurrentScreen != null && _screenController.CurrentScreen.Name.Equals(subMenu.Name))
            {
                ScreenRevealed(_screenController.CurrentScreen);
            }
        }

        public void RemoveSubMenu(SubMenu subMenu)
        {
            if (_subMenus.ContainsKey(subMenu.Name))
            {
                _log.DebugFormat("remove {0}", subMenu.Name);
                if (subMenu.MainMenuPosition != -1)
                {
                    _log.DebugFormat("remove main from {0}", subMenu.Name);
                    subMenu.RemoveMenuItem(HOME_MENU_ITEM, subMenu.MainMenuPosition);
                    subMenu.OnMenuClick -= new SubMenu.SubMenuEvent(SubMenuClick);
                }

                _subMenus.Remove(subMenu.Name);

                if (_screenController.CurrentScreen != null && _screenController.CurrentScreen.Name.Equals(subMenu.Name))
                {
                    ScreenRevealed(_screenController.CurrentScreen);
                }
            }
        }

        public void RemoveMenuItem(string name, int position)
        {
            _subMenus[TOP_LEVEL_MENU].RemoveMenuItem(name, position);
        }

        protected override void RenderForeground(PaintEventArgs e)
        {
        }

        protected override void Dispose(bool disposing)
        {
            // The static reveal event would otherwise keep this control and call it once disposed.
            Screen.OnRevealed -= new Screen.ScreenEvent(ScreenRevealed);
            base.Dispose(disposing);
        }

        private void Menu_Resize(object sender, EventArgs e)
        {
            foreach (SubMenu m in _subMenus.Values)
            {
                SetBoundsForSubMenu(m);
            }
        }

        private void SetBoundsForSubMenu(SubMenu menu)
        {
            // The sub-menu fills this control's bounds but is placed at the top left inside it.
            menu.Bounds = this.Bounds;
            menu.Left = 0;
            menu.Top = 0;
        }


        private void TopLevelMenuClick(string name)
        {
            _screenController.RevealScreen(name);
        }

        private void ScreenRevealed(Screen screen)
        {
            SubMenu menu;
            // Screens without their own sub-menu fall back to the top-level menu. The home item is
            // hidden only while the "Main" screen itself is showing.
            if (_subMenus.ContainsKey(screen.Name))
            {
                menu = _subMenus[screen.Name];
            }
            else
            {
                //top level menu
                menu = _subMenus[TOP_LEVEL_MENU];
                //take out the Home menu item...
                if (screen.Name.Equals(HOME_MENU_ITEM))
                {
                    menu.SetVisible(HOME_MENU_ITEM, menu.MainMenuPosition, false);
                }
                else
                {
                    menu.SetVisible(HOME_MENU_ITEM, menu.MainMenuPosition, true);
                }
            }

            // The control is only swapped when the menu actually changes. Otherwise just the page
            // is reset, so the control is not removed and re-added.
            if (_currentMenu == null || !_currentMenu.Name.Equals(menu.Name))
            {
                this.Controls.Remove(_currentMenu);
                menu.ResetMenuPage();
                this.Controls.Add(menu);
                _currentMenu = menu;
            }
            else
            {
                menu.ResetMenuPage();
            }
        }

        private void SubMenuClick(string name)
        {
            if (name.Equals(HOME_MENU_ITEM))
            {
                // Home goes to the initial screen when there is one. Without it, the top-level
                // menu is put back directly.
                Screen s = _screenController.GetInitialScreen();
                if (s != null)
                {
                    s.Reveal();
                }
                else
                {
                    this.Controls.Remove(_currentMenu);
                    _currentMenu = _subMenus[TOP_LEVEL_MENU];
                    _currentMenu.ResetMenuPage();
                    this.Controls.Add(_currentMenu);
                }
            }
        }
    }
}
