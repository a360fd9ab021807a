/*
 * A named action of one program that can appear in the tray menu and be bound to a hot key. Its
 * identity is Id, "Program/Event", which is used for equality, hashing and the saved hot-key
 * strings. The handler is fixed at construction, and HotKeyList fills the HotKey slot.
 */
using System;
using TrayRunner.HotKeys;

namespace TrayRunner
{
    public class TrayMenuItem
    {
        public string ProgramName { get; private set; }
        public string EventName { get; private set; }
        public EventHandler EventHandler { get; private set; }

        public SystemHotKey HotKey { get; set; }
        
        public string Id{
            get
            {
                // For example, program Clock and event Show give "Clock/Show".
                return string.Format("{0}/{1}", ProgramName, EventName);
            }
        }
        
        public TrayMenuItem(string ProgramName, string EventName, EventHandler EventHandler)
        {
            this.ProgramName = ProgramName;
            this.EventName = EventName;
            this.EventHandler = EventHandler;
        }

        public override bool Equals(object obj)
        {
            if (obj is TrayMenuItem)
            {
                // Items with the same program and event names count as equal even when their
                // handlers differ, and HotKeyList lookups rely on this.
                return ((TrayMenuItem)obj).Id == Id;
            }
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            // Hashes the same Id that Equals compares, so equal items land in the same hash
            // bucket.
            return Id.GetHashCode();
        }
    }
}
