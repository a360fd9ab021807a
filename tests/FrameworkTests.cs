/*
 * Tests the older TrayRunnerFramework. TestProgram is the [TrayProgram] class that ContextClass
 * and LoadPlugin find in this test assembly. Example.exe in the output folder is probed for its
 * attribute and its embedded icon. A PluginInformation and a subclass of it are then saved and
 * loaded back, to show that the base class's fields and the subclass's field survive the round
 * trip.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using TrayRunnerFramework;
using Xunit;

namespace Tests
{
    /// <summary>The one [TrayProgram] class of this assembly, with its icon embedded beside it.</summary>
    [TrayProgram("Test Program", "TestProgram.ico", Description = "A program of the tests")]
    public class TestProgram : ITrayProgram
    {
        /// <summary>
        /// Two items that share one handler. The getter builds a new array on each read.
        /// </summary>
        public TrayMenuItem[] TrayMenu
        {
            get { return new[] { new TrayMenuItem("First", clicked), new TrayMenuItem("Second", clicked) }; }
        }

        /// <summary>Marks the domain that it ran in.</summary>
        static void clicked(object sender, EventArgs e)
        {
            // The flag is set in whichever AppDomain runs the handler, which lets the load test
            // tell which domain that was.
            AppDomain.CurrentDomain.SetData("clicked", true);
        }

        public void OnShutdown()
        {
        }
    }

    /// <summary>A subclass of a saved class: its base keeps its values in private fields.</summary>
    [Serializable]
    public class OrderedPlugin : PluginInformation
    {
        /// <summary>
        /// A public field declared only on the subclass. The round trip must keep it along with the
        /// base class's fields.
        /// </summary>
        public int Order;
    }

    public class FrameworkTests
    {
        /// <summary>
        /// Example.exe and the test assembly are expected to sit in this output folder.
        /// </summary>
        readonly string _folder = AppDomain.CurrentDomain.BaseDirectory;

        [Fact]
        public void ContextClassPutsTheProgramsItemsASeparatorAndCloseInTheMenu()
        {
            // Building ContextClass on the UI thread is enough to fill its menu; no message loop
            // of its own is started.
            string[] items = UiThread.Run(() => new ContextClass().IconMenu.MenuItems.Cast<MenuItem>().Select(m => m.Text).ToArray());

            Assert.Equal(new[] { "First", "Second", "-", "Close" }, items);
        }

        [Fact]
        public void ProbeAssemblyFindsTheTrayProgramWithItsIcon()
        {
            AssemblyName name;
            Hashtable plugins;

            // The plugins table is keyed by the name given in each [TrayProgram] attribute.
            ITrayProgramLoader.ProbeAssembly(_folder, "Example.exe", out name, out plugins);

            PluginInformation plugin = (PluginInformation)plugins["Example"];
            Assert.Equal("Example", name.Name);
            Assert.Equal("Example", plugin.Name);
            Assert.Equal("Says hello from the tray", plugin.Description);
            // PluginIcon holds the raw bytes of the .ico file, compared here with the source file
            // found four folders up from the output folder.
            Assert.Equal(File.ReadAllBytes(Path.Combine(_folder, "../../../../005_TrayRunnerFramework/example/Example.ico")), plugin.PluginIcon);
        }

        [Fact]
        public void LoadPluginRunsTheProgramsHandlerInThePluginsDomain()
        {
            // Creates a separate AppDomain over the output folder, and the test program is loaded
            // into it.
            AppDomain domain = ITrayProgramLoader.CreateDomain(_folder, "Tests", true);
            ITrayProgramLoader loader = ITrayProgramLoader.LoadPlugin(domain, "Tests");

            Assert.Equal(new[] { "First", "Second" }, loader.MenuItems.Select(m => m.Name).ToArray());
            // The handler is reached through the loader, so it runs in the plug-in's domain.
            loader.MenuItems[1].MenuEventHandler("Second", EventArgs.Empty);

            Assert.Equal(true, domain.GetData("clicked"));
            // The flag is absent in the test's own domain, which shows the handler did not run
            // here.
            Assert.Null(AppDomain.CurrentDomain.GetData("clicked"));
            AppDomain.Unload(domain);
        }

        [Fact]
        public void SavePropertiesLoadsAPluginInformationBackFieldForField()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            PluginInformation plugin = new PluginInformation
            {
                Name = "Example",
                TypeName = "Example.Example",
                Description = "Says hello",
                AssemblyName = new AssemblyName("Example"),
                AssemblyFile = new FileInfo(Path.Combine(_folder, "Example.exe")),
                IsActive = true,
                PluginIcon = new byte[] { 1, 2, 3 },
            };

            SaveProperties.SaveObject(plugin, folder, "Example.plugin");
            PluginInformation loaded = (PluginInformation)SaveProperties.LoadObject(folder, "Example.plugin");

            Assert.Equal(plugin.Name, loaded.Name);
            Assert.Equal(plugin.TypeName, loaded.TypeName);
            Assert.Equal(plugin.Description, loaded.Description);
            // AssemblyName and FileInfo are compared by name and full path, since the loaded
            // objects are new instances.
            Assert.Equal(plugin.AssemblyName.Name, loaded.AssemblyName.Name);
            Assert.Equal(plugin.AssemblyFile.FullName, loaded.AssemblyFile.FullName);
            Assert.True(loaded.IsActive);
            Assert.Equal(plugin.PluginIcon, loaded.PluginIcon);
            // Like the options loader, a missing file gives null.
            Assert.Null(SaveProperties.LoadObject(folder, "Missing.plugin"));

            SaveProperties.SaveObject(new OrderedPlugin { Name = "Example", Order = 2 }, folder, "Ordered.plugin");
            OrderedPlugin ordered = (OrderedPlugin)SaveProperties.LoadObject(folder, "Ordered.plugin");
            Assert.Equal("Example", ordered.Name);
            Assert.Equal(2, ordered.Order);
        }
    }
}
