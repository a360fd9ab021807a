/*
 * Loads tray plugins into separate AppDomains and passes their menus back to the host.
 * ITrayProgramLoader is created inside the target domain by createITrayProgramLoader, and callers
 * hold a remoting proxy to it. ProbeAssembly loads an assembly in a throwaway domain, collects one
 * PluginInformation per marked type and unloads the domain. LoadPlugin keeps its domain, creates
 * the plugin and swaps each menu handler for menuEventHandler, which dispatches clicks by item
 * name.
 */
using System;
using System.Windows.Forms;
using System.Reflection;
using System.Collections;
using System.Diagnostics;
using System.IO;

namespace TrayRunnerFramework
{
	[Serializable]
	public class ITrayProgramLoader : MarshalByRefObject
	{		
		private ITrayProgram _program;

		private Hashtable menuItemLookup;
		private TrayMenuItem[] _menuItems;

		/// <summary>
		/// name goes to AppDomain.Load, so it is an assembly name, not a file path; the loader and
		/// plugin run inside ad.
		/// </summary>
		public static ITrayProgramLoader LoadPlugin(AppDomain ad, string name)
		{
			ITrayProgramLoader tpl = createITrayProgramLoader(ad);
			tpl.loadDll(name);
			return tpl;
		}

		public static void ProbeAssembly(string applicationBase, string assemblyName, out AssemblyName fullAssemblyName, out Hashtable plugins)
		{
			AppDomain pluginDomain = CreateDomain(applicationBase, assemblyName, false);

			try
			{
				ITrayProgramLoader tpl = createITrayProgramLoader(pluginDomain);
				// Drops the last four characters, e.g. "Clock.dll" becomes "Clock", so a file name
				// with a four-character extension is expected.
				string name = assemblyName.Substring(0, assemblyName.Length - 4);
				tpl.probeDll(name, out fullAssemblyName, out plugins);
			}
			finally
			{
				// Runs even when probing throws. The out values have already come back by
				// serialization, since AssemblyName, Hashtable and PluginInformation are
				// serializable.
				AppDomain.Unload(pluginDomain);
			}
		}

		private void probeDll(string name, out AssemblyName fullAssemblyName, out Hashtable plugins)
		{
			Assembly loaded = AppDomain.CurrentDomain.Load(name);
			fullAssemblyName = loaded.GetName();

			plugins = new Hashtable();

			Type[] foundTypes = loaded.GetTypes();
			for(int loop=0;loop<foundTypes.Length;loop++)
			{
				Type testType = foundTypes[loop];
				object[] attributes = testType.GetCustomAttributes(typeof(TrayProgramAttribute),true);

				// Exactly one attribute is required here, while ContextClass accepts any nonzero
				// count.
				if (attributes.Length == 1)
				{
					TrayProgramAttribute tpa = (TrayProgramAttribute) attributes[0];

					PluginInformation pi = new PluginInformation();
					pi.TypeName = testType.Name;
					pi.Name = tpa.ProgramName;
					pi.Description = tpa.Description;
					
					if (tpa.IconFileName != null)
					{
						string[] resources = loaded.GetManifestResourceNames();
						for(int loop2=0;loop2<resources.Length;loop2++)
						{
							string resName = resources[loop2];
							// If several resources end with the icon name, the last one read
							// replaces the earlier bytes.
							if (resName.ToLower().EndsWith(tpa.IconFileName.ToLower()))
							{
								Stream iconStream = loaded.GetManifestResourceStream(resName);
								byte[] iconBytes = new byte[iconStream.Length];
								iconStream.Read(iconBytes, 0, iconBytes.Length);
								pi.PluginIcon = iconBytes;
							}
						}
					}
					
					// Keyed by the short type name, so two marked types with the same name in
					// different namespaces make Add throw.
					plugins.Add(testType.Name, pi);

					Trace.WriteLine("Plugins:" + plugins.Count);
				}
			}
		}

		public static AppDomain CreateDomain(string applicationBase, string name, bool shadowCopyFiles)
		{
			AppDomainSetup domainInfo = new AppDomainSetup();
			
			System.IO.FileInfo fi = new System.IO.FileInfo(applicationBase);
			domainInfo.ApplicationName = name;
			domainInfo.ApplicationBase = applicationBase;
			string localAppData = System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

			domainInfo.CachePath = System.IO.Path.Combine(localAppData, "TrayRunner"); 

			AppDomain ad = AppDomain.CreateDomain(name, null, domainInfo);

			if (shadowCopyFiles)
			{
				// Shadow copying runs the assembly from a cached copy under CachePath, leaving the
				// file in applicationBase free to be replaced.
				ad.SetShadowCopyPath(applicationBase);
				ad.SetShadowCopyFiles();
			}
			return ad;
		}

		private static ITrayProgramLoader createITrayProgramLoader(AppDomain ad)
		{
			// The target domain loads this framework assembly by its full name, and NonPublic lets
			// it reach the private constructor. Unwrap returns a proxy because the class derives
			// from MarshalByRefObject.
			System.Runtime.Remoting.ObjectHandle oh = (System.Runtime.Remoting.ObjectHandle)ad.CreateInstance(System.Reflection.Assembly.GetExecutingAssembly().FullName, "TrayRunnerFramework.ITrayProgramLoader", false, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.CreateInstance, null, new object[0], null, null, null);
			ITrayProgramLoader tpl = (ITrayProgramLoader)oh.Unwrap();
			return tpl;
		}


		private ITrayProgramLoader()
		{
		}

		private void loadDll(string dllName)
		{
		// Maps each menu item name to the plugin's own handler, which stays in this domain.
		menuItemLookup = new Hashtable();
		
		Assembly loaded = AppDomain.CurrentDomain.Load(dllName);

		_assemblyName = loaded.GetName();

		bool validTypeAvailable = false;

		Type[] foundTypes = loaded.GetTypes();
		for(int loop=0;loop<foundTypes.Length;loop++)
		{
			Type testType = foundTypes[loop];
			object[] attributes = testType.GetCustomAttributes(typeof(TrayProgramAttribute),true);

			if (attributes.Length == 1)
			{
				validTypeAvailable = true;

				_program = (ITrayProgram)System.Activator.CreateInstance(testType);
				
				_menuItems = new TrayMenuItem[_program.TrayMenu.Length] ;

				for(int loop2=0; loop2 < _menuItems.Length; loop2++)
				{
					// The replacement handler targets this loader, a MarshalByRefObject, so once
					// the item is serialized to the host the delegate calls back through the proxy
					// into this domain.
					menuItemLookup.Add(_program.TrayMenu[loop2].Name, _program.TrayMenu[loop2].MenuEventHandler); 
					//leave out the eventhandler and use my own, building up on it.
					TrayMenuItem tmi = new TrayMenuItem(_program.TrayMenu[loop2].Name
						,new System.EventHandler(menuEventHandler)); //Making a new one
					_menuItems[loop2] = tmi;
				}
			}
		}

		// Thrown only after every type has been checked.
		if (!validTypeAvailable)
			throw new Exception("Not a TrayRunner plugin");
		}

		/// <summary>
		/// sender is either a MenuItem whose Text is the key, or the key string itself. A name
		/// missing from menuItemLookup yields null, and Invoke then throws. The plugin's handler
		/// receives this loader as sender.
		/// </summary>
		public void menuEventHandler(object sender, System.EventArgs e)
		{
			string senderName = null;

			if (sender is System.Windows.Forms.MenuItem)
			{
				senderName = ((System.Windows.Forms.MenuItem)sender).Text;
			}
			else
			{
				senderName = (string) sender;
			}

			EventHandler eh = (System.EventHandler) menuItemLookup[senderName];
			eh.Invoke(this,e);
		}

		/// <summary>
		/// A null lease never expires, so host proxies stay connected however long the tray sits
		/// idle.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			return null;
		}

		/* Properties */
		public TrayMenuItem[] MenuItems
		{
			get
			{
				return _menuItems;
			}
		}

		public AssemblyName AssemblyName
		{
			get
			{
				return _assemblyName;
			}
			set
			{
				_assemblyName = value;
			}
		}

		private AssemblyName _assemblyName;

		public string TypeName
		{
			get
			{
				return _typeName;
			}
			set
			{
				_typeName = value;
			}
		}
		private string _typeName;

		public void OnShutdown()
		{
			_program.OnShutdown();
		}
	}

	/// <summary>
	/// Implemented by the type carrying TrayProgramAttribute; hosts build their menu from TrayMenu
	/// and call OnShutdown on exit.
	/// </summary>
	public interface ITrayProgram
	{
		TrayMenuItem[] TrayMenu
		{
			get;
		}

		void OnShutdown();
	}



}

namespace TrayRunnerFramework
{
	/// <summary>
	/// The marked type is created with Activator.CreateInstance(Type), so it needs a public
	/// parameterless constructor. IconFileName is matched against manifest resource names.
	/// </summary>
	public class TrayProgramAttribute : System.Attribute
	{
		private string _programName =null;

		public TrayProgramAttribute(string programName, string iconFileName)
		{
			_programName = programName;
			_iconFileName = iconFileName;
		}

		public string ProgramName
		{
			get
			{
				return _programName;
			}
		}

		private string _iconFileName;
		public string IconFileName
		{
			get
			{
				return _iconFileName;
			}
			set
			{
				_iconFileName = value;
			}
		}

		private string _description;
		public string Description
		{
			get
			{
				return _description;
			}
			set
			{
				_description = value;
			}
		}

	}

	/// <summary>
	/// Serializable, so it is copied by value into the calling domain; Name doubles as the key that
	/// menuEventHandler looks up.
	/// </summary>
	[Serializable]
	public class TrayMenuItem /* used by helper classes for interop. can't use events + marshal by ref object */
	{
		public TrayMenuItem(string name, System.EventHandler menuEventHandler)
		{
			_name = name;
			_menuEventHandler = menuEventHandler;
		}

		private string _name;
		public string Name
		{
			get
			{
				return _name;
			}
		}

		private System.EventHandler _menuEventHandler;
		public System.EventHandler MenuEventHandler
		{
			get
			{
				return _menuEventHandler;
			}
		}
	}
}
