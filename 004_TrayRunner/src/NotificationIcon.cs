/*
 * Owns the tray icon and its context menu. The menu starts as a separator, Show/Hide and Close.
 * Each AddSubMenu inserts at the top, so program submenus sit above the separator, with the latest
 * one first. Double-click and Show/Hide toggle a single SettingsWindow, which is rebuilt after
 * every close; Close shuts the main window.
 */
using System.Windows;

namespace TrayRunner
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;

	class NotificationIcon
	{
		private NotifyIcon _icon=null;
        private SettingsWindow _settingsWindow = null;
        private MainWindow _main = null;
        private Composer _composer;

		/// <summary>
		/// Public constructor
		/// </summary>
		public NotificationIcon(Composer Compose, MainWindow Main, System.Drawing.Icon IconImage)
		{
            _main = Main;
            _composer = Compose;
  				
			_icon = new NotifyIcon();
			_icon.Icon = IconImage;
			_icon.Visible = true;
			_icon.MouseDoubleClick += new MouseEventHandler(ContextMenu_ShowHide);
            
            _icon.ContextMenu = new ContextMenu();
            MenuItem mi = new MenuItem("Close", new EventHandler(ContextMenu_Close));
            _icon.ContextMenu.MenuItems.Add(mi);
            
            mi = new MenuItem("Show/Hide", new EventHandler(ContextMenu_ShowHide));

            // Inserted at index 0, ahead of Close.
            _icon.ContextMenu.MenuItems.Add(0, mi);

            mi = new MenuItem("-");
            // Also inserted at 0, so the order becomes separator, Show/Hide, Close.
            _icon.ContextMenu.MenuItems.Add(0, mi);

		}

        private void ContextMenu_ShowHide(object sender, EventArgs e){


            if (_settingsWindow == null)
            {
                _settingsWindow = new SettingsWindow(_composer);
                _settingsWindow.Closed += new EventHandler(_settingsWindow_Closed);
            }
            if (!_settingsWindow.IsVisible)
            {
                _settingsWindow.Show();
            }
            else
            {
                // Closing raises Closed, which clears the field; a closed WPF window cannot be
                // shown again, so the next toggle builds a new one.
                _settingsWindow.Close();
            }            
        }

        void _settingsWindow_Closed(object sender, EventArgs e)
        {
            _settingsWindow = null;
          }


        private void ContextMenu_Close(object sender, EventArgs e)
        {
            _main.Close();
        }

        public void AddSubMenu(string SubMenuName, MenuItem[] Children)
        {
            MenuItem mi = new MenuItem(SubMenuName);
            // Index 0 puts each new submenu above the earlier ones and above the separator.
            _icon.ContextMenu.MenuItems.Add(0, mi);
            foreach (MenuItem child in Children)
            {
                mi.MenuItems.Add(child);
            }

        }
	}
}
