/*
 * Tests the BackgroundCreator plug-in from end to end, and its helper classes directly. The
 * end-to-end tests compose the plug-in from the Plugins folder, give it a MyProperties and start
 * it on the shared UI thread. They then call its tray menu handlers and read back the bitmap it
 * wrote to CreatedWallpaper.bmp, along with the registry wallpaper value. _saved counts
 * OnSettingsSaved raises, so a test can check that one change led to exactly one save. The last
 * three tests exercise ImageHistory, ImageInformation equality and the SaveProperties round trip
 * with no plug-in running.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using BackgroundCreator;
using Microsoft.Win32;
using TrayRunner;
using TrayRunner.Persistence;
using Xunit;

namespace Tests
{
    public class BackgroundCreatorTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own GUID-named temp
        /// folder. The images of one test never appear in another test's directory.
        /// </summary>
        readonly string _images = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        readonly string _red;
        readonly string _blue;
        /// <summary>
        /// Incremented by the handler that Start attaches before OnStartup, so saves made during
        /// startup are counted too.
        /// </summary>
        int _saved;

        /// <summary>
        /// The tests read the drawn wallpaper from this file, and the first test expects the
        /// registry Wallpaper value to hold this path.
        /// </summary>
        static readonly string Wallpaper = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CreatedWallpaper.bmp");

        public BackgroundCreatorTests()
        {
            _red = MakeImage("red.png", 40, 20, Color.Red);
            _blue = MakeImage("blue.png", 60, 30, Color.Blue);
            // CreateSubKey opens the desktop key or creates it, so the key exists with a known
            // TileWallpaper value before the plug-in touches it.
            Registry.CurrentUser.CreateSubKey(@"Control Panel\Desktop").SetValue("TileWallpaper", "1");
            // Makes sure the folder that will hold the wallpaper file exists before the plug-in
            // writes there.
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
        }

        /// <summary>
        /// Writes a solid-colour PNG of the given size into the test folder and returns its full
        /// path. The Graphics is disposed before Save, so the fill is finished when the file is
        /// written.
        /// </summary>
        string MakeImage(string name, int width, int height, Color color)
        {
            string file = Path.Combine(_images, name);
            using (Bitmap bitmap = new Bitmap(width, height))
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                    g.Clear(color);
                bitmap.Save(file, ImageFormat.Png);
            }
            return file;
        }

        /// <summary>Composed from the Plugins folder and started as Composer does.</summary>
        BackgroundInformation Start(MyProperties props)
        {
            // The same composed object is also used as ITrayProgramPersistence and
            // BackgroundInformation. Settings are assigned before OnStartup, in the order Composer
            // uses.
            ITrayProgram program = Plugins.Compose().Program("BackgroundCreator");
            ITrayProgramPersistence persist = (ITrayProgramPersistence)program;
            persist.PersistentSettings = props;
            // Attached before startup so that a save made during startup, such as the one the
            // corrupt-image test waits for, is counted.
            persist.OnSettingsSaved += (sender, e) => _saved++;
            UiThread.Run(() => program.OnStartup());
            BackgroundInformation info = (BackgroundInformation)program;
            // OnStartup lays out the monitors and applies the saved types on a thread of its own.
            BackgroundType first = props.BackgroundTypePerMonitor.Length > 0 ? props.BackgroundTypePerMonitor[0] : BackgroundType.Random;
            // WaitFor keeps polling while the lambda returns null and throws TimeoutException
            // after ten seconds. A non-null info means the monitor list is complete and monitor 0
            // has its expected type.
            UiThread.WaitFor(() => info.Monitors != null && info.Monitors.Count == Screen.AllScreens.Length
                && info.Monitors[0].BackgroundType == first ? info : null);
            Thread.Sleep(200);
            return info;
        }

        static Bitmap ChangeBackground(BackgroundInformation info)
        {
            // Run uses Invoke, so the handler has finished drawing and saving when this returns.
            UiThread.Run(() => info.TrayMenuItems["Change Background"](info, EventArgs.Empty));
            // The file's bytes are read into memory first, so the Bitmap holds no handle on the
            // file and a later change can overwrite it.
            using (MemoryStream stream = new MemoryStream(File.ReadAllBytes(Wallpaper)))
                return new Bitmap(stream);
        }

        static int Rgb(Color color)
        {
            // Drops the alpha byte so that drawn pixels and system colours compare on RGB only.
            // For example, Color.Red gives 0xFFFF0000, which becomes 0xFF0000.
            return color.ToArgb() & 0xFFFFFF;
        }

        [Fact]
        public void ChangeBackgroundDrawsAnImageFromTheFolderCentredOnThePrimaryMonitor()
        {
            BackgroundInformation info = Start(new MyProperties { ImageDirectory = _images });

            Bitmap wallpaper = ChangeBackground(info);

            // A single bitmap spans the whole virtual screen. The pixel checks below use
            // primary-screen coordinates, so they assume the primary monitor sits at the bitmap's
            // origin.
            Assert.Equal(SystemInformation.VirtualScreen.Size, wallpaper.Size);
            // Single requires that exactly one image was recorded as viewed. Its path tells which
            // of the two images was drawn.
            ImageInformation chosen = info.Props.ViewedImages.Single();
            Size size = chosen.FullName == _red ? new Size(40, 20) : new Size(60, 30);
            Color color = chosen.FullName == _red ? Color.Red : Color.Blue;
            Rectangle primary = Screen.PrimaryScreen.Bounds;
            // Centring with integer division: on a 1280x1024 primary, the red 40x20 image gives
            // left 620 and top 502.
            int left = (primary.Width - size.Width) / 2, top = (primary.Height - size.Height) / 2;
            Assert.Equal(Rgb(color), Rgb(wallpaper.GetPixel(left, top)));
            Assert.Equal(Rgb(color), Rgb(wallpaper.GetPixel(left + size.Width - 1, top + size.Height - 1)));
            // The pixel just left of the image and the pixel just below it must still show the
            // desktop colour, which proves the image was not scaled up.
            Assert.Equal(Rgb(SystemColors.Desktop), Rgb(wallpaper.GetPixel(left - 1, top)));
            Assert.Equal(Rgb(SystemColors.Desktop), Rgb(wallpaper.GetPixel(left, top + size.Height)));
            Assert.Equal(Wallpaper, Registry.CurrentUser.OpenSubKey(@"Control Panel\Desktop").GetValue("Wallpaper"));
            Assert.Equal(1, _saved);
        }

        [Fact]
        public void AnEmptyFolderLeavesTheDesktopColour()
        {
            // The empty folder sits inside the test folder, so the plug-in finds no images there,
            // not even the two PNGs beside it.
            BackgroundInformation info = Start(new MyProperties { ImageDirectory = Directory.CreateDirectory(Path.Combine(_images, "empty")).FullName });

            Bitmap wallpaper = ChangeBackground(info);

            // With no image to draw, the centre keeps the desktop colour, yet a save still happens
            // once.
            Assert.Equal(Rgb(SystemColors.Desktop), Rgb(wallpaper.GetPixel(Screen.PrimaryScreen.Bounds.Width / 2, Screen.PrimaryScreen.Bounds.Height / 2)));
            Assert.Equal(1, _saved);
        }

        [Fact]
        public void WithIntervalChangesOffOnlyAChangeByHandRuns()
        {
            // Default settings mean no image directory and no interval changes.
            BackgroundInformation info = Start(new MyProperties());

            // Post is used because the handler shows a modal box and would block Run until the box
            // closed.
            UiThread.Post(() => info.TrayMenuItems["Change Background"](info, EventArgs.Empty));

            Assert.Equal("You must select an image directory!", UiThread.CloseMessageBox(""));
            // After the box is closed, a second wait shows that no further untitled box appears.
            // Only the change made by hand ran.
            Thread.Sleep(1500);
            Assert.False(UiThread.Run(() => Application.OpenForms.Cast<Form>().Any(f => f.Visible && f.Text == "")));
        }

        [Fact]
        public void ACorruptImageIsReportedAndTheIntervalChangeGoesOn()
        {
            string bad = Path.Combine(_images, "bad.png");
            // Text written under a .png name, so the file exists but cannot be loaded as an image.
            File.WriteAllText(bad, "not an image");
            MyProperties props = new MyProperties { ChangeAtInterval = true };
            props.BackgroundTypePerMonitor = new[] { BackgroundType.SpecificImage };
            props.SpecificImagePerMonitor = new[] { bad };

            BackgroundInformation info = Start(props);

            // The error box appears during startup, which the specific-image setting for monitor 0
            // triggers.
            Assert.StartsWith("Problem loading up the image: " + bad, UiThread.CloseMessageBox(""));
            // After the box is closed, the interval change still ends in a save.
            UiThread.WaitFor(() => _saved == 1 ? info : null);
        }

        [Fact]
        public void ScaleImageUpFitsTheImageAndNoneLeavesTheDesktopColour()
        {
            Rectangle primary = Screen.PrimaryScreen.Bounds;
            MyProperties scaled = new MyProperties { ScaleImageUp = true };
            scaled.BackgroundTypePerMonitor = new[] { BackgroundType.SpecificImage };
            scaled.SpecificImagePerMonitor = new[] { _red };

            Bitmap wallpaper = ChangeBackground(Start(scaled));

            // 40x20 on the monitor: the width fits, the height is half of it, centred. Scaling
            // blurs about one source pixel (32 here) at the edges, so the checks keep clear of it.
            int height = primary.Width / 2, top = (primary.Height - height) / 2, middle = primary.Width / 2;
            // Worked for 1280x1024: height is 640, top is 192, and the red probes sit at rows 352
            // and 672. The desktop probes sit at rows 144 and 880.
            Assert.Equal(Rgb(Color.Red), Rgb(wallpaper.GetPixel(middle, top + height / 4)));
            Assert.Equal(Rgb(Color.Red), Rgb(wallpaper.GetPixel(middle, top + height * 3 / 4)));
            Assert.Equal(Rgb(SystemColors.Desktop), Rgb(wallpaper.GetPixel(middle, top - 48)));
            Assert.Equal(Rgb(SystemColors.Desktop), Rgb(wallpaper.GetPixel(middle, top + height + 48)));

            MyProperties none = new MyProperties { ImageDirectory = _images };
            // BackgroundType.None with a null specific image. The folder does hold images, but
            // none is drawn, and the centre stays the desktop colour.
            none.BackgroundTypePerMonitor = new[] { BackgroundType.None };
            none.SpecificImagePerMonitor = new string[] { null };

            wallpaper = ChangeBackground(Start(none));

            Assert.Equal(Rgb(SystemColors.Desktop), Rgb(wallpaper.GetPixel(primary.Width / 2, primary.Height / 2)));
        }

        [Fact]
        public void ConfigOpensTheConfigWindowWithThePrimaryMonitorFirst()
        {
            BackgroundInformation info = Start(new MyProperties { ImageDirectory = _images });

            // Run returns once the handler does, so the config window is waited for afterwards
            // rather than assumed to be open.
            UiThread.Run(() => info.TrayMenuItems["Config"](info, EventArgs.Empty));

            Form config = UiThread.WaitForForm("Background Creator Config");
            // The combo box is found by control name through the whole control tree and read on
            // the UI thread.
            string first = UiThread.Run(() => (string)((ComboBox)config.Controls.Find("monitorList", true).Single()).Items[0]);
            UiThread.Run(() => config.Close());
            Assert.Equal("Primary Monitor (1)", first);
        }

        [Fact]
        public void ImageHistoryListsTheFilesThatExistNewestFirst()
        {
            // Given in the order red, gone, blue. gone.png is deleted before the window is built.
            List<ImageInformation> viewed = new List<ImageInformation>
            {
                new ImageInformation(_red),
                new ImageInformation(MakeImage("gone.png", 1, 1, Color.Black)),
                new ImageInformation(_blue),
            };
            File.Delete(Path.Combine(_images, "gone.png"));

            string[] names = UiThread.Run(() =>
            {
                using (ImageHistory history = new ImageHistory(viewed))
                    return history.Controls.OfType<ListView>().Single().Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
            });

            // The expected list is the reverse of the given order, and the deleted file is left
            // out.
            Assert.Equal(new[] { "blue.png", "red.png" }, names);
        }

        [Fact]
        public void ImagesWithTheSamePathCaseAsideAreOneKeyAndShowTheirPath()
        {
            ImageInformation image = new ImageInformation(_red);
            // The second object differs only in FileName case. The set holding a single item shows
            // that the two are equal and hash alike.
            HashSet<object> set = new HashSet<object> { image, new ImageInformation(_red) { FileName = "RED.png" } };

            Assert.Single(set);
            // Formatting the object gives its full path.
            Assert.Equal(_red, string.Format("{0}", image));
        }

        [Fact]
        public void SettingsSurviveASaveAndLoadAndAMissingFileLoadsAsNull()
        {
            MyProperties props = new MyProperties { ImageDirectory = _images, ChangeAtIntervalMinutes = 7, ScaleImageUp = true };
            props.BackgroundTypePerMonitor = new[] { BackgroundType.SpecificImage, BackgroundType.None };
            props.SpecificImagePerMonitor = new[] { _red, null };
            props.ViewedImages.Add(new ImageInformation(_blue) { LastUsed = new DateTime(2020, 1, 2, 3, 4, 5) });

            // A .gz-named options file in the temp folder. LoadObject is given the type to read it
            // back as.
            SaveProperties.SaveObject(props, _images, "BackgroundCreator.options.gz");
            MyProperties loaded = (MyProperties)SaveProperties.LoadObject(typeof(MyProperties), _images, "BackgroundCreator.options.gz");

            Assert.Equal(_images, loaded.ImageDirectory);
            Assert.Equal(7, loaded.ChangeAtIntervalMinutes);
            Assert.True(loaded.ScaleImageUp);
            Assert.Equal(props.BackgroundTypePerMonitor, loaded.BackgroundTypePerMonitor);
            Assert.Equal(props.SpecificImagePerMonitor, loaded.SpecificImagePerMonitor);
            ImageInformation image = loaded.ViewedImages.Single();
            Assert.Equal(_blue, image.FullName);
            // LastUsed comes back to the second, along with the paths, the enum array and the
            // array holding a null entry.
            Assert.Equal(new DateTime(2020, 1, 2, 3, 4, 5), image.LastUsed);
            // A file that does not exist loads as null rather than throwing.
            Assert.Null(SaveProperties.LoadObject(typeof(MyProperties), _images, "missing.options.gz"));
        }
    }
}
