/*
 * Tests DataGrabber's two menu handlers by calling them directly, since OnStartup is never run.
 * Both show modal boxes, so each call is posted to the UI thread, and CloseMessageBox closes the
 * box and returns its text.
 */
using System;
using System.Windows.Forms;
using DataGrab;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    /// <summary>
    /// OnStartup can't run under Mono (Thread.SetApartmentState on a started thread), so the
    /// composed program's public menu handlers are called directly, on the UI thread.
    /// </summary>
    public class DataGrabTests
    {
        const string Metadata = @"Software\Microsoft\MediaPlayer\CurrentMetadata";

        readonly DataGrabber _grabber = (DataGrabber)Plugins.Compose().Program("DataGrabber");

        [Fact]
        public void ShowCurrentSongShowsThePlayingSongOrNone()
        {
            // Writes the four values the song message is built from under the current-metadata key
            // in HKCU.
            using (RegistryKey song = Registry.CurrentUser.CreateSubKey(Metadata))
            {
                song.SetValue("Author", "An Author");
                song.SetValue("Album", "An Album");
                song.SetValue("Title", "A Title");
                song.SetValue("durationString", "03:21");
            }

            UiThread.Post(() => _grabber.songGrabbed(null, EventArgs.Empty));

            // Each field sits on its own line, with the duration in parentheses after the title.
            Assert.Equal("Now Playing:\nAuthor:An Author\nAlbum:An Album\nSong:A Title (03:21)", UiThread.CloseMessageBox("Now Playing"));

            // Removing the key both clears what this test wrote and sets up the no-song case.
            Registry.CurrentUser.DeleteSubKeyTree(Metadata);

            UiThread.Post(() => _grabber.songGrabbed(null, EventArgs.Empty));

            Assert.Equal("No song playing", UiThread.CloseMessageBox("No song playing"));
        }

        [Fact]
        public void GrabUrlWithoutASchemeShowsNoUrl()
        {
            // Clipboard access needs the STA UI thread, so it is done through Run.
            UiThread.Run(() => Clipboard.SetText("just some words."));

            UiThread.Post(() => _grabber.urlGrabbed(null, EventArgs.Empty));

            // Text with no scheme in it gives the no-URL box, whose caption differs from its text.
            Assert.Equal("No URL to view!", UiThread.CloseMessageBox("No Url!"));
        }
    }
}
