using System;
using System.Runtime.InteropServices;

namespace TrayRunner.Win32
{
	/// <summary>
	/// A bitmap handle from Bitmap.GetHbitmap is the caller's to delete.
	/// </summary>
	public class Gdi32
	{

		[DllImport("gdi32.dll")]
		public static extern bool DeleteObject(IntPtr hObject);

	}
}
