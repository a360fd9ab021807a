using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition;
using System.Windows.Input;
using TrayRunner.HotKeys;
using TrayRunner.Persistence;
using System.Windows.Forms;

namespace TrayRunner
{
    /// <summary>
    /// Loads plug-ins via MEF, builds the tray menu and restores and saves hot keys and plug-in
    /// settings.
    /// </summary>
    public class Composer
    {
        [ImportMany("TrayRunner.ITrayProgram")]
        public IEnumerable<ITrayProgram> Programs { get; set; }

        [ImportMany("TrayRunner.ITrayProgramPersistence")]
        public IEnumerable<ITrayProgramPersistence> PersistPrograms { get; set; } 

        public List<TrayMenuItem> MenuItems { get; private set; }
        
        

        string GetOptionsFileName(string name)
        {
            // A program named "Clock" is stored as "Clock.options.gz".
            return string.Format("{0}.options.gz", name);
        }

        NotificationIcon _icon;

        TrayMenuItem keyMenuItem;

        public HotKeyList HotKeys = new HotKeyList();

        public Composer(MainWindow Main)
        {
            try
            {
                // Any failure creating the tray icon is swallowed, leaving _icon null; the later
                // AddSubMenu calls are skipped then.
                _icon = new NotificationIcon(this, Main, Properties.Resources.Desktop);
            }
            catch (Exception) { }
            MenuItems = new List<TrayMenuItem>();
            
            
            
            // Compose the main program first

            WhichHotKey wh = new WhichHotKey(System.Windows.Forms.Keys.K, false);
            // The built-in entry sits outside MenuItems, so it is not shown in the settings tree
            // and is never saved.
            keyMenuItem = new TrayMenuItem("Main", "Show Hot Keys", showKeyList);            
            // Registered before plug-ins compose so its key is taken first.
            HotKeys.AddMenuItem(wh, keyMenuItem);

            // Compose two... this should initialize each and "kick them off"
            // because they should add HotKeys to the Main HotKey list
            Compose();

            // Run any persist programs
            foreach (ITrayProgramPersistence program in PersistPrograms)
            {
                try
                {
                    // Programs that return no settings type get no loading and no save handler.
                    if (program.PersistentSettingsType != null)
                    {
                        // May be null when no file exists yet or it could not be read.
                        program.PersistentSettings = SaveProperties.LoadObject(program.PersistentSettingsType, GetOptionsFileName(program.ProgramName));
                        program.OnSettingsSaved += new EventHandler(program_OnSettingsSaved);

                    }
                }
                catch (Exception) { }

            }
            // run everything
            foreach (ITrayProgram program in Programs)
            {                                
                program.OnStartup();
                // Run through the Tray menu items only after each one has been composed
                // This prevents any issues with un-composed hotkeys from not getting compposed
                // on the second round since we've added a number of programs to the REgisted keys
                // list.
                List<System.Windows.Forms.MenuItem> newMenu = new List<System.Windows.Forms.MenuItem>();
                foreach (KeyValuePair<string, EventHandler> kvp in program.TrayMenuItems)
                {
                    newMenu.Add(new System.Windows.Forms.MenuItem(kvp.Key, kvp.Value));
                    MenuItems.Add(new TrayMenuItem(program.ProgramName, kvp.Key, kvp.Value));
                }
                // Each submenu is inserted at index 0, so later programs appear above earlier
                // ones.
                if (_icon != null)
                    _icon.AddSubMenu(program.ProgramName, newMenu.ToArray());
            }

            // reload all the hotkeys from the stored properties
            if (TrayRunner.Properties.Settings.Default.Hotkeys != null)
            {
                foreach (string key in TrayRunner.Properties.Settings.Default.Hotkeys)
                {
                    // Stored entries are "Program/Event,Key", written by Shutdown; an entry
                    // without a comma throws here.
                    string[] theKey = key.Split(',');
                    string menuName = theKey[0];
                    string hotKey = theKey[1];
                    foreach (TrayMenuItem tmi in MenuItems)
                    {
                        // Entries whose program or event no longer exists are skipped.
                        if (tmi.Id == menuName)
                        {
                            this.HotKeys.AddMenuItem(hotKey, tmi);
                        }
                    }
                }
            }            
        }

        /// <summary>
        /// Program changed some properties... save them
        /// </summary>
        void program_OnSettingsSaved(object sender, EventArgs e)
        {
            ITrayProgramPersistence program = sender as ITrayProgramPersistence;
            if (program.PersistentSettings != null)
            {
                SaveProperties.SaveObject(program.PersistentSettings, GetOptionsFileName(program.ProgramName));
            }
        }

        public void test_Handler(object sender, System.Windows.RoutedEventArgs e)
        {
            System.Windows.Controls.MenuItem mi = e.OriginalSource as System.Windows.Controls.MenuItem;
            EventHandler eh = mi.Tag as EventHandler;
            // Runs the EventHandler stored in the clicked WPF menu item's Tag.
            eh(this, EventArgs.Empty);
        }



        public void Compose()
        {
            // An aggregate catalog that combines multiple catalogs
            var catalog = new AggregateCatalog();
            // Adds all the parts found in the same assembly as the Program class
            catalog.Catalogs.Add(new AssemblyCatalog(System.Reflection.Assembly.GetExecutingAssembly()));
            // Adds all the parts found in the Plugins directory
            catalog.Catalogs.Add(new DirectoryCatalog("Plugins"));

            // Create the CompositionContainer with the parts in the catalog
            var container = new CompositionContainer(catalog);
            // This object's imports are filled from every part found in the executing assembly and
            // the Plugins folder.
            // Fill the imports of this object
            try
            {
                container.ComposeParts(this);
            }
            catch (Exception ex)
            {
                // A composition failure is shown but not rethrown; an import left unset is empty,
                // so the start goes on without plug-ins.
                System.Windows.MessageBox.Show("EX:" + ex);
                Programs = Programs ?? new List<ITrayProgram>();
                PersistPrograms = PersistPrograms ?? new List<ITrayProgramPersistence>();
            }
           
        
        }

        public void Shutdown()
        {
            foreach (ITrayProgram program in Programs)
            {
                program.OnShutdown();
            }            
            foreach (ITrayProgramPersistence pprogram in PersistPrograms)
            {
                if (pprogram.PersistentSettings != null)
                {
                    SaveProperties.SaveObject(pprogram.PersistentSettings, GetOptionsFileName(pprogram.ProgramName));
                }
            }

            // The saved list is rebuilt from scratch, so bindings removed this session disappear.
            TrayRunner.Properties.Settings.Default.Hotkeys = new System.Collections.Specialized.StringCollection();

            // clear the hotkeys
            TrayMenuItem[] items = this.HotKeys.GetMenuItems();
            for (int i = 0; i < items.Length; ++i)
            {
                TrayMenuItem tmi = items[i];
                if (tmi.HotKey != null)
                {
                    // Released before exiting so the keys are no longer held by the system.
                    tmi.HotKey.unsetHotKey();

                    // The built-in key is re-registered in code at startup and so is not stored.
                    if (tmi != keyMenuItem)
                    {
                        // Written as "Id,Key", the form the constructor splits on a comma.
                        TrayRunner.Properties.Settings.Default.Hotkeys.Add(string.Format("{0},{1}", tmi.Id, tmi.HotKey.Key));
                    }
                }
            }

            TrayRunner.Properties.Settings.Default.Save();
        }

        public void showKeyList(object sender, EventArgs e)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            TrayMenuItem[] items = this.HotKeys.GetMenuItems();
            for (int i = 0; i < items.Length; ++i)
            {
                TrayMenuItem tmi = items[i];
                if (tmi.HotKey != null)
                {
                    sb.AppendFormat("{0} -> {1}\r\n", tmi.Id, tmi.HotKey.Key);
                }
            }

            // ServiceNotification shows the box even though the application has no visible window.
            System.Windows.MessageBox.Show(sb.ToString(), "Key List", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk , System.Windows.MessageBoxResult.OK, System.Windows.MessageBoxOptions.ServiceNotification);
        }

    }
}
