/*
 * Shows a topmost window listing the non-hidden files of the common and current user's desktop
 * folders, each with its shell small icon and display name, and lets the user open, rename or
 * delete them. The constructor fills the list once from both folders through buildIconList, which
 * asks GetFileInfo for each file's icon and name. It then starts a FileSystemWatcher on the user's
 * desktop only, whose handlers patch the list in place. Items and the image list share state: each
 * item's Tag holds its FileInfo, and its ImageIndex points at the icon added just before it.
 * Activating an item closes the window and starts the file on a thread-pool thread.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Diagnostics;


namespace ShowDesktopIcons
{

    /// <summary>
    /// Lists the visible desktop files for quick activation.
    /// </summary>
    public class DesktopList : System.Windows.Forms.Form
    {
        #region imports

        /// <summary>
        /// Declared without a CharSet, so the default ANSI marshalling applies; that is why the
        /// name buffers below are byte arrays decoded with the default code page.
        /// </summary>
        [DllImport("Shell32.dll")]
        private static extern IntPtr SHGetFileInfo(
            string pszPath,
            int dwFileAttributes,
            ref SHFILEINFO psfi,
            uint cbFileInfo,
            uint uFlags);
        [DllImport("User32.dll")]
        private static extern bool DestroyIcon(IntPtr hIcon);
        /// <summary>
        /// Field order and the fixed array sizes must match the native structure, because
        /// Marshal.SizeOf of this struct is passed as the buffer size.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct SHFILEINFO
        {

            public IntPtr hIcon;
            public int iIcon;
            public int dwAttributes;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 260)]
            public byte[] szDisplayName;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 80)]
            public byte[] szTypeName;
        };
        /// <summary>
        /// Flags OR-ed into uFlags; GetFileInfo uses only SHGFI_ICON, SHGFI_DISPLAYNAME and
        /// SHGFI_SMALLICON.
        /// </summary>
        private const int SHGFI_ICON = 0x100;
        private const int SHGFI_DISPLAYNAME = 0x200;
        private const int SHGFI_TYPENAME = 0x400;
        private const int SHGFI_ATTRIBUTES = 0x800;
        private const int SHGFI_ICONLOCATION = 0x1000;
        private const int SHGFI_SMALLICON = 0x000000001; // get small icon

        private const int SHGFI_LARGEICON = 0x000000000; // get large icon


        #endregion
        #region Instance Variables

        private System.Windows.Forms.ContextMenu contextMenu1;
        private System.Windows.Forms.MenuItem renameFile;
        private System.Windows.Forms.MenuItem deleteFile;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;
        private System.Windows.Forms.ListView listView1;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStripMenuItem menuOpenDesktopFolder;
        /// <summary>
        /// Shared by the initial build and the Created handler. An item's ImageIndex is the
        /// position of its icon here, so icons are only appended, except when buildIconList clears
        /// and rebuilds everything.
        /// </summary>
        private System.Windows.Forms.ImageList images = new ImageList();
        /// <summary>
        /// Result of GetFileInfo: the shell's display name and a bitmap copy of its small icon.
        /// </summary>
        internal class ShellFileInfo
        {            
            internal string DisplayName;
            internal System.Drawing.Bitmap SmallIcon;
        }
        #endregion

        public DesktopList()
        {
            InitializeComponent();
            List<DirectoryInfo> allDirs = new List<DirectoryInfo>();
            DirectoryInfo di;
            // Major version 6 starts from the public desktop path; any other version starts from
            // the common application data folder. Either way the list uses the "Desktop" child of
            // that folder's parent.
            if (Environment.OSVersion.Version.Major == 6)
            {
                //Windows Vista (or at least version 6 anyway)
                di = new DirectoryInfo(@"c:\\users\\public\\desktop");
                di = new DirectoryInfo(Path.Combine(di.Parent.FullName, "Desktop"));
                allDirs.Add(di);
            }
            else
            {
                //other operating systems
                di = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
                di = new DirectoryInfo(Path.Combine(di.Parent.FullName, "Desktop"));
                allDirs.Add(di);
            }


            // The common desktop comes first in allDirs, but display order does not follow it
            // because buildIconList sorts by name.
            DirectoryInfo userDesktop = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory));
            allDirs.Add(userDesktop);
            this.buildIconList(allDirs.ToArray());
            // Only the user's desktop is watched, so changes to the common desktop folder do not
            // update the list.
            _watcher = new FileSystemWatcher(userDesktop.FullName);
            // Events are raised on the form's thread, which takes the form's handle.
            _watcher.SynchronizingObject = this;
            // The watcher marshals its events through the form, which needs a window handle. The
            // form is created long before it is first shown, so the handle is forced here before
            // events are enabled.
            CreateHandle();
            _watcher.Changed += new FileSystemEventHandler(_watcher_Changed);
            _watcher.Created += new FileSystemEventHandler(_watcher_Created);
            _watcher.Deleted += new FileSystemEventHandler(_watcher_Deleted);
            _watcher.Renamed += new RenamedEventHandler(_watcher_Renamed);
            _watcher.EnableRaisingEvents = true;

        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
                // The watcher is disposed only on the disposing path.
                _watcher.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Runs each time the reused form is shown. A single earlier selection is kept and scrolled
        /// into view; otherwise the first item is selected. In both cases Windows is asked to bring
        /// the window to the front.
        /// </summary>
        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            if (Visible)
            {
                //bring front if necessary
                if (listView1.SelectedItems.Count == 1)
                {
                    listView1.SelectedItems[0].Focused = true;
                    listView1.FocusedItem.EnsureVisible();
                }
                else
                {
                    // With an empty list nothing is selected.
                    if (listView1.Items.Count > 0)
                    {
                        listView1.Items[0].Selected = true;
                        listView1.Items[0].Focused = true;
                        Focus();
                    }
                }
                DesktopList.SetForegroundWindow(Handle);
            }
        }
        #region Windows Form Designer generated code
        [DllImport("User32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hwnd);
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.contextMenu1 = new System.Windows.Forms.ContextMenu();
            this.renameFile = new System.Windows.Forms.MenuItem();
            this.deleteFile = new System.Windows.Forms.MenuItem();
            this.listView1 = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.menuOpenDesktopFolder = new System.Windows.Forms.ToolStripMenuItem();
            this.menuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // contextMenu1
            // 
            this.contextMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.renameFile,
            this.deleteFile});
            // 
            // renameFile
            // 
            this.renameFile.Index = 0;
            this.renameFile.Text = "Rename";
            this.renameFile.Click += new System.EventHandler(this.renameFile_Click);
            // 
            // deleteFile
            // 
            this.deleteFile.Index = 1;
            this.deleteFile.Text = "Delete";
            this.deleteFile.Click += new System.EventHandler(this.deleteFile_Click);
            // 
            // listView1
            // 
            this.listView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2});
            this.listView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listView1.Location = new System.Drawing.Point(0, 24);
            this.listView1.Name = "listView1";
            this.listView1.Size = new System.Drawing.Size(376, 246);
            this.listView1.TabIndex = 0;
            this.listView1.UseCompatibleStateImageBehavior = false;
            this.listView1.View = System.Windows.Forms.View.Details;
            this.listView1.ItemActivate += new System.EventHandler(this.listView1_ItemActivate);
            this.listView1.AfterLabelEdit += new System.Windows.Forms.LabelEditEventHandler(this.listView1_AfterLabelEdit);
            this.listView1.MouseUp += new System.Windows.Forms.MouseEventHandler(this.listView1_MouseUp);
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Filename";
            this.columnHeader1.Width = 200;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "Date Modified";
            this.columnHeader2.Width = 150;
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuOpenDesktopFolder});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(376, 24);
            this.menuStrip1.TabIndex = 1;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // menuOpenDesktopFolder
            // 
            this.menuOpenDesktopFolder.Name = "menuOpenDesktopFolder";
            this.menuOpenDesktopFolder.Size = new System.Drawing.Size(130, 20);
            this.menuOpenDesktopFolder.Text = "&Open Desktop Folder";
            this.menuOpenDesktopFolder.Click += new System.EventHandler(this.menuOpenDesktopFolder_Click);
            // 
            // DesktopList
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(376, 270);
            this.Controls.Add(this.listView1);
            this.Controls.Add(this.menuStrip1);
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "DesktopList";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "DesktopList";
            this.TopMost = true;
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        /// <summary>
        /// Close on a form shown by ShowDialog hides it without disposing it, so the same list and
        /// watcher serve the next showing. The launch is queued to the thread pool, so the window
        /// closes without waiting for Process.Start.
        /// </summary>
        private void listView1_ItemActivate(object sender, System.EventArgs e)
        {
            ListViewItem lvi = listView1.FocusedItem;
            FileInfo fi = (FileInfo)lvi.Tag;
            try
            {
                Close();
                ThreadPool.QueueUserWorkItem(new WaitCallback(itemActivate), fi.FullName);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Can't execute file:" + ex.Message);
            }
        }
        /// <summary>
        /// Runs on a thread-pool thread. Process.Start opens the path with its associated program,
        /// and any failure is reported from that thread.
        /// </summary>
        private void itemActivate(object state)
        {
            String fileName = (String)state;
            try
            {
                Process.Start(fileName);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Can't execute file:" + ex.Message);
            }
        }

        /// <summary>
        /// Label editing stays off except during this edit; AfterLabelEdit turns it off again.
        /// </summary>
        private void renameFile_Click(object sender, System.EventArgs e)
        {
            Trace.WriteLine("Selected:" + listView1.SelectedItems[0]);
            listView1.LabelEdit = true;
            listView1.SelectedItems[0].BeginEdit();
        }

        private void listView1_AfterLabelEdit(object sender, LabelEditEventArgs e)
        {
            listView1.LabelEdit = false;
            // A cancelled edit gives no label.
            if (e.Label == null) return;
            ListViewItem lvi = listView1.Items[e.Item];
            FileInfo fi = (FileInfo)lvi.Tag;
            // Where the shell's display name hid the extension, the file keeps it.
            string name = e.Label;
            if (lvi.Text == Path.GetFileNameWithoutExtension(fi.Name))
                name += fi.Extension;
            // An unchanged name does nothing, and returns before the empty-name check.
            if (name == fi.Name) return;
            try
            {
                if (e.Label.Trim().Length == 0)
                    throw new IOException("The name is empty.");
                string newName = Path.Combine(fi.DirectoryName, name);
                fi.MoveTo(newName);
                // The Tag is replaced so later actions use the new path.
                lvi.Tag = new FileInfo(newName);
            }
            catch (Exception ex)
            {
                // Cancelling restores the old label when the move fails.
                e.CancelEdit = true;
                MessageBox.Show("Can't rename file:" + ex.Message);
            }
        }

        private void deleteFile_Click(object sender, System.EventArgs e)
        {
            // Button2 makes No the default answer.
            DialogResult dr = MessageBox.Show(this, "Are you sure you want to delete this item?",
            "Confirm",
            MessageBoxButtons.YesNo, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button2);
            if (dr == DialogResult.Yes)
            {
                // The file is deleted before the item is removed, so if Delete throws, the item
                // stays in the list.
                FileInfo fi = (FileInfo)listView1.SelectedItems[0].Tag;
                fi.Delete();
                listView1.Items.Remove(listView1.SelectedItems[0]);
            }
        }

        private void listView1_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // The menu appears only when exactly one item is selected, which renameFile_Click and
            // deleteFile_Click read as SelectedItems[0].
            if (e.Button == MouseButtons.Right && listView1.SelectedIndices.Count == 1)
            {
                contextMenu1.Show(listView1, new Point(e.X, e.Y));
            }
        }

        /// <summary>
        /// Returns null when anything in the shell call or the conversion throws; callers then skip
        /// the file.
        /// </summary>
        private ShellFileInfo GetFileInfo(FileInfo fi)
        {
            try
            {

                SHFILEINFO shinfo = new SHFILEINFO();
                //Use this to get the small Icon
                IntPtr hImgSmall = SHGetFileInfo(fi.FullName, 0, ref shinfo, (uint)Marshal.SizeOf(shinfo), SHGFI_ICON | SHGFI_DISPLAYNAME | SHGFI_SMALLICON);
                StringBuilder displayName = new StringBuilder();
                // Reads at most 260 bytes up to the first zero, in the ANSI code page; bytes 0x41
                // 0x42 0x00 give "AB".
                int i = 0;
                for (; i < 260; ++i)
                {
                    if (shinfo.szDisplayName[i] == 0)
                        break;
                }
                displayName.Append(Encoding.Default.GetString(shinfo.szDisplayName, 0, i));
                //Cast to an icon, then convert it to a bitmap
                System.Drawing.Icon icon = System.Drawing.Icon.FromHandle(shinfo.hIcon);

                // ToBitmap makes a separate bitmap, so both the Icon wrapper and the native icon
                // handle can be released right after.
                Bitmap bitmap = icon.ToBitmap();
                icon.Dispose();
                DestroyIcon(shinfo.hIcon);

                ShellFileInfo res = new ShellFileInfo();
                res.DisplayName = displayName.ToString();
                res.SmallIcon = bitmap;

                return res;
            }
            catch (Exception)
            {
                return null;

            }
        }
        /// <summary>
        /// Rebuilds everything under a lock on the form: it clears the image list, builds an item
        /// for each non-hidden file, then replaces the list's items in sorted order.
        /// </summary>
        private void buildIconList(params DirectoryInfo[] allDirs)
        {
            lock (this)
            {

                images.Images.Clear();
                // Keyed by file name, then full path, so items come out in name order and a name on
                // both desktops is listed twice.
                SortedList matchedInfos = new SortedList();
                foreach (DirectoryInfo currentDir in allDirs)
                {

                    FileInfo[] fis = currentDir.GetFiles();
                    foreach (FileInfo fi in fis)
                    {
                        if ((fi.Attributes & FileAttributes.Hidden) == 0)
                        {
                            //get an icon for this type and add it to the image list
                            ShellFileInfo shInfo = GetFileInfo(fi);
                            // Files the shell gives no info for are not listed.
                            if (shInfo == null) continue;
                            images.Images.Add(shInfo.SmallIcon);

                            DesktopListViewItem lvi = new DesktopListViewItem(null, new string[] { shInfo.DisplayName, fi.LastWriteTime.ToString() });
                            lvi.Tag = fi;
                            // The icon was just appended, so Count - 1 is its index.
                            lvi.ImageIndex = images.Images.Count - 1;
                            matchedInfos.Add(Tuple.Create(fi.Name, fi.FullName), lvi);
                        }
                    }
                    DirectoryInfo[] dirs = currentDir.GetDirectories();
                    foreach (DirectoryInfo currentSubDir in dirs)
                    {
                    }


                }
                listView1.SmallImageList = images;
                //clear the list and then set them all back
                listView1.Items.Clear();
                foreach (ListViewItem lvi in matchedInfos.Values)
                {

                    listView1.Items.Add(lvi);
                }
            }
        }
        private FileSystemWatcher _watcher;
        /// <summary>
        /// Waits 100 ms on the form thread before reading the new file, and skips any path ending
        /// in "tmp" in any letter case. The item goes to the end of the list rather than to its
        /// sorted place.
        /// </summary>
        private void _watcher_Created(object sender, FileSystemEventArgs e)
        {
            Thread.Sleep(100);
            if (e.FullPath.ToLower().EndsWith("tmp")) return;
            FileInfo fi = new FileInfo(e.FullPath);
            ShellFileInfo shInfo = GetFileInfo(fi);
            if (shInfo == null) return;
            images.Images.Add(shInfo.SmallIcon);
            ListViewItem lvi = new ListViewItem(new string[] { shInfo.DisplayName, fi.LastWriteTime.ToString() });
            lvi.Tag = fi;
            lvi.ImageIndex = images.Images.Count - 1;
            listView1.Items.Add(lvi);
        }

        private void _watcher_Changed(object sender, FileSystemEventArgs e)
        {
        }

        /// <summary>
        /// Matches by full path, ignoring case, and removes every item that matches.
        /// </summary>
        private void _watcher_Deleted(object sender, FileSystemEventArgs e)
        {

            foreach (ListViewItem lvi in listView1.Items)
            {
                FileInfo fi = lvi.Tag as FileInfo;
                if (fi.FullName.ToLower() == e.FullPath.ToLower())
                {
                    lvi.Remove();
                }
            }

        }

        /// <summary>
        /// Finds items by their old path. The label becomes the shell's display name, or the plain
        /// file name when the shell gives no info, and the Tag moves to the new path.
        /// </summary>
        private void _watcher_Renamed(object sender, RenamedEventArgs e)
        {
            FileInfo fi = new FileInfo(e.FullPath);
            ShellFileInfo shInfo = GetFileInfo(fi);

            foreach (ListViewItem lvi in listView1.Items)
            {
                FileInfo fic = lvi.Tag as FileInfo;
                if (fic.FullName.ToLower() == e.OldFullPath.ToLower())
                {
                    lvi.Text = shInfo == null ? fi.Name : shInfo.DisplayName;
                    lvi.Tag = fi;
                }


            }

        }

        /// <summary>
        /// Opens the user's desktop folder through the shell, then closes the window.
        /// </summary>
        private void menuOpenDesktopFolder_Click(object sender, EventArgs e)
        {

            //open user's desktop folder
            DirectoryInfo userDesktop = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory));

            Process.Start(userDesktop.FullName);
            Close();
        }


    }
}
