/*
 * Runs a tray program inside a Windows Forms tray icon. The constructor quits if another process
 * with the same name is running, creates the type marked with TrayProgramAttribute, and builds the
 * icon's menu from that program's items plus a separator and Close. It then loads the icon from an
 * embedded resource, or quits if none is found. Main hands the context to Application.Run; on
 * process exit or domain unload the icon is hidden and the program's OnShutdown is called.
 */
using System;
using System.Windows.Forms;
using System.Reflection;
using System.Diagnostics;
using System.Drawing;
using System.IO;

namespace TrayRunnerFramework
{
	public class ContextClass : ApplicationContext
	{
		private NotifyIcon icon;
		private ITrayProgram program;

		private ContextMenu contextMenu = null;


		public ContextMenu IconMenu
		{
			get
			{
				return contextMenu;
			}
		}


		public ContextClass()
		{
			AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

			icon = new NotifyIcon();

			// Called from Main, this is the assembly holding ContextClass, so the tray program
			// type has to be compiled into it.
			Assembly loaded = Assembly.GetCallingAssembly();

            Process currentProc = Process.GetCurrentProcess();

            Process[] processes = Process.GetProcessesByName(currentProc.ProcessName);
            // The list includes this process, so a count above one means another copy is already
            // running.
            if (processes.Length > 1)
            {
                MessageBox.Show("Already Running! Please check the system tray.");
                System.Environment.Exit(1);
            }

			bool validTypeAvailable = false;
			string iconName = null;

			Type[] foundTypes = loaded.GetTypes();
			for(int loop=0;loop<foundTypes.Length;loop++)
			{
				Type testType = foundTypes[loop];
				object[] attributes = testType.GetCustomAttributes(typeof(TrayProgramAttribute),true);

				if (attributes.Length > 0)
				{
					validTypeAvailable = true;

					// Every marked type is created; when there are several, the last one found
					// supplies program and iconName.
					program = (ITrayProgram)System.Activator.CreateInstance(testType);
					
					iconName = ((TrayProgramAttribute)attributes[0]).IconFileName;
				}
			}

			if (!validTypeAvailable)
			{
				MessageBox.Show("No Type To Load");
				System.Environment.Exit(1);
			}

			contextMenu = new ContextMenu();

			TrayMenuItem[] menuItems = program.TrayMenu;
			for(int loop=0;loop<menuItems.Length;loop++)
			{
				TrayMenuItem tmi = menuItems[loop];
				contextMenu.MenuItems.Add(
					new MenuItem(tmi.Name,
					tmi.MenuEventHandler)
					);			
			}

			// A "-" caption is drawn as a separator line.
			contextMenu.MenuItems.Add(new MenuItem("-"));
            
			contextMenu.MenuItems.Add(new MenuItem("Close", new EventHandler(onClose)));

			icon.ContextMenu = contextMenu;

			bool iconLoaded = false;
			try
			{             
				// First tries the icon name as an exact resource name; a null stream means there
				// was no exact match.
				Stream iconStream = loaded.GetManifestResourceStream(iconName);
            
				if (iconStream != null)
				{
					icon.Icon = new Icon(iconStream);
					iconLoaded = true;
				}
			}
			catch (Exception lre)
			{
				MessageBox.Show("Icon:" + lre);
			}

			if (!iconLoaded)
			{
				// Fallback is a case-insensitive suffix match, so "app.ico" finds a resource
				// stored as "MyApp.Resources.app.ico".
				iconName = iconName.ToLower();
				string[] resources = loaded.GetManifestResourceNames();
				for(int loop=0;loop<resources.Length;loop++)
				{
					string resName = resources[loop];
					if (resName.ToLower().EndsWith(iconName))
					{
						icon.Icon = new Icon(loaded.GetManifestResourceStream(resName));
						iconLoaded = true;
						break;
					}
				}
			}

			if (!iconLoaded)
			{
				MessageBox.Show("No Icon to load. Can't load in tray!");
				System.Environment.Exit(1);
			}

			icon.Visible = true;

			// Hooked only after setup succeeds, so the early Environment.Exit calls never reach
			// onProcessExit with a null program.
			AppDomain.CurrentDomain.ProcessExit += new EventHandler(onProcessExit);
			AppDomain.CurrentDomain.DomainUnload += new EventHandler(onProcessExit);
		}

		private void onProcessExit(object sender, EventArgs e)
		{
			icon.Visible = false;

			program.OnShutdown();       
		}

		public static void Main()
		{
			Application.Run(new ContextClass());
		}

		private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			MessageBox.Show("Exception:" + e.ExceptionObject);
		}

		private void onClose(object sender, EventArgs e)
		{
			// Ends the message loop that Application.Run started in Main.
			Application.Exit();
		}
	}
}
