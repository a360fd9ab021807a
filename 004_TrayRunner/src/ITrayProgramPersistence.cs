using System;

namespace TrayRunner
{
    /// <summary>
    /// A plug-in whose settings Composer loads before OnStartup and saves when it raises
    /// OnSettingsSaved.
    /// </summary>
    public interface ITrayProgramPersistence
    {
        string ProgramName { get; }
        Type PersistentSettingsType { get; }
        object PersistentSettings { get; set; }

        event EventHandler OnSettingsSaved;
    }
}
