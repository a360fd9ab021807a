/*
 * Platform-invoke declarations for the kernel32 global atom and global memory lock functions.
 * SystemHotKey uses the atom pair to get and release hot key ids.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace TrayRunner.Win32
{
	public class Kernel32
	{

		[DllImport("kernel32.dll")]
		public static extern int GlobalAddAtom(string Name);

		[DllImport("kernel32.dll")]
		public static extern int GlobalDeleteAtom(int atom);

		[DllImport("kernel32.dll")]
		public static extern IntPtr GlobalLock(IntPtr hMem);

		[DllImport("kernel32.dll")]
		public static extern bool GlobalUnlock(IntPtr hMem);

	}
}
