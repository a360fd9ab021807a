using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace TrayRunner.Win32
{
	/// <summary>
	/// Modifier flags for RegisterHotKey; they may be combined with OR.
	/// </summary>
	public enum Modifiers
	{
		MOD_ALT = 0x0001,
		MOD_CONTROL = 0x0002,
		MOD_SHIFT = 0x004,
		MOD_WIN = 0x008
	}



	public class User32
	{
		/// <summary>
		/// Returns false when the combination is already taken, for example by another program.
		/// </summary>
		[DllImport("user32.dll")]
		public static extern bool RegisterHotKey (
			IntPtr hWnd, // handle to window
			int id, // hot key identifier
			int fsModifiers, // key-modifier options
			int vlc // virtual-key code
			);

		
		[DllImport("user32.dll")]
		public static extern bool UnregisterHotKey (
			IntPtr hWnd,  // handle to window
			int id  // hot key identifier
			);


	}
}
