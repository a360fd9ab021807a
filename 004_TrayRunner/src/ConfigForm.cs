/*
 * Shows a tabbed configuration window over state its creator owns: a checkbox list of loaded
 * plug-in domains, a tree of each active plug-in's tray menu items with their hot keys, and a pane
 * of plug-in directories. The domain and hot key hashtables and the directory list belong to the
 * caller, and this form reads and changes them in place. Loading a plug-in or adding a directory
 * raises an event whose subscriber is expected to add entries to the domains table. The form
 * snapshots the table's keys first, and afterwards adds list rows only for names that were not
 * there before. Checking or unchecking a row adds or removes that plug-in's branch in the hot key
 * tree.
 */
using System;
using System.IO;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Configuration.Install;
using System.Reflection;
using System.Diagnostics;

using TrayRunnerFramework;

using TrayRunner.Win32;
using TrayRunner.HotKeys;

namespace TrayRunner
{
	public class ConfigForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem fileMenu;
		private System.Windows.Forms.MenuItem exitMenu;
		private System.Windows.Forms.TabControl tabControl;
		private System.Windows.Forms.TabPage pluginsTab;
		private System.Windows.Forms.ListView programListView;
		private System.Windows.Forms.TabPage hotKeyTab;
		private System.Windows.Forms.TreeView hotKeyTree;
		/// <summary>
		/// Maps domain name to AppDomainInformation; each row in programListView carries one of
		/// these values as its Tag.
		/// </summary>
		private System.Collections.Hashtable domains;
		/// <summary>
		/// Keys are "domain/menu item name" strings and values are the registered SystemHotKey;
		/// setUnsetHotKey refuses a duplicate key combination before anything is added.
		/// </summary>
		private System.Collections.Hashtable hotKeys;
		private System.Collections.ArrayList pluginDirectories;

		/// <summary>
		/// Passed to every SystemHotKey created here.
		/// </summary>
		private DummyWindowWithEvent dummyWindow;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.MenuItem loadNewPlugin;
		private TabPage pluginDirs;
		private TrayRunner.ConfigPanes.PluginDirectoriesForm pluginDirectoriesForm1;
		private ColumnHeader columnHeader1;
		private ColumnHeader columnHeader2;
		private ImageList imageList1;
		private IContainer components;
		private MenuItem menuItem1;
		private MenuItem menuHelpAbout;

		/// <summary>
		/// Raised from loadNewPlugin_Click with the folder and program name; its subscriber decides
		/// whether a domain gets added.
		/// </summary>
		internal event NewPluginEventHandler NewPlugin;
		internal event NewPluginDirectoryEventHandler NewPluginDirectory;

		public ConfigForm(DummyWindowWithEvent dummyWindow, Hashtable domains, Hashtable hotKeys, ArrayList pluginDirectories)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			this.domains = domains;
			this.hotKeys = hotKeys;
			this.dummyWindow = dummyWindow;
			this.pluginDirectories = pluginDirectories;
			
			//add in list of all programs
			foreach(string domainName in domains.Keys)
			{
				// Set inside the loop, so the form is made topmost only when at least one domain
				// exists.
				this.TopMost = true;
				AppDomainInformation adi = (AppDomainInformation) domains[domainName];

				// The hot key tree is left empty here; programListView_ItemCheck fills it.
				addDomainInfo(domainName, adi);
			}

			// The setter lists every directory in the pane, and additions made there are passed on
			// through newPluginDirectoryEvent.
			pluginDirectoriesForm1.PluginDirectories = pluginDirectories;
			pluginDirectoriesForm1.NewPluginDirectory += 
				new NewPluginDirectoryEventHandler(newPluginDirectoryEvent);
		}

		/// <summary>
		/// Forwards the pane's event to this form's subscriber and then adds rows for new domains;
		/// nothing at all happens when no one has subscribed.
		/// </summary>
		private void newPluginDirectoryEvent(object sender, NewPluginDirectoryEventArgs e)
		{
			if(NewPluginDirectory != null)
			{
				// save off the domains so we only add the new domains
				ArrayList knownDomains = new ArrayList();

				foreach(string domainName in domains.Keys)
				{
					knownDomains.Add(domainName);
				}

				// The subscriber runs synchronously, so any domains it adds to the shared table
				// show up in the second loop.
				NewPluginDirectory(sender, e);
				foreach(string domainName in domains.Keys)
				{
					if(!knownDomains.Contains(domainName))
					{
						addDomainInfo(domainName, (AppDomainInformation)domains[domainName]);
					}
				}
			}
		}

		/// <summary>
		/// Builds one list row whose checkbox mirrors IsActive and whose Tag holds the
		/// AppDomainInformation, so ItemCheck can find it.
		/// </summary>
		private void addDomainInfo(string domainName, AppDomainInformation adi)
		{
			ListViewItem item = new ListViewItem(domainName);
			item.Checked = adi.IsActive;
			item.Tag = adi;
			item.ImageIndex = 0;

			if(adi.Plugin.PluginIcon != null)
			{
				// PluginIcon holds encoded image bytes; Image.FromStream throws if they are not a
				// readable image.
				MemoryStream iconStream = new MemoryStream(adi.Plugin.PluginIcon);
				Image pluginIcon = Image.FromStream(iconStream);
				// ImageList only appends, so with three images already present the new one gets
				// index 3, which is Count - 1 below.
				imageList1.Images.Add(pluginIcon);
			}

			// With an icon, the row uses the image just added. Without one, it shows no image
			// rather than another plug-in's.
			item.ImageIndex = adi.Plugin.PluginIcon != null ? imageList1.Images.Count - 1 : -1;
			programListView.Items.Add(item);
		}

		/// <summary>
		/// Adds one top-level node per plug-in, kept in alphabetical order by CompareTo, with one
		/// child per tray menu item; each child's Tag is the TrayMenuItem that setUnsetHotKey
		/// reads.
		/// </summary>
		private void addHotKeyList(AppDomainInformation adi)
		{
			// No Hot Key support wtih out a tray menu for the domain
			if(adi.TrayMenu != null && adi.TrayMenu.Length > 0)
			{
				// domain name app
				TreeNode domainNode = new TreeNode(adi.Name);

				// Add the domain node in alphabetical order
				if(hotKeyTree.Nodes.Count == 0)
				{
					hotKeyTree.Nodes.Add(domainNode);
				}
				else if(domainNode.Text.CompareTo(hotKeyTree.Nodes[0].Text) < 0)
				{
					hotKeyTree.Nodes.Insert(0, domainNode);
				}
				else if(domainNode.Text.CompareTo(hotKeyTree.Nodes[hotKeyTree.Nodes.Count - 1].Text) > 0)
				{
					hotKeyTree.Nodes.Add(domainNode);
				}
				else
				{
					// Example: with nodes Alpha, Mail and Zip, inserting Clock passes neither end
					// check; at i = 0 it sorts after Alpha and before Mail, so it goes in at index
					// 1. In a non-empty tree, a name equal to an existing node's text matches none
					// of these branches and is not inserted.
					for(int i = 0; i < hotKeyTree.Nodes.Count - 1; i++)
					{
						if(domainNode.Text.CompareTo(hotKeyTree.Nodes[i].Text) > 0 &&
							domainNode.Text.CompareTo(hotKeyTree.Nodes[i + 1].Text) < 0)
						{
							hotKeyTree.Nodes.Insert(i+1, domainNode);
							break;
						}
					}
				}

				for(int i = 0; i < adi.TrayMenu.Length; i++)
				{
					// Function Name Node
					TreeNode funcNode = new TreeNode(adi.TrayMenu[i].Name);
					funcNode.Tag = adi.TrayMenu[i];
					domainNode.Nodes.Add(funcNode);
					
					// Now check to see if we have a hot key associated with it
					string hotKey = String.Format("{0}/{1}", adi.Name, adi.TrayMenu[i].Name);

					if(hotKeys.Contains(hotKey))
					{
						// yep, we got it - update the node text
						SystemHotKey systemHotKey = (SystemHotKey) hotKeys[hotKey];
						funcNode.Text = String.Format("{0} - ({1})", funcNode.Text, systemHotKey.Key);
					}
				}

				// The node stays expanded because hotKeyTree_BeforeCollapse cancels every
				// collapse.
				domainNode.Expand();
			}
		}

		private void newMenu_Click(object sender, System.EventArgs e)
		{
			System.Windows.Forms.MessageBox.Show("No menu items specified");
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

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConfigForm));
			this.mainMenu1 = new System.Windows.Forms.MainMenu(this.components);
			this.fileMenu = new System.Windows.Forms.MenuItem();
			this.loadNewPlugin = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.exitMenu = new System.Windows.Forms.MenuItem();
			this.tabControl = new System.Windows.Forms.TabControl();
			this.pluginsTab = new System.Windows.Forms.TabPage();
			this.programListView = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.hotKeyTab = new System.Windows.Forms.TabPage();
			this.hotKeyTree = new System.Windows.Forms.TreeView();
			this.pluginDirs = new System.Windows.Forms.TabPage();
			this.pluginDirectoriesForm1 = new TrayRunner.ConfigPanes.PluginDirectoriesForm();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.menuHelpAbout = new System.Windows.Forms.MenuItem();
			this.tabControl.SuspendLayout();
			this.pluginsTab.SuspendLayout();
			this.hotKeyTab.SuspendLayout();
			this.pluginDirs.SuspendLayout();
			this.SuspendLayout();
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.fileMenu,
            this.menuItem1});
			// 
			// fileMenu
			// 
			this.fileMenu.Index = 0;
			this.fileMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.loadNewPlugin,
            this.menuItem2,
            this.exitMenu});
			this.fileMenu.Text = "&File";
			// 
			// loadNewPlugin
			// 
			this.loadNewPlugin.Index = 0;
			this.loadNewPlugin.Text = "&Load New Plug-in";
			this.loadNewPlugin.Click += new System.EventHandler(this.loadNewPlugin_Click);
			// 
			// menuItem2
			// 
			this.menuItem2.Index = 1;
			this.menuItem2.Text = "-";
			// 
			// exitMenu
			// 
			this.exitMenu.Index = 2;
			this.exitMenu.Text = "E&xit";
			this.exitMenu.Click += new System.EventHandler(this.exitMenu_Click);
			// 
			// tabControl
			// 
			this.tabControl.Controls.Add(this.pluginsTab);
			this.tabControl.Controls.Add(this.hotKeyTab);
			this.tabControl.Controls.Add(this.pluginDirs);
			this.tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabControl.Location = new System.Drawing.Point(0, 0);
			this.tabControl.Name = "tabControl";
			this.tabControl.SelectedIndex = 0;
			this.tabControl.Size = new System.Drawing.Size(368, 276);
			this.tabControl.TabIndex = 0;
			// 
			// pluginsTab
			// 
			this.pluginsTab.Controls.Add(this.programListView);
			this.pluginsTab.Location = new System.Drawing.Point(4, 22);
			this.pluginsTab.Name = "pluginsTab";
			this.pluginsTab.Size = new System.Drawing.Size(360, 250);
			this.pluginsTab.TabIndex = 0;
			this.pluginsTab.Text = "Plug-ins";
			// 
			// programListView
			// 
			this.programListView.CheckBoxes = true;
			this.programListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2});
			this.programListView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.programListView.FullRowSelect = true;
			this.programListView.GridLines = true;
			this.programListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.programListView.Location = new System.Drawing.Point(0, 0);
			this.programListView.MultiSelect = false;
			this.programListView.Name = "programListView";
			this.programListView.Size = new System.Drawing.Size(360, 250);
			this.programListView.SmallImageList = this.imageList1;
			this.programListView.Sorting = System.Windows.Forms.SortOrder.Ascending;
			this.programListView.TabIndex = 1;
			this.programListView.UseCompatibleStateImageBehavior = false;
			this.programListView.View = System.Windows.Forms.View.Details;
			this.programListView.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.programListView_ItemCheck);
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "Name";
			this.columnHeader1.Width = 104;
			// 
			// columnHeader2
			// 
			this.columnHeader2.Text = "Description";
			this.columnHeader2.Width = 232;
			// 
			// imageList1
			// 
			this.imageList1.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
			this.imageList1.ImageSize = new System.Drawing.Size(16, 16);
			this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// hotKeyTab
			// 
			this.hotKeyTab.Controls.Add(this.hotKeyTree);
			this.hotKeyTab.Location = new System.Drawing.Point(4, 22);
			this.hotKeyTab.Name = "hotKeyTab";
			this.hotKeyTab.Size = new System.Drawing.Size(360, 0);
			this.hotKeyTab.TabIndex = 1;
			this.hotKeyTab.Text = "Hot Keys";
			// 
			// hotKeyTree
			// 
			this.hotKeyTree.Dock = System.Windows.Forms.DockStyle.Fill;
			this.hotKeyTree.Location = new System.Drawing.Point(0, 0);
			this.hotKeyTree.Name = "hotKeyTree";
			this.hotKeyTree.Size = new System.Drawing.Size(360, 0);
			this.hotKeyTree.TabIndex = 0;
			this.hotKeyTree.DoubleClick += new System.EventHandler(this.hotKeyTree_DoubleClick);
			this.hotKeyTree.BeforeCollapse += new System.Windows.Forms.TreeViewCancelEventHandler(this.hotKeyTree_BeforeCollapse);
			this.hotKeyTree.MouseDown += new System.Windows.Forms.MouseEventHandler(this.hotKeyTree_MouseDown);
			// 
			// pluginDirs
			// 
			this.pluginDirs.Controls.Add(this.pluginDirectoriesForm1);
			this.pluginDirs.Location = new System.Drawing.Point(4, 22);
			this.pluginDirs.Name = "pluginDirs";
			this.pluginDirs.Size = new System.Drawing.Size(360, 0);
			this.pluginDirs.TabIndex = 2;
			this.pluginDirs.Text = "Plugin Directories";
			// 
			// pluginDirectoriesForm1
			// 
			this.pluginDirectoriesForm1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pluginDirectoriesForm1.Location = new System.Drawing.Point(0, 0);
			this.pluginDirectoriesForm1.Name = "pluginDirectoriesForm1";
			this.pluginDirectoriesForm1.PluginDirectories = null;
			this.pluginDirectoriesForm1.Size = new System.Drawing.Size(360, 0);
			this.pluginDirectoriesForm1.TabIndex = 0;
			// 
			// menuItem1
			// 
			this.menuItem1.Index = 1;
			this.menuItem1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuHelpAbout});
			this.menuItem1.Text = "&Help";
			// 
			// menuHelpAbout
			// 
			this.menuHelpAbout.Index = 0;
			this.menuHelpAbout.Text = "&About";
			this.menuHelpAbout.Click += new System.EventHandler(this.menuHelpAbout_Click);
			// 
			// ConfigForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(368, 276);
			this.Controls.Add(this.tabControl);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Menu = this.mainMenu1;
			this.Name = "ConfigForm";
			this.Text = "TrayRunner Config";
			this.tabControl.ResumeLayout(false);
			this.pluginsTab.ResumeLayout(false);
			this.hotKeyTab.ResumeLayout(false);
			this.pluginDirs.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		private void exitMenu_Click(object sender, System.EventArgs e)
		{
			// Ends the whole application's message loops, not only this window.
			Application.Exit();
		}

		private void hotKeyTree_BeforeCollapse(object sender, System.Windows.Forms.TreeViewCancelEventArgs e)
		{
			// Plug-in nodes cannot be collapsed, so their menu items stay visible.
			e.Cancel = true;
		}

		private void hotKeyTree_DoubleClick(object sender, System.EventArgs e)
		{
			TreeNode selected = hotKeyTree.SelectedNode;

			setUnsetHotKey(selected);
		}

		/// <summary>
		/// Top-level nodes are plug-in names and take no hot key; with no node selected (a
		/// double-click on an empty tree) nothing is done. The key is rebuilt from the parent's
		/// text, which is the domain name set in addHotKeyList.
		/// </summary>
		private void setUnsetHotKey(TreeNode selected)
		{
			if(selected == null || selected.Parent == null)
				return; // no actions on domain name ( Program name ) or without a node

			TrayRunnerFramework.TrayMenuItem tmi = (TrayRunnerFramework.TrayMenuItem) selected.Tag;

			string hotKey = String.Format("{0}/{1}", selected.Parent.Text, tmi.Name);
				
			SystemHotKey systemHotKey = (SystemHotKey) hotKeys[hotKey];

			HotKeyForm hotKeyForm;

			if(systemHotKey != null)
			{
				// The dialog opens preset with the current binding, or with no key when none
				// exists.
				hotKeyForm = new HotKeyForm(systemHotKey.Key.Key, systemHotKey.Key.WindowsKey);
			}
			else
			{
				hotKeyForm = new HotKeyForm(Keys.None, false);
			}

			if(hotKeyForm.ShowDialog(this) == DialogResult.OK)
			{
				WhichHotKey newHotKey = new WhichHotKey(hotKeyForm.KeyPressed, hotKeyForm.WinPressed);

				// Verify the hot key isn't already in use

				foreach(SystemHotKey sysKey in hotKeys.Values)
				{
					if(sysKey.Key.Equals(newHotKey))
					{
						MessageBox.Show("Key already registered! -> " + sysKey.Key.ToString());
						hotKeyForm.Dispose();
						return;
					}
				}

				// The old binding is unregistered and dropped before any new one is made, so
				// choosing Keys.None in the dialog clears the hot key.
				if(hotKeys.ContainsKey(hotKey))
				{
					// unset the hot key, the user chose to remove the hot key map
					systemHotKey = (SystemHotKey) hotKeys[hotKey];
					systemHotKey.unsetHotKey();
					hotKeys.Remove(hotKey);
				}

				if(newHotKey.Key != Keys.None)
				{
					systemHotKey = new SystemHotKey(dummyWindow, newHotKey, tmi.MenuEventHandler, tmi.Name);
					hotKeys.Add(hotKey, systemHotKey);
					selected.Text = String.Format("{0} ({1})", tmi.Name, newHotKey.ToString());
				}
				else
				{
					selected.Text = String.Format(tmi.Name);
				}
			}
			hotKeyForm.Dispose();
		}

		/// <summary>
		/// e.NewValue is the state the box is changing to; the row's AppDomainInformation is
		/// updated to match before the tree is changed.
		/// </summary>
		private void programListView_ItemCheck(object sender, System.Windows.Forms.ItemCheckEventArgs e)
		{
			ListViewItem item = programListView.Items[e.Index];
			AppDomainInformation adi = (AppDomainInformation) item.Tag;

			adi.IsActive = (e.NewValue == CheckState.Checked);

			if(!adi.IsActive)
			{
				// we want to remove it
				for(int i = 0; i < this.hotKeyTree.Nodes.Count; i++)
				{
					if(hotKeyTree.Nodes[i].Text == adi.Name)
					{
						hotKeyTree.Nodes.RemoveAt(i);
						i--;
					}
				}
			}
			else
			{
				// add it to the hot key tree
				addHotKeyList(adi);
			}
		}

		/// <summary>
		/// Loads a plug-in from a chosen folder, which must hold exactly one .exe. Zero or several
		/// executables, or no type carrying TrayProgramAttribute, end with the "No plugin located"
		/// message. A cancelled dialog does nothing.
		/// </summary>
		private void loadNewPlugin_Click(object sender, System.EventArgs e)
		{
			Debug.WriteLine("loadNewPlugin");

			FolderBrowserDialog dlg = new FolderBrowserDialog();

			dlg.RootFolder = Environment.SpecialFolder.MyComputer;
			dlg.ShowNewFolderButton = false;
			if(dlg.ShowDialog() == DialogResult.OK)
			{
				DirectoryInfo dirInfo = new DirectoryInfo(dlg.SelectedPath);
				FileInfo [] files = dirInfo.GetFiles("*.exe");

				if(files.Length == 1)
				{
					// Found our executable, load it and spin through the assemblies
					// to find the TrayRunnerProgramAttribute tag
					FileStream fs = new FileStream(files[0].FullName, FileMode.Open, FileAccess.Read);
					// Reading the file into memory and loading from bytes keeps the file itself
					// closed once read; read access alone opens a read-only or protected file.
					byte [] AssemblyData = new byte [fs.Length];
					fs.Read(AssemblyData, 0, AssemblyData.Length);

					fs.Close();

					Assembly asm = Assembly.Load(AssemblyData);

					// Only the first type with the attribute is used; the method returns after
					// handling it.
					Type [] types = asm.GetTypes();
					foreach(Type t in types)
					{
						object [] programAttributes = t.GetCustomAttributes(typeof(TrayProgramAttribute), true);

						if(programAttributes.Length > 0)
						{
							TrayProgramAttribute tpa = (TrayProgramAttribute) programAttributes[0];

							// default to the program name
							string programName = t.Name ;

							// but, use what the TrayProgramAttribute reports if it's valid
							if(tpa.ProgramName != null && tpa.ProgramName != "")
								programName = tpa.ProgramName;
							
							// Domains known before the event already have their rows.
							ArrayList knownDomains = new ArrayList(domains.Keys);
							if(NewPlugin != null)
							{
								NewPlugin(this, new NewPluginEventArgs(dlg.SelectedPath, programName));
							}

							foreach(string domainName in domains.Keys)
							{
								// The match against the program name ignores case, and only a
								// domain that is new since the snapshot gets a row, which is
								// labelled with programName.
								if(domainName.ToLower() == programName.ToLower() && !knownDomains.Contains(domainName))
								{
									addDomainInfo(programName, (AppDomainInformation) domains[domainName]);
								}
							}
							
							return;
						}
					}
				}

				MessageBox.Show("No plugin located");
			}
		}

		private void hotKeyTree_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// The menu acts on the node that was already selected when the button went down, which
			// may not be the one under the cursor.
			TreeNode selected = hotKeyTree.SelectedNode;

			if(e.Button == MouseButtons.Right && selected != null)
			{
					// show popup menu
					ContextMenu menu = new ContextMenu(
						new MenuItem [] {new MenuItem("Set/Unset Hot Key - " + selected.Text, new EventHandler(setUnsetHotkey_Click))});

					menu.Show(hotKeyTree, new Point(e.X, e.Y));
			}
		}

		private void setUnsetHotkey_Click(object sender, System.EventArgs e)
		{
			// Shares setUnsetHotKey with the double-click path.
			TreeNode selected = hotKeyTree.SelectedNode;

			setUnsetHotKey(selected);
		}

		private void menuHelpAbout_Click(object sender, System.EventArgs e)
		{
			System.Windows.Forms.MessageBox.Show("Tray Runner Framework & Associated Plugins Copyright 2005 by Alex Morgan");
		}
	}

	/// <summary>
	/// Carries the path of a newly added plug-in directory from PluginDirectoriesForm to
	/// ConfigForm's subscriber.
	/// </summary>
	public class NewPluginDirectoryEventArgs
	{
		string _directory;

		public string Directory
		{
			get
			{
				return _directory;
			}
		}

		public NewPluginDirectoryEventArgs(string directory)
		{
			_directory = directory;
		}
	}
}
