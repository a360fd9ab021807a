using System.Windows;

namespace TrayRunner
{
    public partial class App : Application
    {
    }
}
