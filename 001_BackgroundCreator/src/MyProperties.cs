/*
 * Holds the application's settings: image folder, interval-change options, scaling and taskbar
 * flags, the viewed-image history and per-monitor background choices. It is marked serializable so
 * the whole object graph, including the history list, can be persisted together. The constructor
 * sets each setting to a default value.
 */
using System;
using System.Collections.Generic;

namespace BackgroundCreator
{
    [Serializable]
	public class MyProperties
	{
        private BackgroundType[] _backgroundTypePerMonitor;

		public BackgroundType[] BackgroundTypePerMonitor
		{
			get { return _backgroundTypePerMonitor; }
			set { _backgroundTypePerMonitor = value; }
		}

		private string[] _specificImagePerMonitor;

		public string[] SpecificImagePerMonitor
		{
			get { return _specificImagePerMonitor; }
			set { _specificImagePerMonitor = value; }
		}
        public MyProperties()
		{
			AccountForTaskbar = false;
			ChangeAtInterval = false;
			ChangeAtIntervalMinutes = 15;
            ScaleImageUp = false;
			ImageDirectory = null;
			// History starts as an empty list rather than null, so entries can be appended
			// straight away.
			ViewedImages = new List<ImageInformation>();
			// Both per-monitor arrays start with length zero, so code indexing them by monitor
			// must check the length first.
			SpecificImagePerMonitor = new string[] {};
			BackgroundTypePerMonitor = new BackgroundType[] {};
		}
		private List<ImageInformation> _viewedImages;

		public List<ImageInformation> ViewedImages
		{
			get { return _viewedImages; }
			set { _viewedImages = value; }
		}

		private string _imageDir;

		public string ImageDirectory
		{
			get { return _imageDir; }
			set { _imageDir = value; }
		}

		private bool _changeAtInterval;

		public bool ChangeAtInterval
		{
			get { return _changeAtInterval; }
			set { _changeAtInterval = value; }
		}

		private bool _scaleImage;

		public bool ScaleImageUp
		{
			get { return _scaleImage; }
			set { _scaleImage = value; }
		}

		private bool _accountForTaskBar;

		public bool AccountForTaskbar
		{
			get { return _accountForTaskBar; }
			set { _accountForTaskBar = value; }
		}

		private int _changeAtIntervalMinutes;

		public int ChangeAtIntervalMinutes
		{
			get { return _changeAtIntervalMinutes; }
			set { _changeAtIntervalMinutes = value; }
		}


	}
}
