using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using TrayRunner;
using Xunit;

namespace Tests
{
    public class ShowDesktopIconsTests : IDisposable
    {
        readonly string _directory = Directory.GetCurrentDirectory();
        readonly string _shared;
        readonly string _user = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
        readonly DateTime _modified = new DateTime(2021, 3, 4, 5, 6, 7);

        public ShowDesktopIconsTests()
        {
            // DesktopList finds the shared desktop through a Windows path, relative to the
            // current folder here, or beside CommonApplicationData.
            Directory.SetCurrentDirectory(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName);
            _shared = Environment.OSVersion.Version.Major == 6
                ? Path.Combine(new DirectoryInfo(@"c:\\users\\public\\desktop").Parent.FullName, "Desktop")
                : Path.Combine(new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)).Parent.FullName, "Desktop");
            foreach (string folder in new[] { _shared, _user })
            {
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
                Directory.CreateDirectory(folder);
            }
            MakeFile(_user, "c.txt");
            MakeFile(_shared, "b.txt");
            MakeFile(_user, "a.txt");
            // Mono takes a name starting with a dot as hidden.
            File.SetAttributes(MakeFile(_shared, ".hidden.txt"), FileAttributes.Hidden);
        }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(_directory);
        }

        string MakeFile(string folder, string name)
        {
            string file = Path.Combine(folder, name);
            File.WriteAllText(file, name);
            File.SetLastWriteTime(file, _modified);
            return file;
        }

        /// <summary>Composed from the Plugins folder and started as Composer does.</summary>
        static ITrayProgram Start()
        {
            ITrayProgram program = Plugins.Compose().Program("Show Desktop Icons");
            UiThread.Run(() => program.OnStartup());
            return program;
        }

        /// <summary>Runs the menu item and gives the window it shows.</summary>
        static Form Show(ITrayProgram program)
        {
            UiThread.Post(() => program.TrayMenuItems["Show Desktop Icons"](program, EventArgs.Empty));
            return UiThread.WaitForForm("DesktopList");
        }

        static ListView View(Form list)
        {
            return (ListView)list.Controls.Find("listView1", true).Single();
        }

        /// <summary>Runs the menu item and gives the rows of the window it shows, then closes it.</summary>
        static string[][] ShowDesktopIcons(ITrayProgram program)
        {
            Form list = Show(program);
            return UiThread.Run(() =>
            {
                string[][] rows = View(list).Items.Cast<ListViewItem>()
                    .Select(i => i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text).ToArray()).ToArray();
                list.Close();
                return rows;
            });
        }

        [Fact]
        public void ShowDesktopIconsListsBothDesktopsVisibleFilesByName()
        {
            MakeFile(_shared, "c.txt");
            string[][] rows = ShowDesktopIcons(Start());

            string date = _modified.ToString();
            Assert.Equal(new[] { new[] { "a.txt", date }, new[] { "b.txt", date }, new[] { "c.txt", date }, new[] { "c.txt", date } }, rows);
        }

        [Fact]
        public void AFileCreatedOnTheUserDesktopIsAddedToTheList()
        {
            ITrayProgram program = Start();

            MakeFile(_user, "new.txt");

            Stopwatch watch = Stopwatch.StartNew();
            while (!ShowDesktopIcons(program).Any(r => r[0] == "new.txt"))
            {
                Assert.True(watch.ElapsedMilliseconds < 10000, "new.txt not listed");
                Thread.Sleep(100);
            }
        }

        [Fact]
        public void AFileCreatedWhileTheListIsShownIsAddedOnTheWindowsThread()
        {
            Form list = Show(Start());
            Func<ListViewItem> added = () => View(list).Items.Cast<ListViewItem>().FirstOrDefault(i => i.Text == "new.txt");

            // While the window's thread is busy, its list stays as it is.
            Assert.Null(UiThread.Run(() =>
            {
                MakeFile(_user, "new.txt");
                Thread.Sleep(1000);
                return added();
            }));
            UiThread.WaitFor(added);
            UiThread.Run(() => list.Close());
        }

        [Fact]
        public void ActivatingAFileThatCannotBeStartedSaysSo()
        {
            Form list = Show(Start());

            // The first row, a.txt, has the focus; Mono starts no document.
            UiThread.Post(() => typeof(ListView).GetMethod("OnItemActivate", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(View(list), new object[] { EventArgs.Empty }));

            Form box = UiThread.WaitForForm("");
            Assert.StartsWith("Can't execute file:", UiThread.CloseMessageBox(""));
            // The box is the starting thread's, which closes it in its own time (and changes the
            // open forms then, so they are not read while it does).
            UiThread.WaitFor(() => box.Visible ? null : list);
        }

        /// <summary>Rename on the row, then the edit ended with this name, as the list raises it.</summary>
        static void Rename(Form list, int row, string name)
        {
            ListView view = View(list);
            view.SelectedItems.Clear();
            view.Items[row].Selected = true;
            ((MenuItem)list.GetType().GetField("renameFile", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(list)).PerformClick();
            typeof(ListView).GetMethod("OnAfterLabelEdit", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(view, new object[] { new LabelEditEventArgs(row, name) });
        }

        [Fact]
        public void RenameRenamesTheRowsFileUnlessTheNameIsTaken()
        {
            Form list = Show(Start());

            UiThread.Post(() => Rename(list, 0, "d.txt"));
            UiThread.Post(() => Rename(list, 2, "d.txt"));
            string refused = UiThread.CloseMessageBox("");
            string[] files = UiThread.Run(() =>
            {
                // Mono's watcher takes a rename for a new file too, and may have added a row.
                string[] tags = View(list).Items.Cast<ListViewItem>().Take(3).Select(i => ((FileInfo)i.Tag).FullName).ToArray();
                list.Close();
                return tags;
            });

            Assert.Equal(new[] { Path.Combine(_user, "d.txt"), Path.Combine(_shared, "b.txt"), Path.Combine(_user, "c.txt") }, files);
            Assert.Equal(new[] { "a.txt", "c.txt" }, new[] { "d.txt", "c.txt" }.Select(n => File.ReadAllText(Path.Combine(_user, n))));
            Assert.False(File.Exists(Path.Combine(_user, "a.txt")));
            Assert.StartsWith("Can't rename file:", refused);
        }
    }
}
