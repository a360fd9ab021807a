/*
 * Dialog that captures one key plus a Windows-key flag for a hot key. The constructor pre-fills
 * the checkbox and text box from the current binding. Every key press is swallowed and recorded as
 * the new key. The three buttons set a WinForms-style result before closing, and the shadowing
 * ShowDialog returns that result so callers can test for OK.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TrayRunner.HotKeys
{
    /// <summary>
    /// Interaction logic for HotKeyForm.xaml
    /// </summary>
    public partial class HotKeyForm : Window
    {
        /// <summary>
        /// Hides Window.DialogResult and stays at its default, None, when the window is closed
        /// without a button, so callers read that as not OK.
        /// </summary>
        public new System.Windows.Forms.DialogResult DialogResult { get; private set; }
        public System.Windows.Forms.Keys KeyPressed{get; private set;}
        public bool WinPressed { get; private set; }

        public HotKeyForm(System.Windows.Forms.Keys SetKey, bool SetWin)
        {
            KeyPressed = SetKey;
            WinPressed = SetWin;

            InitializeComponent();

            if (SetWin)
            {
                cbWindowsKey.IsChecked = true;
            }

            if (SetKey != System.Windows.Forms.Keys.None)
            {
                tbKey.Text = SetKey.ToString();                
            }
            this.PreviewKeyDown += new KeyEventHandler(HotKeyForm_PreviewKeyDown);
        }

        public new System.Windows.Forms.DialogResult ShowDialog()
        {
            base.ShowDialog();
            return DialogResult;
        }

        void HotKeyForm_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // The key is marked handled so it is never typed into the text box; each key pressed
            // becomes the candidate hot key.
            e.Handled = true;


            // KeyInterop yields the Win32 virtual-key code, whose values line up with the Forms
            // Keys enum.
            KeyPressed = (System.Windows.Forms.Keys) KeyInterop.VirtualKeyFromKey(e.Key);

            // The checkbox is read only on a key press, so ticking it afterwards takes effect with
            // the next key.
            WinPressed = cbWindowsKey.IsChecked == true;
            tbKey.Text = KeyPressed.ToString();
        }

        private void bCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = System.Windows.Forms.DialogResult.Cancel;
            Close();
        }

        private void bOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = System.Windows.Forms.DialogResult.OK;
            Close();
        }

        private void bClear_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = System.Windows.Forms.DialogResult.OK;
            // Clear reports OK with Keys.None, which the caller takes as removing the binding.
            KeyPressed = System.Windows.Forms.Keys.None;
            Close();
        }
    }
     
}
