/*
 * Composes the Plugins folder and checks that exactly three programs load, that BackgroundCreator
 * is the only one with persistent settings, and that the tray and settings icons load.
 */
using System.Linq;
using Xunit;

namespace Tests
{
    public class PluginLoadingTests
    {
        [Fact]
        public void PluginsFolderComposesTheThreeProgramsAndOneBackgroundCreator()
        {
            Plugins plugins = Plugins.Compose();

            // Names are sorted first, so the order in which plugins are composed does not matter.
            Assert.Equal(new[] { "BackgroundCreator", "DataGrabber", "Show Desktop Icons" },
                plugins.Programs.Select(p => p.ProgramName).OrderBy(n => n).ToArray());
            // Same requires the persisting entry to be the very instance listed among the
            // programs, not a second copy.
            Assert.Same(plugins.Program("BackgroundCreator"), plugins.PersistPrograms.Single());
            // The tray icon that Composer reads, and the icon that the settings window shows.
            Assert.NotNull(TrayRunner.Properties.Resources.Desktop);
            Assert.NotNull(plugins.Program("BackgroundCreator").ProgramIcon);
        }
    }
}
