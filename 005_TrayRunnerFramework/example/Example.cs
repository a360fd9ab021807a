using System;
using System.Windows.Forms;
using TrayRunnerFramework;

namespace Example
{
	/// <summary>
	/// A tray program run by ContextClass: its menu item, a separator and Close, under a blank icon.
	/// </summary>
	[TrayProgram("Example", "Example.ico", Description = "Says hello from the tray")]
	public class Example : ITrayProgram
	{
		public TrayMenuItem[] TrayMenu
		{
			get
			{
				return new TrayMenuItem[] { new TrayMenuItem("Say Hello", new EventHandler(sayHello)) };
			}
		}

		private void sayHello(object sender, EventArgs e)
		{
			MessageBox.Show("Hello from " + AppDomain.CurrentDomain.FriendlyName, "Example");
		}

		public void OnShutdown()
		{
		}

		[STAThread]
		public static void Main()
		{
			Application.Run(new ContextClass());
		}
	}
}
