/*
 * Keeps one plugin's assembly loaded in its own AppDomain while IsActive is true, and unloaded
 * while it is false. Setting IsActive or Name goes through setDomainState. On activation it
 * creates the domain, loads the ITrayProgramLoader, caches its menu items and assembly name,
 * raises ActivateAppDomain and starts watching the assembly's folder. A change to the assembly
 * file starts a one-second one-shot timer, whose handler asks the user and, on Yes, toggles
 * IsActive off and on to reload. Deactivation calls OnShutdown, unloads the domain, raises
 * DeactivateAppDomain and drops the watcher and timer.
 */
using System;
using System.IO;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;
using System.Diagnostics;
using System.Windows.Forms;
using System.Reflection;
using System.Threading;
using System.Runtime.Remoting;
using System.Security.Permissions;
using TrayRunnerFramework; 


namespace TrayRunner
{
	/// <summary>
	/// Makes transfering AppDomain infromation easier
	/// </summary>
	[Serializable]	public class AppDomainInformation
	{
		private AssemblyName _assemblyName;
		/// <summary>
		/// Get Assembly Name
		/// </summary>
		public AssemblyName AssemblyName
		{
			get { return _assemblyName; }
			set { _assemblyName = value; }
		}

		private void setDomainState()
		{
			// Returns only while both the assembly file and the name are unset; either one is
			// enough to go on.
			if(_assemblyFile==null && _name==null) return;
			if(!_isActive) 
			{
				if(_program!=null) 
				{
					// An exception in any unload step is traced and skips the steps after it, so a
					// failing Unload leaves _domain, _program and the watcher in place.
					try
					{	
						// OnShutdown runs before Unload, while the plugin's domain still exists; a
						// failing OnShutdown is written to Trace and the domain is unloaded all the same.
						try { Program.OnShutdown(); }
						catch(Exception ex) { System.Diagnostics.Trace.WriteLine("EX:" + ex); }
						AppDomain.Unload(_domain);
						_domain = null;
						_program = null;
						// Handlers run after the domain is gone, so Program and Domain are already
						// null when they see this object.
						if(DeactivateAppDomain!=null)
						{
							DeactivateAppDomain(this, EventArgs.Empty);
						}
						_fileSystemWatcher.Dispose();
						_fileSystemWatcher = null;
						_fileSystemTimer.Stop();
						_fileSystemTimer = null;
					}
					catch(Exception ex) 
					{
						System.Diagnostics.Trace.WriteLine("EX:" + ex);
					}
				}
			}
			else
			{
				// Requires AssemblyFile to have been set already, since loadDomain and the watcher
				// both read the path fields it fills.
				loadDomain();
				if(ActivateAppDomain!=null)
				{
					ActivateAppDomain(this, EventArgs.Empty);
				}
				// Watches the whole assembly directory; _fileSystemWatcher_Changed filters for the
				// assembly's own file name.
				_fileSystemWatcher = new FileSystemWatcher();
				_fileSystemWatcher.Path = _assemblyFile.DirectoryName;
				_fileSystemWatcher.EnableRaisingEvents = true;
				_fileSystemWatcher.Changed+=new FileSystemEventHandler(_fileSystemWatcher_Changed);
				
				// One-shot timer (AutoReset false) of one second; it is started by the watcher's
				// Changed handler, not here.
				_fileSystemTimer = new System.Timers.Timer(1000);
				_fileSystemTimer.AutoReset = false;
				_fileSystemTimer.Elapsed+=new System.Timers.ElapsedEventHandler(_fileSystemTimer_Elapsed);
			}
		}

		internal event EventHandler ActivateAppDomain;
		internal event EventHandler DeactivateAppDomain;

		private string _name = null;
		/// <summary>
		/// Get/Set Name of Assembly
		/// </summary>
		public string Name
		{
			get { return this._name; }
			set { this._name = value; setDomainState(); }
		}

		private bool _isActive = false;
		/// <summary>
		/// Get/Set IsActive of AppDomain
		/// </summary>
		public bool IsActive
		{
			get { return this._isActive; }
			set {
				// Assigning the same value again does nothing, so setDomainState runs only on a
				// real switch.
				if(value == this._isActive)	return;
				this._isActive = value;
				setDomainState();
			}
		}

		private FileInfo _assemblyFile = null;
		private string _assemblyDirectory = null;
		private string _assemblyFileName = null;
		/// <summary>
		/// Get/Set AssemnblyFile of AppDomain
		/// </summary>
		public FileInfo AssemblyFile 
		{
			get { return _assemblyFile; }
			set 
			{ 
				_assemblyFile = value; 
				_assemblyDirectory = _assemblyFile.DirectoryName;
				// File name without its extension: for Foo.dll, 7 - 4 characters gives Foo, the
				// form that CreateDomain and LoadPlugin receive.
				_assemblyFileName =  _assemblyFile.Name.Substring(0, _assemblyFile.Name.Length - _assemblyFile.Extension.Length);
			}
		}

		private string _typeName;
		/// <summary>
		/// Get/Set Type Name of AppDomain
		/// </summary>
		public string TypeName 
		{
			get { return _typeName; }
			set { _typeName = value; }
		}

		private AppDomain _domain;
		public AppDomain Domain
		{
			get { return _domain; }
		}

		private ITrayProgramLoader _program;
		public ITrayProgramLoader Program
		{
			get { return this._program; }
		}

		private TrayRunnerFramework.TrayMenuItem[] _trayMenuItems;
		public TrayRunnerFramework.TrayMenuItem[] TrayMenu
		{
			get { return _trayMenuItems; }
		}

		private PluginInformation _plugin;

		public PluginInformation Plugin
		{
			get { return _plugin; }
		}
		

		public AppDomainInformation(FileInfo assemblyFileName, PluginInformation plugin)
		{
			// Order matters: setting Name first runs setDomainState while inactive, which does
			// nothing. AssemblyFile then fills the path fields that loading needs, before IsActive
			// may start it.
			Name = plugin.Name;
			AssemblyFile = assemblyFileName;
			IsActive = plugin.IsActive;
			_plugin = plugin;
		}

		private void loadDomain()
		{
			// Passes the directory and the extension-less file name worked out in the AssemblyFile
			// setter.
			this._domain = ITrayProgramLoader.CreateDomain(_assemblyDirectory, _assemblyFileName, true);
			_program = ITrayProgramLoader.LoadPlugin(_domain, _assemblyFileName);
			_trayMenuItems = _program.MenuItems;
			_assemblyName = _program.AssemblyName;
		}

		private FileSystemWatcher _fileSystemWatcher;

		private void _fileSystemWatcher_Changed(object sender, FileSystemEventArgs e)
		{
			// Case-insensitive match on the file name alone, since the watcher reports every
			// change in the folder.
			if(_assemblyFile.Name.ToLower()==e.Name.ToLower())
			{
				_fileSystemTimer.Start();
			}
		}

		private System.Timers.Timer _fileSystemTimer;
		private void _fileSystemTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			// Runs on a thread-pool thread, because the timer has no SynchronizingObject.
			if(MessageBox.Show(string.Format("The Plugin '{0}' has changed. Would you like to reload?\r", _name), "Reload Plugin?", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1, MessageBoxOptions.ServiceNotification) == DialogResult.Yes)
			{
				IsActive = false; // unload domain
				IsActive = true; // load domain
			}
		}

	}

}
