/*
 * Resolves a serialized type by loading the assembly named before the first comma of the full
 * assembly name, then looking the type up there.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;

namespace TrayRunnerFramework
{
	public class Binder : SerializationBinder
	{
		public Binder()
		{
		}
	
	
        public override Type BindToType(string assemblyName, string typeName)
        {
			string str = assemblyName.Substring(0,assemblyName.IndexOf(","));

			Assembly ass = Assembly.Load(str);

			Type type = ass.GetType(typeName);

			return type;
		}
	}
}
