/*
 * Hides the window as soon as it is built, registers it as the application's main window, passes
 * it to a Composer, and shuts that Composer down when the window closes.
 */
using System.Windows;

namespace TrayRunner
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private Composer _composer;

        public MainWindow()
        {
            InitializeComponent();
            Hide();
            Application.Current.MainWindow = this;
            _composer = new Composer(this);

            Closing += MainWindow_Closing;
        }

        private void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Runs before the window finishes closing.
            _composer.Shutdown();
        }
    }
}
