/*
 * Lists plug-in directories and lets the user add or remove them. The ArrayList given through
 * PluginDirectories is kept by reference, so each add and remove here changes the owner's list
 * directly. Adding refuses a path already present, ignoring case, then appends it to both the list
 * and the view and raises NewPluginDirectory with the path as chosen. The remove button is enabled
 * only while a row is selected.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Configuration.Install;
using System.Collections;

namespace TrayRunner.ConfigPanes
{
	public class PluginDirectoriesForm : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.ListView listView1;
		private System.Windows.Forms.Button removeButton;
		private System.Windows.Forms.Button addButton;
		private System.Windows.Forms.ImageList imageList1;
		private System.ComponentModel.IContainer components;
		
		/// <summary>
		/// A plain delegate field, invoked only after a new directory has been stored.
		/// </summary>
		internal NewPluginDirectoryEventHandler NewPluginDirectory;


		#region Properties
		private ArrayList _pluginDirectories;

		public ArrayList PluginDirectories
		{
			get
			{
				return _pluginDirectories;
			}

			// Rows are appended without clearing, so assigning twice lists every directory twice;
			// null is stored and adds no rows.
			set
			{
				_pluginDirectories = value;

				if(value == null)
					return;

				foreach(string dir in _pluginDirectories)
				{
					listView1.Items.Add(new ListViewItem(dir));
				}
			}
		}

		#endregion

		public PluginDirectoriesForm()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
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
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(PluginDirectoriesForm));
			this.listView1 = new System.Windows.Forms.ListView();
			this.removeButton = new System.Windows.Forms.Button();
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.addButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// listView1
			// 
			this.listView1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.listView1.Location = new System.Drawing.Point(8, 8);
			this.listView1.MultiSelect = false;
			this.listView1.Name = "listView1";
			this.listView1.Size = new System.Drawing.Size(200, 232);
			this.listView1.TabIndex = 0;
			this.listView1.View = System.Windows.Forms.View.List;
			this.listView1.SelectedIndexChanged += new System.EventHandler(this.listView1_SelectedIndexChanged);
			// 
			// removeButton
			// 
			this.removeButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.removeButton.Enabled = false;
			this.removeButton.ImageIndex = 1;
			this.removeButton.ImageList = this.imageList1;
			this.removeButton.Location = new System.Drawing.Point(216, 40);
			this.removeButton.Name = "removeButton";
			this.removeButton.Size = new System.Drawing.Size(24, 23);
			this.removeButton.TabIndex = 1;
			this.removeButton.Text = "-";
			this.removeButton.Click += new System.EventHandler(this.removeButton_Click);
			// 
			// imageList1
			// 
			this.imageList1.ImageSize = new System.Drawing.Size(16, 16);
			this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
			this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// addButton
			// 
			this.addButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.addButton.ImageIndex = 0;
			this.addButton.ImageList = this.imageList1;
			this.addButton.Location = new System.Drawing.Point(216, 8);
			this.addButton.Name = "addButton";
			this.addButton.Size = new System.Drawing.Size(24, 23);
			this.addButton.TabIndex = 2;
			this.addButton.Text = "+";
			this.addButton.Click += new System.EventHandler(this.addButton_Click);
			// 
			// PluginDirectoriesForm
			// 
			this.Controls.Add(this.addButton);
			this.Controls.Add(this.removeButton);
			this.Controls.Add(this.listView1);
			this.Name = "PluginDirectoriesForm";
			this.Size = new System.Drawing.Size(248, 248);
			this.ResumeLayout(false);

		}
		#endregion

		private void removeButton_Click(object sender, System.EventArgs e)
		{
			// The remove button is only enabled with a selection, so SelectedItems[0] exists here;
			// Remove drops the first string equal to this one, comparing with case.
			string directory = listView1.SelectedItems[0].Text;

			_pluginDirectories.Remove(directory);
			listView1.Items.Remove(listView1.SelectedItems[0]);
		}

		private void addButton_Click(object sender, System.EventArgs e)
		{
			FolderBrowserDialog dlg = new FolderBrowserDialog();

			dlg.RootFolder = Environment.SpecialFolder.MyComputer;
			dlg.ShowNewFolderButton = false;
			if(dlg.ShowDialog() == DialogResult.OK)
			{
				// Lower-cased only for comparing; the original casing is what gets stored and
				// reported.
				string selectedDirectory = dlg.SelectedPath.ToLower();

				// Needs PluginDirectories to have been set to a list, since a foreach over null
				// throws.
				foreach(string directory in _pluginDirectories)
				{
					if(directory.ToLower() == selectedDirectory)
					{
						MessageBox.Show("Directory already selected");
						dlg.Dispose();
						return;
					}
				}

				listView1.Items.Add(new ListViewItem(dlg.SelectedPath));
				_pluginDirectories.Add(dlg.SelectedPath);

				if(NewPluginDirectory != null)
				{
					NewPluginDirectory(this, new NewPluginDirectoryEventArgs(dlg.SelectedPath));
				}
			}
			dlg.Dispose();
		}

		private void listView1_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			removeButton.Enabled = (listView1.SelectedIndices.Count != 0);
		}
	}

}
