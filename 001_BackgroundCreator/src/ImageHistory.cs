/*
 * Shows a window listing previously viewed images, with the entries from the end of the given list
 * shown first. Each row holds the file name and last-used time and keeps a FileInfo in its Tag.
 * Activating a row opens that file through the shell. Clicking any column header sorts the rows by
 * file name.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Collections.Generic;
using System.Diagnostics;
using System.ComponentModel.Composition;




namespace BackgroundCreator
{
	public class ImageHistory : Form 
	{
		private System.Windows.Forms.ListView listView1;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;


		private List<ImageInformation> viewedImages;

		public ImageHistory(List<ImageInformation> viewedImages) 
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			this.viewedImages=viewedImages;
			// Reverse works in place, so the caller's list is also left reversed after this form
			// is built.
			viewedImages.Reverse();
			// The count is taken before the existence check below, so it can be higher than the
			// number of rows when listed files no longer exist.
			this.Text=string.Format("Image in history: {0}",viewedImages.Count);
			foreach(ImageInformation info in viewedImages)
			{
				// An exception for one entry is traced and skipped, so the remaining entries still
				// load.
				try 
				{
					if(File.Exists(info.FullName))
					{
						FileInfo fileInfo=new FileInfo(info.FullName);
						var lvi = new ListViewItem (new string[]{fileInfo.Name,info.LastUsed.ToString()});
						lvi.Tag=fileInfo;
						listView1.Items.Add(lvi);
					}
				}
				catch(Exception e)
				{
					System.Diagnostics.Trace.WriteLine( "EX:"+ e);
				}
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

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.listView1 = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.SuspendLayout();
			// 
			// listView1


			// 
			this.listView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																						this.columnHeader1,
																						this.columnHeader2});
			this.listView1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.listView1.FullRowSelect = true;
			this.listView1.Location = new System.Drawing.Point(0, 0);
			this.listView1.Name = "listView1";
			this.listView1.Size = new System.Drawing.Size(576, 454);
			this.listView1.TabIndex = 0;
			this.listView1.View = System.Windows.Forms.View.Details;
			this.listView1.ItemActivate += new EventHandler(listView1_ItemActivate);
			this.listView1.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.listView1_ColumnClick);
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "FileName";
			this.columnHeader1.Width = 281;
			// 
			// columnHeader2
			// 
			this.columnHeader2.Text = "Date Changed";
			this.columnHeader2.Width = 240;
			// 
			// ImageHistory
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(576, 454);
			this.Controls.Add(this.listView1);
			this.Name = "ImageHistory";
			this.Text = "ImageHistory";
			this.ResumeLayout(false);

		}
		#endregion

		private void listView1_ItemActivate(object sender, EventArgs e)
		{
			FileInfo fileInfo=listView1.FocusedItem.Tag as FileInfo;
			System.Diagnostics.Process.Start(fileInfo.FullName);
		}

		private void listView1_ColumnClick(object sender, System.Windows.Forms.ColumnClickEventArgs e)
		{
			// No custom sorter is set, so the ListView compares item text, which is the first
			// column, whichever header was clicked.
			listView1.Sorting=SortOrder.Ascending;
			listView1.Sort();
		}

	}
}
