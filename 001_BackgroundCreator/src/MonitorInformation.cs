/*
 * Records one display's bounds, primary flag and wallpaper choice, and numbers monitors with a
 * counter shared by every instance. The primary always gets id 0, and any other monitor takes the
 * counter's current value, which then increments. So the order of construction after a reset
 * decides the ids.
 */
using System;

namespace BackgroundCreator
{
    [Serializable]
	public class MonitorInformation
	{
		private static int monitorCount=0;

		public static void resetMonitorCount()
		{
			// Resetting to 1 keeps id 0 for the primary; after a reset, two secondary monitors get
			// ids 1 and 2 in construction order.
			monitorCount=1;
		}

		private int _monitorId;

		public int MonitorId
		{
			get { return _monitorId; }
		}

		private bool _isPrimary;

		public bool IsPrimary
		{
			get { return _isPrimary; }
		}

		private System.Drawing.Rectangle _monitorDimensions;

		public System.Drawing.Rectangle MonitorDimensions
		{
			get { return _monitorDimensions; }
			set { _monitorDimensions = value; }
		}
		private string _specificImageFile = null;

		public string SpecificImageFile
		{
			get { return _specificImageFile; }
			set { _specificImageFile = value; }
		}
		/// <summary>
		/// New monitors default to random images until this is changed.
		/// </summary>
		private BackgroundType _backgroundType = BackgroundType.Random;

		public BackgroundType BackgroundType
		{
			get { return _backgroundType; }
			set { _backgroundType = value; }
		}
		private System.Drawing.Rectangle _configRectangle;

		public System.Drawing.Rectangle ConfigRectangle
		{
			get { return _configRectangle; }
			set { _configRectangle = value; }
		}
		private string _currentImageFile=null;

		public string CurrentImageFile
		{
			get { return _currentImageFile; }
			set { _currentImageFile = value; }
		}
		public MonitorInformation(System.Drawing.Rectangle dimensions, bool isPrimary)
		{
			_isPrimary = isPrimary;
			_monitorDimensions = dimensions;
			if (isPrimary) 
			{
				_monitorId = 0;
			} 
			else 
			{
				_monitorId = monitorCount++;
			}
		}

	}
	public enum BackgroundType : short
	{
		None = 0,
		Random,
		SpecificImage
	}

}
