using System;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using TrayRunner.Win32;

namespace TrayRunner.HotKeys
{
	/// <summary>
	/// Summary description for SystemHotkey.
	/// </summary>
	/// 
	[Serializable]
	public class SystemHotKey : IDisposable  
	{

		/// <summary>
		/// Message-only host for the hotkey; WM_HOTKEY arrives through its ProcessMessage event.
		/// </summary>
		protected DummyWindowWithEvent m_Window;
		private int keyId;

		private event EventHandler pressHandlers;

		private bool isRegistered = false;

		private WhichHotKey _key;
		private MessageEventHandler _messageHandler;
		private bool _active = false;

		private string _eventName;

		/// <summary>
		/// Handlers receive the event name as sender, not this object.
		/// </summary>
		public event EventHandler Pressed
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				pressHandlers += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				pressHandlers -= value;
			}
		}


		public WhichHotKey Key
		{
			get
			{
				return _key;
			}
		}

		public bool Active
		{
			get
			{
				return _active;
			}
			set
			{
				// Registration and subscription run only on a real change, so setting the same
				// value twice adds nothing.
				if (_active != value)
				{
					if (value)
					{
						RegisterHotkey((char)_key.Key,_key.WindowsKey);
						m_Window.ProcessMessage += _messageHandler;
					}
					else
					{
						// A key that never registered was never subscribed either, so both steps
						// are skipped together.
						if (isRegistered)
						{
							UnregisterHotkey();
							m_Window.ProcessMessage -= _messageHandler;
						}
					}
					_active = value;
				}
			}
		}

		/// <summary>
		/// Registers at once; the handler fires from the first WM_HOTKEY matching this key.
		/// </summary>
		public SystemHotKey(DummyWindowWithEvent window, WhichHotKey key, EventHandler keyPressed,string eventName)
		{
			_eventName = eventName;
			_messageHandler = new MessageEventHandler(MessageEvent);
			m_Window = window;
			_key = key;
			pressHandlers += keyPressed;
			Active = true;
		}

		public void Dispose()
		{
			if (isRegistered)
			{
				UnregisterHotkey();
			}
		}

		protected void MessageEvent(object sender, ref Message m,  ref bool Handled)
		{
			// 0x0312 is WM_HOTKEY. The match is on LParam against the key's hash code, not on the
			// atom id, so it holds only if that hash equals the modifier and key word Windows
			// packs into LParam.
			if (m.Msg == 0x0312 && m.LParam.ToInt64() == _key.GetHashCode())
			{
				Handled = true;
				if (pressHandlers != null)
					pressHandlers(_eventName,EventArgs.Empty);
			}
		}

		protected bool UnregisterHotkey()
		{
			bool retval = User32.UnregisterHotKey(m_Window.Handle, keyId);
			Kernel32.GlobalDeleteAtom(keyId);
			isRegistered = false;
			return retval;
		}

		protected bool RegisterHotkey(char key, bool winPressed)
		{
			int modifier = 0;

			if(winPressed)
			{
				modifier = (int)(Win32.Modifiers.MOD_WIN);
			}
			else
			{
				modifier = (int)(Win32.Modifiers.MOD_ALT | Win32.Modifiers.MOD_CONTROL);
			}

			// The atom is named after the key character and the modifiers, so two keys on the same
			// character with other modifiers get ids of their own.
			keyId = Kernel32.GlobalAddAtom(key.ToString() + modifier);
			isRegistered = true;
			// The virtual-key code passed is the character code itself.
			return User32.RegisterHotKey(m_Window.Handle, keyId, modifier, (int)key);

		}

		/// <summary>
		/// Active = false already unregisters a registered key; the call after it runs only for a
		/// key still registered, so the id and its atom are released once.
		/// </summary>
		public void unsetHotKey()
		{
			Active = false;
			if (isRegistered)
			{
				UnregisterHotkey();
			}
		}

	}
}
