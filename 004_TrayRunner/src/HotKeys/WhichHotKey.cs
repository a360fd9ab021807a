/*
 * Holds a hot key as a key plus a choice between the Windows modifier and Ctrl+Alt. It reads and
 * writes the key as text such as "Ctrl + Alt + F5", and packs it into one int that serves both
 * hashing and equality.
 */
using System;
using System.Xml.Serialization;
using System.Windows.Forms;

namespace TrayRunner.HotKeys
{
	public class WhichHotKey
	{
		private System.Windows.Forms.Keys _key;
		private bool _windowsKey;

		public Keys Key { get { return _key; } }
		public bool WindowsKey { get { return _windowsKey; } }

		public WhichHotKey(Keys key, bool windowsKey)
		{
			_key = key;
			_windowsKey = windowsKey;
		}

		public WhichHotKey(string hotKey)
		{
			if(hotKey.IndexOf("Windows")!=-1)
			{
				_windowsKey = true;
			}
			else
			{
				_windowsKey = false;
			}

			// The key name follows the last "+" and one space. In "Windows + Q", Substring skips
			// "+ " and leaves "Q", which Enum.Parse must find as a Keys name or it throws.
			int pos = hotKey.LastIndexOf("+");
			string start = hotKey.Substring(pos+2);
			_key = (Keys)Enum.Parse(typeof(Keys), start);
		}

		public override string ToString()
		{
			if(_windowsKey)
				return string.Format("Windows + {0}", _key);
			else
				return string.Format("Ctrl + Alt + {0}", _key);
		}

		public override bool Equals(object obj)
		{
			
			// An int is compared directly with the packed key-and-modifier value.
			if (obj is Int32)
			{
				return (int)obj == GetHashCode();
			}
			else if(obj is WhichHotKey)
			{
				return obj.GetHashCode()==GetHashCode();
			}

			return base.Equals (obj);
		}


		public override int GetHashCode()
		{
			// Key goes in the upper 16 bits and the low bits hold the modifiers, MOD_WIN (8) for
			// Windows or MOD_ALT | MOD_CONTROL (3) otherwise.
			// Keys.A (65) with Windows gives 65 << 16 + 8 = 4259848.
			long returned = (int)_key;
			returned = returned << 16;
			if(_windowsKey)
				returned += (int)Win32.Modifiers.MOD_WIN;
			else
				returned += (int)(Win32.Modifiers.MOD_ALT | Win32.Modifiers.MOD_CONTROL);
			// The cast keeps only the low 32 bits, so key values at or above 0x8000 land in the
			// sign bit or beyond.
			return (int)returned;
		}
	}

}
