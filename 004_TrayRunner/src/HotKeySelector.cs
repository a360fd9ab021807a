using System.Windows.Forms;

namespace TrayRunner
{
	/// <summary>
	/// TextBox that shows a chosen shortcut instead of typed text. KeyPress is always marked
	/// handled, so typed characters never reach the box.
	/// </summary>
	public class HotKeySelector : TextBox
	{
		private bool isWinPressed = false;
		private bool _winPressed = false;
		private Keys _keyPressed = Keys.None;
		

		public HotKeySelector()
		{
			this.KeyDown += new KeyEventHandler(HotKeySelector_KeyDown);
			this.KeyUp += new KeyEventHandler(HotKeySelector_KeyUp);
			this.KeyPress+=new KeyPressEventHandler(HotKeySelector_KeyPress);
		}

		public bool WinPressed
		{
			get { return _winPressed; }
			set 
			{
				_winPressed = value;
				// Replays the stored key through KeyDown, as if the Windows key were held or not,
				// so Text and the flags are rebuilt with the new setting.
				if(_keyPressed!=Keys.None)
				{
					bool held = this.isWinPressed;
					this.isWinPressed = value;
					this.HotKeySelector_KeyDown(this, new KeyEventArgs(_keyPressed));
					this.isWinPressed = held;
				}
			}
		}

		public Keys KeyPressed
		{
			get { return _keyPressed; }
			set 
			{
				_keyPressed = value;
				this.HotKeySelector_KeyDown(this, new KeyEventArgs(_keyPressed));
			}
		}

		private void HotKeySelector_KeyDown(object sender, KeyEventArgs e) 
		{
			if(e.KeyCode == Keys.LWin || e.KeyCode == Keys.RWin)
				this.isWinPressed = true;

			// Only letters, digits, NumPad1 to F11 and F2 to F24 are accepted. Any other key,
			// including Keys.None from the setters, resets to "None".
			if( (e.KeyCode>=Keys.A && e.KeyCode<=Keys.Z) ||
				(e.KeyCode>=Keys.NumPad1 && e.KeyCode<=Keys.F11) ||
				(e.KeyCode>=Keys.D0 && e.KeyCode<=Keys.D9) ||
				(e.KeyCode>=Keys.F2 && e.KeyCode<=Keys.F24) )
			{
				this._keyPressed = e.KeyCode;
				if(this.isWinPressed)
				{
					this.Text = "Win + " + e.KeyCode;
					this._winPressed = true;
				}
				else
				{
					this.Text = "Ctrl + Alt + " + e.KeyCode;
					this._winPressed = false;
				}
			}
			else
			{
				this.Text = "None";
				this._keyPressed = Keys.None;
				this._winPressed = false;
			}

			e.Handled = true;	
			// Keeps the caret at the start so no text is shown selected.
			this.Select(0,0);
		}

		private void HotKeySelector_KeyPress(object sender, KeyPressEventArgs e)
		{
			e.Handled = true;
		}

		private void HotKeySelector_KeyUp(object sender, KeyEventArgs e) 
		{
			e.Handled = true;

			if(e.KeyCode == Keys.LWin || e.KeyCode == Keys.RWin)
				this.isWinPressed = false;
		}

	}
}
