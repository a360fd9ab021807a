/*
 * Settings window built from the composer's live state. It shows one checkbox row per loaded
 * program, with icon, name and description tooltip, and a tree of menu actions grouped by program,
 * each with its hot key. Double-clicking an action opens HotKeyForm. An OK result binds, replaces
 * or clears that action's key in the composer's HotKeyList and refuses a key already in use.
 * Changes act at once on the registrations; Composer.Shutdown writes them to settings.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using TrayRunner.HotKeys;

namespace TrayRunner
{
    /// <summary>
    /// Interaction logic for SettingsWindow.xaml
    /// </summary>
    public partial class SettingsWindow : Window
    {
        Composer _composer;

        public SettingsWindow(Composer Compose)
        {
            InitializeComponent();

            this.Closing += new System.ComponentModel.CancelEventHandler(SettingsWindow_Closing);

            _composer = Compose;

            foreach (ITrayProgram program in _composer.Programs)
            {
                CheckBox cb = new CheckBox();
                cb.IsChecked = true;
                                
                StackPanel pnl = new StackPanel();
                pnl.Orientation = Orientation.Horizontal;

                if (program.ProgramIcon != null)
                {
                    System.Drawing.Bitmap bitmap = program.ProgramIcon.ToBitmap();
                    // GetHbitmap makes a GDI bitmap that the caller must free, which is why
                    // DeleteObject follows.
                    IntPtr hBitmap = bitmap.GetHbitmap();
                    // Scaled to 16 by 16 whatever the icon's own size.
                    var bitmapSource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromWidthAndHeight(16, 16));
                    // The source holds its own copy of the pixels, so the GDI bitmap goes now.
                    TrayRunner.Win32.Gdi32.DeleteObject(hBitmap);
                    bitmap.Dispose();

                    
                    Image img = new Image();
                    img.BeginInit();
                    img.Source = bitmapSource;
                    img.EndInit();
                    pnl.Children.Add(img);
                    
                }

                TextBlock tbk = new TextBlock();
                tbk.Text = program.ProgramName;
                pnl.Children.Add(tbk);


                cb.Content = pnl;
                
                cb.ToolTip = program.Description;
                spPlugins.Children.Add(cb);
            }

            // Grouping only compares with the previous item, so it relies on Composer adding each
            // program's items together; a name seen again later would start a second group.
            string lastKey = "";
            TreeViewItem parent = null;
            foreach (TrayMenuItem tmi in _composer.MenuItems)
            {
                if (lastKey != tmi.ProgramName)
                {
                    parent = new TreeViewItem();
                    parent.Header = tmi.ProgramName;
                    lastKey = tmi.ProgramName;
                    tvHotKeys.Items.Add(parent);
                    parent.IsExpanded = true;
                }

                TreeViewItem child = new TreeViewItem();
                // Membership is by Id, so the label shows the key bound to any item with the same
                // program and event names.
                if (_composer.HotKeys.ContainsMenuItem(tmi))
                {
                    child.Header = string.Format("{0} ({1})", tmi.EventName, _composer.HotKeys.GetKey(tmi).Key.ToString());
                }
                else
                {
                    child.Header = string.Format("{0}", tmi.EventName);
                }
                // The tag lets the double-click handler recover the item.
                child.Tag = tmi;
                parent.Items.Add(child);
                child.MouseDoubleClick += new MouseButtonEventHandler(child_MouseDoubleClick);
            }
                        
        }

        private void child_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            TreeViewItem item = sender as TreeViewItem;
            TrayMenuItem tmi = (TrayMenuItem)item.Tag;
            setUnsetHotKey(item, tmi);
        }

        private void setUnsetHotKey(TreeViewItem selected, TrayMenuItem tmi)
        {
            if (selected.Parent == null) return;

            HotKeyForm hkf;
            if (_composer.HotKeys.ContainsMenuItem(tmi))
            {
                HotKeys.SystemHotKey sh = _composer.HotKeys.GetKey(tmi);
                // Pre-fills the dialog with the current key and Windows flag.
                hkf = new HotKeyForm(sh.Key.Key, sh.Key.WindowsKey);
            }
            else
            {
                hkf = new HotKeyForm(System.Windows.Forms.Keys.None, false);
            }

            if (hkf.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {

                TrayRunner.HotKeys.WhichHotKey wh = new TrayRunner.HotKeys.WhichHotKey(hkf.KeyPressed, hkf.WinPressed);
                // The check covers every bound key, this item's own included, so choosing the
                // current key again shows the message and changes nothing.
                if (_composer.HotKeys.ContainsHotKey(wh))
                {
                    MessageBox.Show("Key already registered! -> " + wh.ToString());
                }
                else
                {
                    if (_composer.HotKeys.ContainsMenuItem(tmi))
                    {
                        // The old registration is released before any new one is made.
                        _composer.HotKeys.GetKey(tmi).unsetHotKey();
                        _composer.HotKeys.RemoveHotKey(tmi);
                    }
                    // Keys.None comes from Clear, or from OK without a key pressed; the item is
                    // then left unbound.
                    if (wh.Key != System.Windows.Forms.Keys.None)
                    {
                        _composer.HotKeys.AddMenuItem(wh, tmi);

                        // For example, an event named Show bound to a key is labelled "Show (<key
                        // text>)", matching the format used when the tree is built.
                        selected.Header = string.Format("{0} ({1})", tmi.EventName, wh.ToString());
                    }
                    else
                    {
                        selected.Header = string.Format(tmi.EventName);

                    }
                }
            }
            hkf.Dispose();

        }

        private void SettingsWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        private void mExit_Click(object sender, RoutedEventArgs e)
        {
            Close();
            // The settings window closes first, then the main window, as the tray's Close item
            // does.
            App.Current.MainWindow.Close();
        }

    }
}
