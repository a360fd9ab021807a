using System.Windows.Forms;

namespace TrayRunner
{
	/// <summary>
	/// Summary description for NewPluginEventHandler.
	/// </summary>
	public delegate void NewPluginEventHandler(object sender, NewPluginEventArgs e);

	/// <summary>
	/// Raised when a folder is added; the tray context scans it for plugins.
	/// </summary>
	public delegate void NewPluginDirectoryEventHandler(object sender, NewPluginDirectoryEventArgs e);

}
