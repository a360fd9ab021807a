/*
 * Creates an invisible native window with default CreateParams, so hot key messages have a target
 * handle. Dispose destroys it only if one exists.
 */
using System;
using System.Windows.Forms;

namespace TrayRunner.Win32
{
	/// <summary>
	/// Summary description for DummyWindowWithEvent.
	/// </summary>
	public class DummyWindowWithEvent : NativeWindowWithEvent, IDisposable
	{
		public DummyWindowWithEvent() : base()
		{
			CreateParams cp = new CreateParams();
			CreateHandle(cp);
		}

		public void Dispose()
		{
			if (Handle != IntPtr.Zero)
			{
				base.DestroyHandle();
			}
		}
	}
}
