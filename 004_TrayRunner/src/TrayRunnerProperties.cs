/*
 * Settings that SaveProperties keeps in TrayRunner.config: names of plugins, each stored in its
 * own Name.plugin file; directories to scan; and hot keys keyed "Plugin/Item" with key text as
 * values. Setters replace whole collections.
 */
using System;
using System.Collections;
using TrayRunnerFramework;


namespace TrayRunner
{
	/// <summary>
	/// Summary description for Properties.
	/// </summary>
	/// 
	[Serializable]
	[SaveProperties]
	public class TrayRunnerProperties
	{

		private ArrayList _plugins = new ArrayList();

		private ArrayList _pluginDirectories = new ArrayList();

		private Hashtable _hotKeys = new Hashtable();

		public ArrayList Plugins
		{
			get
			{
				return _plugins;
			}
			set
			{
				_plugins = value;
			}
		}


		public ArrayList PluginDirectories
		{
			get
			{
				return _pluginDirectories;
			}
			set
			{
				_pluginDirectories = value;
			}
		}

		public Hashtable HotKeys
		{
			get
			{
				return _hotKeys;
			}
			set
			{
				_hotKeys = value;
			}
		}
	}
}
