/*
 * Marker attribute with no properties or constructor arguments.
 */
using System;

namespace TrayRunner.Persistence
{
    public class SavePropertiesAttribute:Attribute
    {
        public SavePropertiesAttribute()
        {
        }
    }
}
