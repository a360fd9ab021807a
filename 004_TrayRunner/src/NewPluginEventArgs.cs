/*
 * Read-only carrier of a plugin's location and class name, both set by the constructor and passed
 * with NewPluginEventHandler events.
 */
namespace TrayRunner
{
	/// <summary>
	/// Summary description for NewPluginEventArgs.
	/// </summary>
	public class NewPluginEventArgs
	{
		private string _pluginLocation;
		private string _className;


		public string PluginLocation
		{
			get
			{
				return _pluginLocation;
			}
		}

		public string ClassName
		{
			get
			{
				return _className;
			}
		}

		public NewPluginEventArgs(string pluginLocation,string className)
		{
			_className = className;
			_pluginLocation = pluginLocation;
		}
	}
}
