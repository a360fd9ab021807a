/*
 * Marker attribute: SurrogateSelector gives types carrying it a SerializationSurrogate.
 */
using System;

namespace TrayRunnerFramework
{
	public class SavePropertiesAttribute : Attribute
	{
		public SavePropertiesAttribute()
		{
		}
	}
}
