/*
 * Composes the plug-ins with MEF. A DirectoryCatalog over the folder named in the test assembly's
 * PluginsFolder metadata fills both import lists by contract name, and Program picks one program
 * by its ProgramName. Each call to Compose builds a new container, so each test gets fresh plug-in
 * instances.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Reflection;
using TrayRunner;

namespace Tests
{
    /// <summary>
    /// Composes the Plugins folder beside TrayRunner.exe on Composer's contract names.
    /// </summary>
    public class Plugins
    {
        /// <summary>
        /// The import is matched by this contract name string, not by type.
        /// </summary>
        [ImportMany("TrayRunner.ITrayProgram")]
        public IEnumerable<ITrayProgram> Programs { get; set; }

        [ImportMany("TrayRunner.ITrayProgramPersistence")]
        public IEnumerable<ITrayProgramPersistence> PersistPrograms { get; set; }

        public static string Folder
        {
            get
            {
                // First throws if the assembly carries no PluginsFolder metadata.
                return typeof(Plugins).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
                    .First(a => a.Key == "PluginsFolder").Value;
            }
        }

        public static Plugins Compose()
        {
            Plugins plugins = new Plugins();
            CompositionContainer container = new CompositionContainer(new DirectoryCatalog(Folder));
            container.ComposeParts(plugins);
            return plugins;
        }

        public ITrayProgram Program(string name)
        {
            // Single throws if no program, or more than one, has the given name.
            return Programs.Single(p => p.ProgramName == name);
        }
    }
}
