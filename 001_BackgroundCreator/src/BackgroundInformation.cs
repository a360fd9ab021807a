/*
 * Builds one wallpaper bitmap that covers the whole virtual screen, with one image drawn per
 * monitor, saves it as a BMP under local application data and sets it as the desktop wallpaper.
 * OnStartup falls back to fresh settings when none came through PersistentSettings, subscribes to
 * display changes and finishes setup on another thread that reads the monitor layout into
 * _monitors, draws a small preview of it and creates a half-second timer. Timer ticks, the tray
 * menu and the startup worker all call createBackgroundImage, which does nothing until
 * _timeOfNextChange has passed. When a change is due it picks a fixed, random or empty image per
 * monitor and hands them to the overload that composes and applies the wallpaper. Per-monitor
 * choices are copied back into the settings and OnSettingsSaved is raised after each change and at
 * shutdown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Security.Permissions;
using System.Timers;
using System.Windows.Forms;

using Microsoft.Win32;

using TrayRunner;

using BackgroundCreator.Properties;

namespace BackgroundCreator
{
	/// <summary>
	/// Exported under both interfaces so it can be imported as a tray program and as a settings
	/// provider; CreationPolicy.Any leaves shared or non-shared creation to the importer.
	/// </summary>
	[Serializable]
	[Export(typeof(ITrayProgramPersistence))]
	[Export(typeof(ITrayProgram))]
	[PartCreationPolicy(CreationPolicy.Any)]
	public class BackgroundInformation : ITrayProgram, ITrayProgramPersistence
	{
		#region Private Vars

		/// <summary>
		/// Menu captions mapped to their handlers; being sorted, "Change Background" comes before
		/// "Config" when enumerated.
		/// </summary>
		private SortedDictionary<string, EventHandler> _trayMenuItems;

		/// <summary>
		/// Primary monitor first; index i lines up with BackgroundTypePerMonitor[i] and
		/// SpecificImagePerMonitor[i] in the settings.
		/// </summary>
		private List<MonitorInformation> _monitors;
		/// <summary>
		/// A 240x120 map of the monitor layout, redrawn by every getMonitorInformation call and
		/// exposed through SmallVirtualScreenImage.
		/// </summary>
		private Bitmap _smallVirtualScreenImage;

		private Random ranGen = new Random();
		private bool _changeAtInterval = false;
		private DateTime timeNextChange = DateTime.MinValue;
		/// <summary>
		/// createBackgroundImage() returns at once while _timeOfNextChange lies in the future, so
		/// setting it to now forces the next call to apply a new wallpaper.
		/// </summary>
		private DateTime _timeOfLastChange;
		private DateTime _timeOfNextChange;
		/// <summary>
		/// Minutes and the derived milliseconds are kept in step as minutes * 60 * 1000; for
		/// example 30 gives 1,800,000.
		/// </summary>
		private int _changeAtIntervalInterval = 30;
		private int _changeAtIntervalMilliseconds = 30 * 1000 * 60;	//30 min default
		/// <summary>
		/// Polls every 500 ms; the interval length is not the timer period, because each tick
		/// checks _timeOfNextChange itself.
		/// </summary>
		private System.Timers.Timer changeAtIntervalTimer;
		/// <summary>
		/// Opened writable on the startup thread; TileWallpaper is read from it and Wallpaper is
		/// written to it.
		/// </summary>
		private RegistryKey desktopKey;

		private ConfigForm cf = null;

		/// <summary>
		/// Every change overwrites this one file.
		/// </summary>
		private String currentWallpaperLoc = "";

		private uint SPI_SETDESKWALLPAPER = 0x0014;
		private uint SPI_GETSCREENSAVERRUNNING = 0x0072;
		private int SM_REMOTESESSION = 0x1000;
		
		//image tray repositioning variables
		float smallScale = 0f;
		/// <summary>
		/// Scale and centering offsets that map virtual-screen pixels into the preview; after
		/// getMonitorInformation at most one offset is non-zero.
		/// </summary>
		int smallWidthOffset = 0;
		int smallHeightOffset = 0;
		int monitorCount = 0;

		/// <summary>
		/// Persisted settings, also read and replaced through PersistentSettings.
		/// </summary>
		private MyProperties _props;

		#endregion Private Vars

		#region Interop calls

		/// <summary>
		/// Two overloads: the string form passes a wallpaper path, and the ref bool form reads a
		/// flag back.
		/// </summary>
		[DllImport("user32.dll", EntryPoint = "SystemParametersInfo", SetLastError = true)]
		public static extern bool SystemParametersInfo(uint uiAction, uint uiParam, String pvParam, uint fWinIni);

		[DllImport("user32", EntryPoint = "SystemParametersInfo")]
		public static extern bool SystemParametersInfo(uint uiAction, uint uiParam, ref bool pvParam, uint fWinIni);

		#endregion Interop calls

		#region Public Variables

		public string ProgramName
		{
			get { return "BackgroundCreator"; }
		}

		public string IconFileName
		{
            get { return "BackgroundCreator.App.ico"; }
		}

		public Icon ProgramIcon
		{
			get { return Resources.ProgramIcon; }
		}

		public string Description
		{
			get { return "Creates a wallpaper that will properly span multiple monitors."; }
		}

		public SortedDictionary<string, EventHandler> TrayMenuItems
		{
			get { return _trayMenuItems; }
		}

		#endregion Public Variables

		/// <summary>
		/// constructor
		/// </summary>
		public BackgroundInformation()
		{
			// The menu entries exist from construction, before OnStartup has set up the timer or
			// the monitors.
			_trayMenuItems = new SortedDictionary<string, EventHandler>();
			_trayMenuItems.Add("Config", new EventHandler(onConfig));
			TrayMenuItems.Add("Change Background", new EventHandler(onChangeBackground));
		}

		#region Properties

		public List<MonitorInformation> Monitors
		{
			get { return _monitors; }
		}

		public MyProperties Props
		{
			get { return _props; }
		}

		public Bitmap SmallVirtualScreenImage
		{
			get { return _smallVirtualScreenImage; }
		}

		public bool ChangeAtInterval
		{
			get { return _changeAtInterval; }
			set
			{
				// Writes to the settings even when the value is unchanged, so _props must exist
				// (after OnStartup), and the timer must exist (after the startup thread) whenever
				// the value flips.
				_props.ChangeAtInterval = value;

				if (_changeAtInterval != value)
				{
					_changeAtInterval = value;

					if (_changeAtInterval)
					{
						changeAtIntervalTimer.Start();
						_timeOfLastChange = DateTime.Now;
						// Enabling starts a full interval from now instead of changing the
						// wallpaper at once.
						_timeOfNextChange = DateTime.Now.AddMilliseconds(ChangeAtIntervalMilliseconds);
					}
					else
					{
						changeAtIntervalTimer.Stop();
					}
				}
			}
		}

		public int ChangeAtIntervalInterval
		{
			get { return _changeAtIntervalInterval; }
			set
			{
				// Same preconditions as ChangeAtInterval. A new interval restarts the countdown
				// from now: setting 10 at 12:00 schedules 12:10 whatever was scheduled before.
				_props.ChangeAtIntervalMinutes = value;

				if (_changeAtIntervalInterval != value)
				{
					_changeAtIntervalInterval = value;
					
					_timeOfLastChange = DateTime.Now;
					_changeAtIntervalMilliseconds = _changeAtIntervalInterval * 60 * 1000;
					_timeOfNextChange = DateTime.Now.AddMilliseconds(ChangeAtIntervalMilliseconds);

					// The timer is started even when interval changes are switched off, but
					// a tick changes nothing while they are off.
					changeAtIntervalTimer.Start();
				}
			}
		}

		public int ChangeAtIntervalMilliseconds
		{
			get { return _changeAtIntervalMilliseconds; }
		}

		public DateTime TimeOfLastChange
		{
			get { return _timeOfLastChange; }
		}

		public DateTime TimeOfNextChange
		{
			get { return _timeOfNextChange; }
		}

		#endregion Properties

		/// <summary>
		/// startup
		/// </summary>
		/// 
		public void OnStartup()
		{
            try
            {

                //Initialization
                if (_props == null)
                {
                    // Settings assigned through PersistentSettings are kept; otherwise defaults
                    // are used.
                    _props = new MyProperties();
                }

                if (_props.ViewedImages == null)
                    _props.ViewedImages = new List<ImageInformation>();

                // Fields are set directly rather than through the properties, whose setters would
                // touch the timer, which does not exist yet.
                _changeAtInterval = _props.ChangeAtInterval;
                _changeAtIntervalInterval = _props.ChangeAtIntervalMinutes;

                SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;

                // The rest runs on its own thread so OnStartup returns quickly; the timer,
                // desktopKey and the monitor list are only set once that thread has run.
                Thread trayThread = new Thread(new ThreadStart(doStartupThread));
                trayThread.Start();
            }
            catch(Exception ex)
            {
                MessageBox.Show("EX:" + ex);
            }
		}

		/// <summary>
		/// do startup in separate thread in order to dump it out and return
		/// to the trayRunner program so it can load the next app.
		/// </summary>
		private void doStartupThread()
		{
			try
			{
				string myAppDataDir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
				currentWallpaperLoc = Path.Combine(myAppDataDir, @"CreatedWallpaper.bmp");

				RegistryKey hkcu = Registry.CurrentUser;
				desktopKey = hkcu.OpenSubKey(@"Control Panel\Desktop", true);

				// A missing value counts as 0. The composition assumes tiling, because monitors
				// left of or above the primary are wrapped to the far side of the bitmap.
				int lWallpaperTiledValue = Convert.ToInt32(desktopKey.GetValue("TileWallpaper", 0));
				if (lWallpaperTiledValue == 0)
				{
					MessageBox.Show("Please set the current wallpaper type to 'tiled'");
				}

				// Recomputed from the minutes loaded from the settings.
				_changeAtIntervalMilliseconds = _changeAtIntervalInterval * 1000 * 60;
				changeAtIntervalTimer = new System.Timers.Timer(500.0);
				changeAtIntervalTimer.Elapsed += changeAtIntervalElapsed;

				// Needs _props, which OnStartup has already ensured.
				getMonitorInformation();

				// A saved directory that no longer exists is cleared, so random monitors ask for a
				// new one instead of failing in Directory.GetFiles.
				if (!String.IsNullOrEmpty(_props.ImageDirectory))
				{
					DirectoryInfo imageDirInfo = new DirectoryInfo(_props.ImageDirectory);
					if (!imageDirInfo.Exists)
					{
						MessageBox.Show("Images directory does not exist. Please set a new one", "Invalid Image Directory", MessageBoxButtons.OK, MessageBoxIcon.Warning);
						_props.ImageDirectory = null;
					}
				}

				if (_changeAtInterval)
				{
					// Makes the first createBackgroundImage call apply a wallpaper right at
					// startup instead of a full interval later.
					_timeOfNextChange = DateTime.Now;

					//send this off on different thread so we dont mess up starting up the TrayApp
					BackgroundWorker bw = new BackgroundWorker();
					bw.DoWork += new DoWorkEventHandler(bw_DoWork);
					bw.RunWorkerAsync();
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show("Exception:" + ex);
			}
		}

		void bw_DoWork(object sender, DoWorkEventArgs e)
		{
			// Polling starts only after the first wallpaper is done. When interval mode is off at
			// startup, the timer stays stopped until a setter or a menu change enables it.
			createBackgroundImage();
			changeAtIntervalTimer.Start();
		}

		/// <summary>
		/// initialize monitorinformation
		/// </summary>
		private void getMonitorInformation()
		{
			//create the image
			int smallImageWidth = 240;
			int smallImageHeight = 120;

			// The previous layout is released unless an open config window still shows it.
			if ((_smallVirtualScreenImage != null) && ((cf == null) || (cf.Visible == false)))
				_smallVirtualScreenImage.Dispose();
			// Starts each rebuild from an all-black preview.
			_smallVirtualScreenImage = new Bitmap(smallImageWidth, smallImageHeight);
			Graphics lSmallVirtualScreenGR = Graphics.FromImage(_smallVirtualScreenImage);
			lSmallVirtualScreenGR.FillRectangle(Brushes.Black, 0, 0, _smallVirtualScreenImage.Width, _smallVirtualScreenImage.Height);
			lSmallVirtualScreenGR.Dispose();

			smallScale = 0f;
			smallWidthOffset = 0;
			smallHeightOffset = 0;

			// The virtual screen is fitted into the preview keeping its aspect: the smaller scale
			// wins and the other axis is centered. For 3840x1080, xScale 0.0625 beats yScale
			// 0.111, the scaled height 67.5 rounds to 68, and smallHeightOffset is (120 - 68) / 2
			// = 26.
			float xScale = (float)smallImageWidth / (float)SystemInformation.VirtualScreen.Width;
			float yScale = (float)smallImageHeight / (float)SystemInformation.VirtualScreen.Height;
			if (xScale > yScale)
			{
				smallScale = yScale;
				int scaledWidth = Convert.ToInt32(SystemInformation.VirtualScreen.Width * smallScale);
				smallWidthOffset = (smallImageWidth - scaledWidth) / 2;
			}
			else
			{
				smallScale = xScale;
				int scaledHeight = Convert.ToInt32(SystemInformation.VirtualScreen.Height * smallScale);
				smallHeightOffset = (smallImageHeight - scaledHeight) / 2;
			}

			// Reset before the monitors are created again, so the numbering starts over on every
			// rebuild.
			monitorCount = 0;
			MonitorInformation.resetMonitorCount();

			//iterate monitors
			_monitors = new List<MonitorInformation>();
			foreach (Screen scr in Screen.AllScreens)
			{
				LayoutMonitor(scr);
			}

			// Saved choices are restored by position. Monitors past the end of the saved array
			// keep their defaults, and the specific file is read only for SpecificImage monitors.
			// SaveCurrentList writes both arrays with the same length.
			for (int i = 0; i < _monitors.Count; i++)
			{
				if (_props.BackgroundTypePerMonitor != null && _props.BackgroundTypePerMonitor.Length > i)
				{
					_monitors[i].BackgroundType = _props.BackgroundTypePerMonitor[i];
					if (_monitors[i].BackgroundType == BackgroundType.SpecificImage)
					{
						_monitors[i].SpecificImageFile = _props.SpecificImagePerMonitor[i];
					}
				}
			}
		}

		#region ChangeAtInterval methods & members

		public void onConfig(object sender, EventArgs e)
		{
			// Only one config window at a time; while one is visible, the menu item does nothing.
			// Closing it rebuilds the monitors through cf_Closed.
			if ((cf == null) || (cf.Visible == false))
			{
				cf = new ConfigForm(this);
				cf.Closed += cf_Closed;
				cf.Show();
			}
		}

		public void onChangeBackground(object sender, EventArgs e)
		{
			// Runs on the caller's thread. The timer is held off so a tick cannot start a second
			// composition, and the due time is set to now so the early return is skipped. The
			// timer is re-enabled even when interval mode is off, where ticks change nothing.
			changeAtIntervalTimer.Enabled = false;
			_timeOfNextChange = DateTime.Now;
			createBackgroundImage();
			changeAtIntervalTimer.Enabled = true;
		}

		private void changeAtIntervalElapsed(object sender, ElapsedEventArgs e)
		{
			// System.Timers.Timer raises Elapsed on pool threads, so the timer is disabled while
			// the work runs to keep ticks from overlapping.
			if (_changeAtInterval && this._timeOfNextChange < DateTime.Now)
			{
				changeAtIntervalTimer.Enabled = false;
				createBackgroundImage();
				changeAtIntervalTimer.Enabled = true;
			}
		}

		private string getRandomImage(ArrayList images)
		{
			// An empty list yields "", which callers treat as no image.
			if (images.Count > 0)
			{
				int rIndex = ranGen.Next(images.Count);
				return ((string)images[rIndex]);
			}
			else
			{
				return "";
			}
		}

		/// <summary>
		/// Walks the whole folder tree. Extensions are matched after ToLower, so "A.JPG" is
		/// included and "a.tiff" is not. The entries are full paths from Directory.GetFiles.
		/// </summary>
		private ArrayList getImages(string _imageDir)
		{
			ArrayList retVal = new ArrayList();
			string[] files = Directory.GetFiles(_imageDir);
			foreach (string imageLoc in files)
			{
				FileInfo file = new FileInfo(imageLoc);
				switch (file.Extension.ToLower())
				{
					case ".bmp":
					case ".jpg":
					case ".jpeg":
					case ".gif":
					case ".png":
						retVal.Add(imageLoc);
						break;
					default:
						//Not an image
						break;
				}
			}

			string[] dirs = Directory.GetDirectories(_imageDir);
			foreach (string dir in dirs)
			{
				ArrayList dimages = getImages(dir);
				retVal.AddRange(dimages);
			}

			return retVal;
		}

		/// <summary>
		/// Same field order as the Win32 RECT that GetWindowRect fills.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private struct RECT{
			public int left, top, right, bottom;
		}

		[DllImport("User32", EntryPoint = "GetSystemMetrics")]
		private static extern int GetSystemMetrics(int nIndex);

		[DllImport("User32", EntryPoint = "GetForegroundWindow")]
		private static extern IntPtr GetForegroundWindow();

		[DllImport("User32", EntryPoint = "GetWindowRect")]
		private static extern bool GetWindowRect(IntPtr hwnd, out RECT lpRect);

		[DllImport("User32", EntryPoint = "GetWindowText")]
		static extern int GetWindowText(IntPtr handle, System.Text.StringBuilder sb, int maxCount);

		[DllImport("User32", EntryPoint = "GetWindowModuleFileName")]
		static extern uint GetWindowModuleFileName(IntPtr handle, System.Text.StringBuilder sb, uint max);

		/// <summary>
		/// detect if a full screen program is about to be used. This avoids
		/// annoying task switches when window forms come to the top.
		/// </summary>
		/// <returns></returns>
		private bool IsForegroundFullScreen()
		{
            // Only the primary monitor is checked. The window counts as full screen if it starts
            // at (0,0) or (-1,-1) and ends at the primary size or one pixel past it. On a
            // 1920x1080 primary, (0,0)-(1920,1080) and (-1,-1)-(1921,1081) both match; the two
            // checks are separate, so (0,0)-(1921,1081) matches too.
            RECT rFore;
            IntPtr handle = GetForegroundWindow();
			GetWindowRect(handle, out rFore);
			if ((rFore.left == 0 && rFore.top == 0) || (rFore.left == -1 && rFore.top == -1))
			{
                var lPrimary = SystemInformation.PrimaryMonitorSize;
                if (rFore.bottom == lPrimary.Height && rFore.right == lPrimary.Width)
                    return true;
                else if (rFore.bottom == lPrimary.Height + 1 && rFore.right == lPrimary.Width + 1)
                    return true;
            }
            return false;
		}

		/// <summary>
		/// uses all images and current monitor settings to create a background image
		/// </summary>
		internal void createBackgroundImage()
		{
			// Lowers the priority of whichever thread calls, and it stays lowered after return.
			Thread.CurrentThread.Priority = ThreadPriority.BelowNormal;
			if (_timeOfNextChange > DateTime.Now)
				return;

			bool isScreenSaverRunning = true;
			SystemParametersInfo(SPI_GETSCREENSAVERRUNNING, 0, ref isScreenSaverRunning, 0);
			if (isScreenSaverRunning || GetSystemMetrics(SM_REMOTESESSION) == 1 || IsForegroundFullScreen())
			{
				//delay til next try
				_timeOfNextChange = _timeOfNextChange.AddMinutes(1);
				return;
			}

			lock (this)
			{
				// imageNames follows _monitors by index. The first pass fills None and
				// SpecificImage monitors, and the second fills Random ones.
				string[] imageNames = new string[_monitors.Count];
				ArrayList chosenImages = new ArrayList();
				for (int i = 0; i < _monitors.Count; i++)
				{
					MonitorInformation mI = _monitors[i];

					switch (mI.BackgroundType)
					{
						case BackgroundType.None:
							imageNames[i] = "";
							break;

						case BackgroundType.SpecificImage:
							if ((_monitors[i].SpecificImageFile == null) || (_monitors[i].SpecificImageFile == ""))
							{
								MessageBox.Show("Not all Monitors setup");
								// The wallpaper is left unchanged and the next try waits a whole
								// interval, so the message is not shown again at every tick.
								_timeOfNextChange = DateTime.Now.AddMilliseconds(ChangeAtIntervalMilliseconds);
								return;
							}
							imageNames[i] = _monitors[i].SpecificImageFile;
							chosenImages.Add(imageNames[i]);
							break;
					}
				}

				for (int i = 0; i < _monitors.Count; i++)
				{
					MonitorInformation mI = _monitors[i];

					// The folder tree is scanned again for every monitor, whatever its type.
					ArrayList images = _props.ImageDirectory == null ? new ArrayList() : getImages(_props.ImageDirectory);
					if (mI.BackgroundType == BackgroundType.Random)
					{
						// Returns with the wallpaper and the schedule unchanged.
						if (_props.ImageDirectory == null)
						{
							MessageBox.Show("You must select an image directory!");
							return;
						}

						// Up to images.Count * 10 draws try to avoid recently viewed files,
						// comparing with ImageInformation's own equality; after that the last draw
						// is used anyway. With 3 images that is up to 30 draws. An empty folder
						// stops after one draw with "".
						string randomImage = "";
						int tries = 0;
						do
						{
							randomImage = getRandomImage(images);
							tries++;
						} while (tries < images.Count * 10 && _props.ViewedImages.Contains(new ImageInformation(randomImage)));
						// A folder without images gives "", which has no file to remember.
						if (randomImage != "")
							_props.ViewedImages.Add(new ImageInformation(randomImage));

						// The history is cleared once it holds as many entries as the folder has
						// images. With 5 images, the fifth addition empties it. An empty folder
						// clears it on every change.
						if (_props.ViewedImages.Count >= images.Count)
						{
							_props.ViewedImages.Clear();
						}

						imageNames[i] = randomImage;
						if (randomImage != "")
						{
							chosenImages.Add(randomImage);
						}
					}
				}

				for (int i = 0; i < imageNames.Length; i++)
				{
					// Records the file each monitor is now showing.
					_monitors[i].CurrentImageFile = imageNames[i];
				}

				// Composes and applies the wallpaper. The forced collection follows the release of
				// the full-screen bitmaps, and SaveCurrentList raises OnSettingsSaved with the
				// updated history.
				createBackgroundImage(imageNames);
				GC.Collect();

				SaveCurrentList();
			}
		}

		/// <summary>
		/// given the filename of the desired images, change the background image
		/// </summary>
		/// <param name="imageFiles"></param>
		private void createBackgroundImage(string[] imageFiles)
		{
			// Reset here, so every path that applies a wallpaper starts a new interval.
			_timeOfLastChange = DateTime.Now;
			_timeOfNextChange = DateTime.Now.AddMilliseconds(ChangeAtIntervalMilliseconds);
			// Holds one entry per file, in the same order: an Image, or "" where no file was given
			// or loading failed.
			ArrayList hImages = new ArrayList();

			foreach (string fileLoc in imageFiles)
			{
				if ((fileLoc == null) || (fileLoc == ""))
				{
					hImages.Add("");
				}
				else
				{
					try
					{
						System.Drawing.Image image = System.Drawing.Image.FromFile(fileLoc);
						hImages.Add(image);
					}
					// A corrupt or unsupported file is reported as out of memory.
					catch (Exception ex) when (ex is System.IO.IOException || ex is OutOfMemoryException)
					{
						hImages.Add("");
						MessageBox.Show("Problem loading up the image: " + fileLoc + "\nPlease check your config settings");
					}
				}
			}

			// The bitmap is as large as the virtual screen. Monitor rectangles are in screen
			// coordinates, with the primary at (0,0), so monitors left of or above it have
			// negative coordinates.
			Rectangle transform = SystemInformation.VirtualScreen;

			Bitmap wallpaper = new Bitmap(transform.Width, transform.Height);
			Graphics gfx = Graphics.FromImage(wallpaper);

			for (int i = 0; i < _monitors.Count; i++)
			{
				var mI = _monitors[i];

				// The image is picked by the monitor's MonitorId.
				var monitorImage = hImages[mI.MonitorId];
				System.Drawing.Image monitorImg = null;
				if (monitorImage is System.Drawing.Image)
				{
					monitorImg = (System.Drawing.Image)hImages[mI.MonitorId];
				}

				// Each monitor is rendered on its own bitmap in the desktop colour, with its image
				// centered on top.
				Bitmap monitorImageBmp = new Bitmap(mI.MonitorDimensions.Width, mI.MonitorDimensions.Height);
				Graphics monitorGR = Graphics.FromImage(monitorImageBmp);
				monitorGR.FillRectangle(SystemBrushes.Desktop, 0, 0, monitorImageBmp.Width, monitorImageBmp.Height);
				if (monitorImg != null)
				{
					drawImageCentered(monitorGR, monitorImg, new Rectangle(0, 0, monitorImageBmp.Width, monitorImageBmp.Height));
				}

				// A monitor at the origin is copied as is. Other positive positions are kept, and
				// negative ones wrap. A monitor that crosses an axis is split in two. For left
				// -800 and width 1920, its right 1120 pixels go to x 0, and the full image is then
				// drawn from Width - 800, where the bitmap edge clips it so the left 800 pixels
				// land on the right edge.
				var dim = mI.MonitorDimensions;
				Rectangle rect;
				if (dim.Top == 0 && dim.Left == 0)
				{
					rect = dim;
				}
				else if (dim.Left < 0 && dim.Width > -dim.Left || dim.Top < 0 && dim.Height > -dim.Top)
                {
                    var upwards = false;
                    // Crossing the horizontal axis takes precedence; then the rows below y 0 go to
                    // the top and the rest wrap to the bottom.
                    if (dim.Top < 0 && dim.Bottom > 0)
                    {
                        upwards = true;
                    }
                    var left = dim.Left;
                    var top = dim.Top;
                    if (left < 0) left = transform.Width + left;
                    if (top < 0) top = transform.Height + top;
                    var width = dim.Width;
                    var height = dim.Height;
                    Rectangle srcRect;
                    if (upwards) {
                        rect = new Rectangle(left, 0, width, dim.Bottom);
                        srcRect = new Rectangle(0, -dim.Top, width, height + dim.Top);
                    } else {
                        rect = new Rectangle(0, top, dim.Right, height);
                        srcRect = new Rectangle(-dim.Left, 0, width + dim.Left, height);
                    }
                    gfx.DrawImage(monitorImageBmp, rect, srcRect, GraphicsUnit.Pixel);
                    rect = new Rectangle(left, top, width, height);
                } else {
                    var left = dim.Left;
                    var top = dim.Top;
                    // Fully negative monitors move by the bitmap size: at -1920 with width 1920 on
                    // a 3840-wide screen, left becomes 1920.
                    if (left < 0) left = transform.Width + left;
                    if (top < 0) top = transform.Height + top;
                    rect = new Rectangle(left, top, dim.Width, dim.Height);
                }
				gfx.DrawImage(monitorImageBmp, rect);
				monitorGR.Dispose();
				monitorImageBmp.Dispose();
			}
			gfx.Dispose();

			// write wallpaper
			wallpaper.Save(currentWallpaperLoc, ImageFormat.Bmp);
			wallpaper.Dispose();
			foreach (object image in hImages)
			{
				if (image is System.Drawing.Image)
					((System.Drawing.Image)image).Dispose();
			}

			// Applied through SystemParametersInfo, and the same path is also written to the
			// Wallpaper registry value.
			SystemParametersInfo(SPI_SETDESKWALLPAPER, 0, currentWallpaperLoc, 0x01 | 0x02);
			desktopKey.SetValue("Wallpaper", currentWallpaperLoc);
		}

		private void adjustRectIfDockedWindow(String name, ref Rectangle monitorRect)
		{
			// Each window of the named processes that spans the monitor rectangle's full height
			// and sits flush with its left or right edge has its width taken out. A window from 0
			// to 150 on a 0-1920 monitor leaves x 150 with width 1770. Zero-height windows are
			// skipped.
			Process[] processes = Process.GetProcessesByName("dsidebar");

			foreach (Process process in processes)
			{
				RECT rect;
				GetWindowRect(process.MainWindowHandle, out rect);

				if (rect.top == rect.bottom)
				{
					continue;
				}

				if (rect.top == monitorRect.Top && rect.bottom == monitorRect.Bottom)
				{
					if (rect.left == monitorRect.Left)
					{
						monitorRect.Size = new Size(monitorRect.Width - (rect.right - rect.left), monitorRect.Height);
						monitorRect.Location = new Point(rect.right, monitorRect.Top);
					}
					else if (rect.right == monitorRect.Right)
					{
						monitorRect.Size = new Size(monitorRect.Width - (rect.right - rect.left), monitorRect.Height);
					}
				}
			}
		}

		private bool LayoutMonitor(Screen scr)
		{
			//Determine background bounds
			Rectangle monitorRect = scr.Bounds;
			bool primary = scr.Primary;

			//Check settings and see if account for taskbar is enabled for the primary monitor
			//If enabled resize his background rect accordingly
			if (primary && _props.AccountForTaskbar)
			{
				// For the primary monitor, the working area excludes the taskbar.
				monitorRect = SystemInformation.WorkingArea;
			}

			adjustRectIfDockedWindow("dsidebar", ref monitorRect);

			MonitorInformation monitor = new MonitorInformation(monitorRect, primary);

			//Determine BG monitor size
			if (monitor.IsPrimary)
			{
				// The primary goes to index 0, so saved per-monitor entry 0 always means the
				// primary.
				_monitors.Insert(0, monitor);
			}
			else
			{
				_monitors.Add(monitor);
			}

			Size monitorSize = monitorRect.Size;

			Rectangle virtScreen = SystemInformation.VirtualScreen;
			// Coordinates are made relative to the virtual screen's corner, so a monitor at -1920
			// on a screen starting at -1920 gets x 0 and preview positions stay non-negative.
			Rectangle relativeMonitorLocation = new Rectangle(monitorRect.Left - virtScreen.Left, monitorRect.Top - virtScreen.Top, monitorRect.Width, monitorRect.Height);

			// Scaled, then inset 2 pixels on each side so adjacent monitors show a gap. At scale
			// 0.0625, a 1920-wide monitor at relative x 1920 gets x 122 and width 116.
			Rectangle scaledRect = new Rectangle(Convert.ToInt32(relativeMonitorLocation.X * smallScale) + smallWidthOffset + 2,
												 Convert.ToInt32(relativeMonitorLocation.Y * smallScale) + smallHeightOffset + 2,
												 Convert.ToInt32(relativeMonitorLocation.Width * smallScale) - 4,
												 Convert.ToInt32(relativeMonitorLocation.Height * smallScale) - 4);

			Graphics vgr = Graphics.FromImage(_smallVirtualScreenImage);
			using (Pen pen = new Pen(Brushes.White, 2))
				vgr.DrawRectangle(pen, scaledRect);
			vgr.FillRectangle(Brushes.DarkBlue, scaledRect);

			//number the monitors
			int myNumber = monitor.MonitorId + 1;
			Font smallFont = new Font(FontFamily.GenericSansSerif, 30, FontStyle.Bold);
			SizeF drawSize = vgr.MeasureString(myNumber.ToString(), smallFont);
			int drawLocX = Convert.ToInt32((scaledRect.Width / 2) - (drawSize.Width / 2.0f)) + scaledRect.X;
			int drawLocY = Convert.ToInt32((scaledRect.Height / 2) - (drawSize.Height / 2.0f)) + scaledRect.Y;
			vgr.DrawString(myNumber.ToString(), smallFont, Brushes.White, drawLocX, drawLocY);
			smallFont.Dispose();
			vgr.Dispose();

			// Stored in preview pixels, not screen pixels.
			monitor.ConfigRectangle = scaledRect;
			monitorCount++;

			return (true);
		}

		/// <summary>
		/// draw centered, scaled appropriately image
		/// </summary>
		/// <param name="g">graphics object to draw on</param>
		/// <param name="img">image</param>
		/// <param name="monitorRect">rectangle of monitor to draw on</param>
		private void drawImageCentered(Graphics g, Image img, Rectangle monitorRect)
		{
			// Images smaller than the monitor on both axes are drawn at natural size and centered
			// unless ScaleImageUp is set. Otherwise the smaller scale keeps the aspect and the
			// other axis is centered. On 1920x1080, a 4000x2000 image gets width scale 0.48, size
			// 1920x960 and top 60. A 1000x1000 image sits at (460,40), or becomes 1080x1080 at
			// left 420 when scaling up.
			float heightScale = (float)monitorRect.Height / (float)img.Height;
			float widthScale = (float)monitorRect.Width / (float)img.Width;

			int height = monitorRect.Height;
			int width = monitorRect.Width;
			int left = 0;
			int top = 0;

			if ((heightScale > 1f && widthScale > 1f) && !_props.ScaleImageUp)
			{
				height = img.Height;
				width = img.Width;
				left = (int)((monitorRect.Width - width) / 2.0f);
				top = (int)((monitorRect.Height - height) / 2.0f);
			}
			else if (heightScale < widthScale)
			{
				width = (int)(img.Width * heightScale);
				height = (int)(img.Height * heightScale);
				left = (int)((monitorRect.Width - width) / 2.0f);
			}
			else
			{
				width = (int)(img.Width * widthScale);
				height = (int)(img.Height * widthScale);
				top = (int)((monitorRect.Height - height) / 2.0f);
			}

			Rectangle rect = new Rectangle(left, top, width, height);
			g.DrawImage(img, rect);
		}

		#endregion ChangeAtInterval methods & members

		public void OnShutdown()
		{
			// Stores the per-monitor choices and raises OnSettingsSaved one last time.
			SaveCurrentList();
		}

		/// <summary>
		/// save the list of recently viewed images so that we dont keep showing the same ones
		/// </summary>
		private void SaveCurrentList()
		{
			// Rebuilt at the current monitor count, so entries for monitors no longer present are
			// dropped.
			_props.BackgroundTypePerMonitor = new BackgroundType[_monitors.Count];
			_props.SpecificImagePerMonitor = new string[_monitors.Count];
			for (int i = 0; i < _monitors.Count; i++)
			{
				_props.BackgroundTypePerMonitor[i] = _monitors[i].BackgroundType;
				_props.SpecificImagePerMonitor[i] = _monitors[i].SpecificImageFile;
			}

			if (OnSettingsSaved != null)
			{
				OnSettingsSaved(this, EventArgs.Empty);
			}
		}

		private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
		{
			// Held as createBackgroundImage holds it, so a wallpaper being built keeps its monitors.
			lock (this)
			{
				getMonitorInformation();
			}
		}

		private void cf_Closed(object sender, EventArgs e)
		{
			// Rebuilds the monitor list and preview from the saved settings once the window
			// closes.
			getMonitorInformation();
		}

		#region ITrayProgramPersistence Members

		public object PersistentSettings
		{
			get { return _props; }
			// Any object that is not a MyProperties leaves _props null, and OnStartup then starts
			// from defaults.
			set { _props = value as MyProperties; }
		}

		public Type PersistentSettingsType
		{
			// The settings type this program reports through ITrayProgramPersistence.
			get { return typeof(MyProperties); }
		}

		public event EventHandler OnSettingsSaved;

		#endregion ITrayProgramPersistence Members
	}
}
