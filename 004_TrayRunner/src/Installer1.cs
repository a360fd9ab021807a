/*
 * Runs as an installer component during setup, marked by RunInstaller(true). After installation it
 * starts the installed executable with -addplugindir and the plugins folder beside it, without
 * waiting for that process. Before uninstalling, it only warns when a process named TrayRunner is
 * running, and then lets the uninstall continue.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;

namespace TrayRunner
{
	[RunInstaller(true)]
	public class Installer1 : System.Configuration.Install.Installer
	{
		private System.ComponentModel.Container components = null;

		public Installer1()
		{
			// This call is required by the Designer.
			InitializeComponent();
		}

		protected override void OnAfterInstall(IDictionary savedState)
		{
			base.OnAfterInstall (savedState);
			// Only the directory of this path is used: for an assembly path ending in
			// \TrayRunner.exe, pluginDirectory becomes a plugins folder in that same directory.
			System.IO.FileInfo file = new System.IO.FileInfo(this.Context.Parameters["assemblypath"] + ".config");
			System.IO.DirectoryInfo pluginDirectory = new System.IO.DirectoryInfo(System.IO.Path.Combine(file.Directory.FullName , "plugins"));
			ProcessStartInfo psi = new ProcessStartInfo(this.Context.Parameters["assemblypath"], String.Format("-addplugindir \"{0}\"", pluginDirectory.FullName));
			Process.Start(psi);
		}

		protected override void OnBeforeUninstall(IDictionary savedState)
		{
			base.OnBeforeUninstall (savedState);
			System.IO.FileInfo file = new System.IO.FileInfo(this.Context.Parameters["assemblypath"]);

			// Process names carry no extension here, and the message box does not stop the
			// uninstall.
			if(System.Diagnostics.Process.GetProcessesByName("TrayRunner").Length>0)
			{
				System.Windows.Forms.MessageBox.Show("Please shut down any running instances of TrayRunner before uninstalling");
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
		}
		#endregion

	}
}
