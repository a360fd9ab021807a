/*
 * A NativeWindow whose WndProc first offers each message to ProcessMessage subscribers, who may
 * change it and mark it handled. Default processing runs only if Handled stays false.
 */
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace TrayRunner.Win32
{
	public delegate void MessageEventHandler(object Sender, ref Message msg, ref bool Handled);

	/// <summary>
	/// Summary description for NativeWindowWithEvents.
	/// </summary>
	public class NativeWindowWithEvent : NativeWindow
	{
		private MessageEventHandler _process;

		public event MessageEventHandler ProcessMessage
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				_process += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				_process -= value;
			}
		}

		protected override void WndProc(ref Message m)
		{
			if (_process != null)
			{
				bool Handled = false;
				// Every subscriber shares the one Handled variable, so a true set by any handler
				// stays unless a later one clears it.
				_process(this, ref m, ref Handled);
				if (!Handled)
					base.WndProc(ref m);
			}
			else
				base.WndProc(ref m);
		}

	}

}
