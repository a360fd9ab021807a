/*
 * Tracks the menu items that hold a system hot key, together with the hidden window the keys are
 * registered against. Adding a key wraps it in a SystemHotKey tied to the item's handler and
 * stores it on the item. Removing a key unregisters it and drops the item. Lookups go through
 * TrayMenuItem equality, which compares Id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace TrayRunner.HotKeys
{
    public class HotKeyList
    {

        /// <summary>
        /// One hidden window, made with the list, serves every hot key registered through it.
        /// </summary>
        TrayRunner.Win32.DummyWindowWithEvent _dummyWindow;
        List<TrayMenuItem> _list = new List<TrayMenuItem>();

        public HotKeyList()
        {
            _dummyWindow = new TrayRunner.Win32.DummyWindowWithEvent();
        }
               

        public void AddMenuItem(string HotKey, TrayMenuItem MenuItem)
        {

            // Parses the text form that is read back from saved settings.
            WhichHotKey whKey = new WhichHotKey(HotKey);
            AddMenuItem(whKey, MenuItem);
        }


        public void AddMenuItem(WhichHotKey HotKey, TrayMenuItem MenuItem)
        {           

            SystemHotKey systemHotKey = new SystemHotKey(_dummyWindow, HotKey, MenuItem.EventHandler, MenuItem.EventName);

            _list.Add(MenuItem);
            MenuItem.HotKey = systemHotKey;
        }

        public void RemoveHotKey(TrayMenuItem MenuItem)
        {
            SystemHotKey systemHotKey = MenuItem.HotKey;
            // The item must currently hold a hot key; otherwise systemHotKey is null here.
            systemHotKey.unsetHotKey();
            MenuItem.HotKey = null;

            // Removal uses TrayMenuItem.Equals, so the first entry with the same Id goes.
            _list.Remove(MenuItem);
        }

        public bool ContainsMenuItem(TrayMenuItem MenuItem)
        {
            return _list.Contains(MenuItem);

        }

        public bool ContainsHotKey(SystemHotKey HotKey)
        {
            return ContainsHotKey(HotKey.Key);
        }

        public bool ContainsHotKey(WhichHotKey HotKey)
        {
            foreach (TrayMenuItem item in _list)
            {
                // Every listed item has a HotKey, because AddMenuItem sets it when adding.
                if (item.HotKey.Key.Equals(HotKey))
                {
                    return true;
                }
            }
            return false;
        }

        public TrayMenuItem[] GetMenuItems()
        {
            // A copy, so callers may unbind items while looping over the result.
            return _list.ToArray();
        }

        public SystemHotKey GetKey(TrayMenuItem MenuItem)
        {
            return MenuItem.HotKey;

        }

      
    }
}
