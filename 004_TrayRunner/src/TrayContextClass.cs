/*
 * Runs the tray application: it builds the notify icon and its menu, loads saved settings, and
 * hosts plugins, each wrapped in an AppDomainInformation keyed by plugin name. Plugins come first
 * from saved .plugin files, then from scanning each plugin directory, and domainFiles skips
 * assemblies already loaded. An active plugin gets a submenu and global hot keys rebuilt from
 * saved "plugin/item" entries, and its activation and deactivation events add and remove both. On
 * thread exit, shutdown writes the hot keys, each plugin's state and the settings back to disk.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.Drawing;
using System.Reflection;
using System.IO;
using System.Text;
using System.Collections;
using TrayRunner.Win32;
using TrayRunner.HotKeys;
using TrayRunnerFramework;
using System.Runtime;

namespace TrayRunner
{
	/// <summary>
	/// Summary description for SystemTrayContext.
	/// </summary>
	public class TrayContextClass : ApplicationContext
	{
		private NotifyIcon notifyIcon;
		private ContextMenu contextMenu;
		private Icon icon;
		private Timer iconTimer = new Timer();

		private DummyWindowWithEvent dummyWindow;
		/// <summary>
		/// Maps plugin name to AppDomainInformation. Hashtable.Add throws on a duplicate name,
		/// which createAppDomain catches and logs.
		/// </summary>
		private Hashtable domains = new Hashtable();

		/// <summary>
		/// Full paths of assemblies that already have a domain, so discoverNewPlugins probes a file
		/// only once.
		/// </summary>
		private ArrayList domainFiles = new ArrayList();

		private TrayRunnerProperties props;
		private ConfigForm cf = null;

		private ArrayList loadedPlugins = new ArrayList();

		/// <summary>
		/// Maps hot key name to SystemHotKey. Plugin keys are named "PluginName/MenuItemName"; the
		/// built-in "Show Key List" entry is never saved by shutdown.
		/// </summary>
		private Hashtable hotKeys = new Hashtable();


		public TrayContextClass(string[] args)
		{
			// Hooked first, so shutdown persists state when the message loop of this context
			// exits.
			ThreadExit +=new EventHandler(TrayContextClass_ThreadExit);

			Assembly a = Assembly.GetExecutingAssembly();
			FileInfo f = new FileInfo(a.Location);

			notifyIcon = new NotifyIcon();

			icon = new Icon(a.GetManifestResourceStream("TrayRunner.desktop.ico"));

			notifyIcon.Icon = icon;
			notifyIcon.DoubleClick += new EventHandler(onConfig);

			contextMenu = new ContextMenu(new MenuItem[] {
															 new MenuItem("-"),
															 new MenuItem("Show Key List", new EventHandler(showKeyList)),
															 new MenuItem("Config", new EventHandler(onConfig)),
															 new MenuItem("Close", new EventHandler(onClose))
														 });
			notifyIcon.ContextMenu = contextMenu;
			notifyIcon.Visible=true;

			props = (TrayRunnerProperties)SaveProperties.LoadObject("TrayRunner.config");

			if (props == null)
			{
				props = new TrayRunnerProperties();
			}

			// Only the second argument is read as a plugin directory; the first is the one Main
			// compares with -restart. The added directory is saved with props at shutdown.
			if (args.Length > 1)
			{
				props.PluginDirectories.Add(args[1]);
			}

			if (props.PluginDirectories.Count == 0)
			{
				MessageBox.Show("Please Set a plugins directory");
			}

			Process thisProcess = Process.GetCurrentProcess();
				
			// The list includes this process, so a count above one means another copy with the
			// same name is running; Environment.Exit ends the process at once.
			Process[] processes = Process.GetProcessesByName(thisProcess.ProcessName);
			if(processes.Length > 1 )
			{
				MessageBox.Show("Already Running! Please check the system tray.");
				Environment.Exit(1);
			}
			
			
			dummyWindow = new DummyWindowWithEvent();

			// The built-in key lists all registered keys; it is created before any plugin key.
			WhichHotKey key = new WhichHotKey("Ctrl + Alt + F1");
			SystemHotKey hotKey = new SystemHotKey(dummyWindow, key, new EventHandler(showKeyList),"Hot Key List");
			hotKeys.Add("Show Key List",hotKey);

			// Saved plugins load before directories are scanned, so their paths are already in
			// domainFiles when discoverNewPlugins runs. A failure for one plugin is shown, and the
			// loop goes on.
			foreach(string pi in props.Plugins)
			{
				try
				{
					PluginInformation p = (PluginInformation)SaveProperties.LoadObject(pi + ".plugin");
					createAppDomain(p.AssemblyFile,p);
				}
				catch (Exception pe)
				{
					MessageBox.Show("Plugin Exception:" + pe);
				}
			}

			foreach (string dirName in props.PluginDirectories)
			{
				discoverNewPlugins(dirName);
			}


			iconTimer.Interval = 60000;
			iconTimer.Tick  += new EventHandler(iconTimer_Tick);
			iconTimer.Enabled = true;
			 
		}


		private void showKeyList(object sender, EventArgs e)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("Current Hot Keys\n");
			foreach(string key in hotKeys.Keys)
			{
				SystemHotKey hk = (SystemHotKey)hotKeys[key];
				sb.AppendFormat("KEY: {0} -> {1}\n",key,hk.Key);
			}
			// ServiceNotification shows the box on the active desktop even though no form owns it.
			MessageBox.Show(sb.ToString(),"Current Hot Keys",MessageBoxButtons.OK,MessageBoxIcon.Information,MessageBoxDefaultButton.Button1,MessageBoxOptions.ServiceNotification);
		}

		/// <summary>
		/// Called from ThreadExit. Hot keys are written first; then each domain becomes a
		/// Name.plugin file, and its name goes into props.Plugins, the list the constructor reads
		/// on the next start.
		/// </summary>
		private void shutdown()
		{
			// Saved keys of active plugins are rebuilt from the live table; an inactive plugin's
			// keys are not in it, so its saved ones are kept.
			foreach(string key in new ArrayList(props.HotKeys.Keys))
			{
				// The plugin name is the part before '/', so "Notes/Open" looks up domain "Notes".
				// A key whose plugin is not loaded (null) is dropped as well.
				AppDomainInformation domain = (AppDomainInformation)domains[key.Split('/')[0]];
				if (domain == null || domain.IsActive)
				{
					props.HotKeys.Remove(key);
				}
			}
			foreach(string key in hotKeys.Keys)
			{
				if (key != "Show Key List")
				{
					SystemHotKey hk = (SystemHotKey)hotKeys[key];
					// The key is stored as its WhichHotKey text, which loadHotKeysFromAppDomain
					// parses again.
					props.HotKeys.Add(key,hk.Key.ToString());
				}
			}


			// Rebuilt from domains below, so a plugin that failed to load in this run is no longer
			// listed.
			props.Plugins.Clear();

			foreach (AppDomainInformation domain in domains.Values)
			{
				PluginInformation plugin = new PluginInformation();
				plugin.AssemblyFile = domain.AssemblyFile;
				plugin.AssemblyName = domain.AssemblyName;
				plugin.Name = domain.Name;
				plugin.TypeName = domain.TypeName;
				plugin.IsActive = domain.IsActive;
				if (domain.Plugin.PluginIcon != null)
				{
					plugin.PluginIcon = domain.Plugin.PluginIcon;
				}

				SaveProperties.SaveObject(plugin, plugin.Name + ".plugin");
				props.Plugins.Add(plugin.Name);
				// Cleared only after IsActive was copied, so the saved flag keeps the state from
				// before shutdown.
				domain.IsActive = false;
			}

			SaveProperties.SaveObject(props,"TrayRunner.config");

		}

		
		private void onClose(object sender, EventArgs e)
		{
			Application.Exit();
		}


		/// <summary>
		/// MultiDomain lets assemblies be loaded domain-neutral and shared across the plugin
		/// AppDomains.
		/// </summary>
		[STAThread]
		[LoaderOptimizationAttribute(LoaderOptimization.MultiDomain)]
		public static void Main(string[] args)
		{
			// With -restart, the constructor's same-name process check runs only after a
			// one-second pause.
			if (args.Length > 0 && args[0] == "-restart")
			{
				System.Threading.Thread.Sleep(1000);
			}
			Application.Run(new TrayContextClass(args));
		}



		#region disable form

		/// <summary>
		/// Probes each .exe and .dll in the top directory only, except the framework assembly. The
		/// extension test is case-sensitive, and a file that fails only writes a trace line.
		/// </summary>
		internal void discoverNewPlugins(string dirName)
		{
			DirectoryInfo dir = new DirectoryInfo(dirName);
			if (dir.Exists)
			{
				FileInfo[] files = dir.GetFiles();
				foreach (FileInfo file in files)
				{
					if (file.Extension == ".exe" || file.Extension == ".dll")
					{
						if (file.Name != "TrayRunnerFramework.dll") 
						{
						
							Hashtable trayPlugins;
							AssemblyName assemblyName;
						
							try
							{
							
								if (! domainFiles.Contains(file.FullName))
								{
								
									// Returns the plugin descriptions found in the file as a
									// Hashtable; each becomes its own domain, so one file can
									// yield several plugins.
									ITrayProgramLoader.ProbeAssembly(file.Directory.FullName, file.Name, out assemblyName, out trayPlugins);

									foreach (PluginInformation plugin in trayPlugins.Values)
									{
										createAppDomain(file,plugin);
									}
								}
							
							}
							catch(Exception ex)
							{
								System.Diagnostics.Trace.WriteLine("EX:" + ex);
							}
						
						}
					}
				}
			}
		}
		#endregion
		
		/// <summary>
		/// Registers the domain under its plugin name and file path, then loads hot keys before
		/// menu items if the plugin is active. Event hooks are attached last.
		/// </summary>
		private void createAppDomain(FileInfo file, PluginInformation plugin)
		{
			try
			{
				AppDomainInformation adi = new AppDomainInformation(file,plugin);
				domains.Add(plugin.Name, adi);
				domainFiles.Add(file.FullName);

				if (adi.IsActive)
				{
					loadHotKeysFromAppDomain(adi);
					loadTrayMenuItemsFromAppDomain(adi);
				}

				adi.ActivateAppDomain +=new EventHandler(adi_ActivateAppDomain);
				adi.DeactivateAppDomain +=new EventHandler(adi_DeactivateAppDomain);
			}
			catch (FileNotFoundException fe)
			{
				// Debug output is compiled out of release builds; other errors go to Trace.
				System.Diagnostics.Debug.WriteLine("EX:" + fe);
			}
			catch (Exception e)
			{
				System.Diagnostics.Trace.WriteLine(String.Format("EX loading {0} -> {1}\n{2}",file.DirectoryName,plugin.Name,e.ToString()));
			}
		}

		/// <summary>
		/// For each saved key whose part before '/' equals this plugin's name, finds the menu item
		/// with the name after '/' and registers a SystemHotKey that calls that item's handler. A
		/// saved entry for an item the plugin lacks is left unused.
		/// </summary>
		private void loadHotKeysFromAppDomain(AppDomainInformation adi)
		{
			foreach(string key in props.HotKeys.Keys)
			{
				string[] parts = key.Split('/');
				if (parts[0] == adi.Name)
				{

					for(int i = 0; i < adi.TrayMenu.Length; i++)
					{
						if (adi.TrayMenu[i].Name == parts[1])
						{
							WhichHotKey w = new WhichHotKey((string)props.HotKeys[key]);
							SystemHotKey shk = new SystemHotKey(dummyWindow, w, adi.TrayMenu[i].MenuEventHandler,adi.TrayMenu[i].Name);
							hotKeys.Add(key,shk);
						}
					}

				}

			}
		}

		/// <summary>
		/// Keys are collected first and removed after the loop, because a Hashtable can't change
		/// while it is enumerated. The "/" suffix keeps plugin "Note" from matching "Notes/Open".
		/// </summary>
		private void unloadHotKeysFromAppDomain(AppDomainInformation adi)
		{
			ArrayList itemsToDelete = new ArrayList();
			foreach( string key in hotKeys.Keys)
			{
				if ( key.StartsWith(adi.Name + "/") )
				{
					SystemHotKey shk = (SystemHotKey)hotKeys[key];
					shk.unsetHotKey();
					itemsToDelete.Add(key);
				}
			}

			foreach(string key in itemsToDelete)
			{
				hotKeys.Remove(key);
			}
		}


		#region menu

		private void loadTrayMenuItemsFromAppDomain(AppDomainInformation adi)
		{
			MenuItem parentMenu = new MenuItem(adi.Name);

			// Inserted at index 0, so the most recently loaded plugin is listed first, above the
			// separator and fixed items.
			this.contextMenu.MenuItems.Add(0, parentMenu);

			if (adi.TrayMenu == null || adi.TrayMenu.Length == 0) 
			{
				parentMenu.Click += new EventHandler(newMenu_Click);
			} 
			else
			{
				for (int i = 0; i < adi.TrayMenu.Length; i++) 
				{

					MenuItem newMenu = new MenuItem(adi.TrayMenu[i].Name, new EventHandler(adi.TrayMenu[i].MenuEventHandler.Invoke));

					parentMenu.MenuItems.Add(newMenu);
				}
			}
		}

		private void unloadTrayMenuItemsFromAppDomain(AppDomainInformation adi)
		{
			for (int i = 0; i < this.contextMenu.MenuItems.Count; i++)
			{
				if (this.contextMenu.MenuItems[i].Text == adi.Name)
				{
					this.contextMenu.MenuItems.RemoveAt(i);
					// Re-checks the index the next item shifted into; with "Notes" at 0 and 1,
					// both are removed.
					i--;
				}
			}
		}

		private void newMenu_Click(object sender, EventArgs e)
		{
			MessageBox.Show("No menu items available for this class");
		}
		#endregion


		private void onConfig(object sender, EventArgs e)
		{

			// A new form is built whenever none is visible, sharing the same domains, hotKeys and
			// directory list objects. ShowDialog is modal, so this call returns when the form
			// closes.
			if (cf == null || cf.Visible == false)
			{
				cf = new ConfigForm(dummyWindow,domains,hotKeys,props.PluginDirectories);
				cf.NewPlugin +=new NewPluginEventHandler(cf_NewPlugin);
				cf.NewPluginDirectory +=new NewPluginDirectoryEventHandler(cf_NewPluginDirectory);
				cf.ShowDialog();
			} 
			else
			{
				cf.BringToFront();
			}


		}

		private void TrayContextClass_ThreadExit(object sender, EventArgs e)
		{
			shutdown();
			notifyIcon.Visible=false;
		}

		private void cf_NewPlugin(object sender, NewPluginEventArgs e)
		{
			System.Diagnostics.Trace.WriteLine("New Plugin");
		}

		private void cf_NewPluginDirectory(object sender, EventArgs e)
		{
			
		}

		private void cf_NewPluginDirectory(object sender, NewPluginDirectoryEventArgs e)
		{
			// A directory added in the config form is scanned at once; directories from the
			// settings are scanned at startup.
			discoverNewPlugins(e.Directory);
		}


		/// <summary>
		/// On activation, menu items are added before hot keys; on deactivation, keys are released
		/// before menu items.
		/// </summary>
		private void adi_ActivateAppDomain(object sender, EventArgs e)
		{
			AppDomainInformation adi = (AppDomainInformation)sender;
			loadTrayMenuItemsFromAppDomain(adi);
			loadHotKeysFromAppDomain(adi);
		}


		private void adi_DeactivateAppDomain(object sender, EventArgs e)
		{
			AppDomainInformation adi = (AppDomainInformation)sender;
			unloadHotKeysFromAppDomain(adi);
			unloadTrayMenuItemsFromAppDomain(adi);
		}

		private void iconTimer_Tick(object sender, EventArgs e)
		{
			// Runs each minute (Interval 60000 ms) and reassigns the same icon.
			notifyIcon.Icon=icon;
		}
	}
}
