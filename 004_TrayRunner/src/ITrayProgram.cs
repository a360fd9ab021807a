using System;
using System.Collections.Generic;

namespace TrayRunner
{
    /// <summary>
    /// The contract a plug-in exports; Composer starts it, builds its submenu and stops it.
    /// </summary>
    public interface ITrayProgram
    {
        string ProgramName { get; }
        string Description { get; }
        System.Drawing.Icon ProgramIcon { get; }
        SortedDictionary<string, EventHandler> TrayMenuItems { get; }

        void OnStartup();
        void OnShutdown();
    }
}
