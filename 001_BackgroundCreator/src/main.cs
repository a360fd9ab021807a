/*
 * Holds the background settings in one serializable Properties object and starts the tray
 * application. The settings cover per-monitor background types and images, an image directory, an
 * interval timer, scaling and task-bar options, and a record of viewed images. Main only hands
 * control to ContextClass's message loop.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using TrayRunnerFramework;

namespace BackgroundCreator
{
	[Serializable()]
	[SavePropertiesAttribute()]
	public class Properties
	{
		/// <summary>
		/// Starts as an empty array rather than null, so Length can be read before anything is
		/// assigned.
		/// </summary>
		private BackgroundType[] _backgroundTypePerMonitor = new BackgroundType[]{};
		private string[] _specificImagePerMonitor = new String[]{};
		/// <summary>
		/// Stays null until a directory is set.
		/// </summary>
		private string _imageDirectory = null;
		private bool _changeAtInterval = false;
		/// <summary>
		/// The setter does no range check, so zero or negative minutes are stored as given.
		/// </summary>
		private int _changeAtIntervalMinutes = 15;
		private bool _scaleImageUp = false;
		private bool _accountForTaskBar = false;
		/// <summary>
		/// SortedList keeps its keys ordered, and Add throws on a duplicate key.
		/// </summary>
		private SortedList _viewedImages = new SortedList();
		public Properties()
		{
		}
		
		public BackgroundType[] BackgroundTypePerMonitor
		{
			get
			{return _backgroundTypePerMonitor;}
			set
			{_backgroundTypePerMonitor = value;}
		}
		
		public string[] SpecificImagePerMonitor
		{
			get
			{return _specificImagePerMonitor;}
			set
			{_specificImagePerMonitor = value;}
		}
		
		public string ImageDirectory
		{
			get
			{return _imageDirectory;}
			set
			{_imageDirectory = value;}
		}
		
		public bool ChangeAtInterval
		{
			get
			{return _changeAtInterval;}
			set
			{_changeAtInterval = value;}
		}
		
		public int ChangeAtIntervalMinutes
		{
			get
			{return _changeAtIntervalMinutes;}
			set
			{_changeAtIntervalMinutes = value;}
		}
		
		public bool ScaleImageUp
		{
			get
			{return _scaleImageUp;}
			set
			{_scaleImageUp = value;}
		}
		
		public bool AccountForTaskBar
		{
			get
			{return _accountForTaskBar;}
			set
			{_accountForTaskBar = value;}
		}
		
		public SortedList ViewedImages
		{
			get
			{return _viewedImages;}
			set
			{_viewedImages = value;}
		}
	}

	public class MainClass
	{
		/// The main entry point for the application.
		static void Main()
		{
			// Blocks on this thread until the message loop ends.
			Application.Run(new ContextClass());
		}
	}
}
