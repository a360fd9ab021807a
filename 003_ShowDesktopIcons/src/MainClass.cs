/*
 * Entry point that runs a Windows Forms message loop for ContextClass.
 */
using System.Windows.Forms;
using TrayRunnerFramework;
namespace ShowDesktopIcons
{
    public class MainClass
    {
        private static void Main()
        {
            // Blocks until that loop ends.
            Application.Run(new ContextClass());
        }
    }
}
