/*
 * Adds a tray plugin, exported through MEF as an ITrayProgram, with three menu actions: show the
 * current Windows Media Player song, type it into the focused window, or open a URL taken from
 * clipboard text. OnStartup builds the label-to-handler map that TrayMenuItems returns, so
 * TrayMenuItems is null until OnStartup has run. Both song actions go through getPlayingSong,
 * which hands back an open registry key that the caller must close.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.Win32;
using System.Windows.Forms;
using System.ComponentModel.Composition;
using TrayRunner;
using System.Text.RegularExpressions;

namespace DataGrab
{
    [Export(typeof(ITrayProgram))]
    public class DataGrabber : ITrayProgram
    {
        SortedDictionary<string, EventHandler> _trayMenuItems;

        public string ProgramName
        {
            get { return "DataGrabber"; }
        }

        public string IconFileName
        {
            get { return "litening.ico"; }
        }

        public System.Drawing.Icon ProgramIcon
        {
            get { return null; }
        }

        public string Description
        {
            get { return "Misc functions to grab data, mainly from Windows Media Player and URLs"; }
        }

        public void OnStartup()
        {
            System.Threading.Thread.CurrentThread.SetApartmentState(System.Threading.ApartmentState.STA);
            // A SortedDictionary orders the menu labels alphabetically: "Grab URL", "Paste Current
            // Song", "Show Current Song". Adding a duplicate label would throw.
            _trayMenuItems = new SortedDictionary<string, EventHandler>();
            _trayMenuItems.Add("Show Current Song", songGrabbed);
            _trayMenuItems.Add("Paste Current Song", typeSong);
            _trayMenuItems.Add("Grab URL", urlGrabbed);
        }

        public SortedDictionary<string, EventHandler> TrayMenuItems
        {
            get { return _trayMenuItems; }
        }

        /// <summary>
        /// Returns the open metadata key only when it has a Title value. Otherwise it closes any
        /// key it opened, shows a warning, and returns null.
        /// </summary>
        RegistryKey getPlayingSong()
        { 
            RegistryKey currUsr = Registry.CurrentUser;
            RegistryKey song = currUsr.OpenSubKey(@"Software\Microsoft\MediaPlayer\CurrentMetadata");

            if (song == null || song.GetValue("Title") == null)
            {
                if (song != null)
                    song.Close();
                MessageBox.Show("No song playing", "No song playing", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, MessageBoxOptions.ServiceNotification);
                return null;
            }

            return song;
        }

		public void songGrabbed(object sender, System.EventArgs e)
		{
            RegistryKey song = getPlayingSong();
            if (song != null)
            {
                MessageBox.Show(String.Format("Now Playing:\nAuthor:{0}\nAlbum:{1}\nSong:{2} ({3})",
                                song.GetValue("Author"),
                                song.GetValue("Album"),
                                song.GetValue("Title"),
                                song.GetValue("durationString")), "Now Playing", MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1, MessageBoxOptions.ServiceNotification);
                song.Close();
            }
		}

        public void typeSong(object sender, EventArgs e)
        { 
            RegistryKey song = getPlayingSong();
            if (song != null)
            {
                // The format string has three placeholders, so the fourth argument,
                // durationString, does not appear in the typed text.
                string paste = String.Format("Now Playing: {0} - {1} - {2}", 
                                song.GetValue("Author"),
                                song.GetValue("Album"),
                                song.GetValue("Title"),
                                song.GetValue("durationString"));
                // The key can be closed here because its values have already been copied into the
                // string.
                song.Close();

                // SendKeys treats these characters as commands; brace them so they are typed literally
                paste = Regex.Replace(paste, @"[+^%~(){}\[\]]", "{$0}");

                // SendWait types into whichever window has focus and waits until the keystrokes
                // are processed.
                SendKeys.SendWait(paste);
            }
        }

        void showNoUrl()
        {
            MessageBox.Show("No URL to view!", "No Url!", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, MessageBoxOptions.ServiceNotification);        
        }

        public void urlGrabbed(object sender, System.EventArgs e)
        {
            IDataObject iData = Clipboard.GetDataObject();
            try
            {
                // GetData returns null when the clipboard holds no text, and that case takes the
                // no-URL path.
                string s = (string)iData.GetData(typeof(System.String));
                if (s == null)
                {
                    showNoUrl();                
                    return;
                }

                s = s.Replace("\r", "");
                s = s.Replace("\n", "");
                s = s.Replace("\t", "");
                s = s.Replace(" ", "");
                s = s.Replace(">", "");
                s = s.Trim();

                if (s.EndsWith("."))
                    s = s.Substring(0, s.Length - 1);

                Match m = Regex.Match(s, @"\w*://");
                if (m.Success)
                {
                    // Launches Internet Explorer from a fixed install path and passes the cleaned
                    // text as its argument.
                    Process.Start(@"c:\Program Files\Internet Explorer\IExplore.exe", s);
                }
                else
                    showNoUrl();
            }
            catch (Exception ex)
            {
                // Any failure, including a clipboard read error, is shown as the full exception
                // text instead of being rethrown.
                MessageBox.Show(ex.ToString(), "Exception!", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, MessageBoxOptions.ServiceNotification);
            }
        }

        public void OnShutdown()
        {
        }

        public void KeepAlive()
        {
        }

    }
}
