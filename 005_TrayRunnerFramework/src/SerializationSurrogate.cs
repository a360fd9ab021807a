/*
 * Saves and restores an object by reflection over its fields, so the type needs no ISerializable
 * code. GetObjectData writes each instance field by name, and private fields of marked base
 * classes as "BaseName+field". SetObjectData maps each entry back to a field and assigns it when
 * the value's type fits.
 */
using System;
using System.Runtime.Serialization;
using System.Reflection;

namespace TrayRunnerFramework
{
	public class SerializationSurrogate : ISerializationSurrogate
	{
		public SerializationSurrogate()
		{
		}

		public void GetObjectData(object obj, SerializationInfo info, StreamingContext context)
		{
			FieldInfo[] fields = obj.GetType().GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

			foreach (FieldInfo fi in fields)
			{
				// Fields marked NonSerialized are left out.
				if (!fi.IsNotSerialized)
				{
					info.AddValue(fi.Name, fi.GetValue(obj));
				}
			}

			// The base classes' private fields are not among these; each goes in as "BaseName+field".
			for (Type t = obj.GetType().BaseType; t != null && t.IsDefined(typeof(SavePropertiesAttribute), true); t = t.BaseType)
			{
				// DeclaredOnly plus the IsPrivate check take each base level's own private fields
				// once; the walk stops at the first base without the attribute.
				foreach (FieldInfo fi in t.GetFields(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly))
				{
					if (fi.IsPrivate && !fi.IsNotSerialized)
					{
						info.AddValue(t.Name + "+" + fi.Name, fi.GetValue(obj));
					}
				}
			}
		}

		public object SetObjectData(object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
		{
			if (info != null)
			{
				SerializationInfoEnumerator infos = info.GetEnumerator();

				while (infos.MoveNext())
				{
					SerializationEntry si = infos.Current;

					FieldInfo fi = obj.GetType().GetField(si.Name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
					// Names not found on the type are tried against base classes by prefix, e.g.
					// "Base+_count" sets the _count declared on Base.
					for (Type t = obj.GetType().BaseType; fi == null && t != null; t = t.BaseType)
					{
						if (si.Name.StartsWith(t.Name + "+"))
						{
							fi = t.GetField(si.Name.Substring(t.Name.Length + 1), BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
						}
					}
					// Null values and values whose type does not fit are skipped, so that field
					// keeps its current value.
					if (fi != null && !fi.IsNotSerialized &&
						si.Value != null && fi.FieldType.IsAssignableFrom(si.ObjectType))
					{
						fi.SetValue(obj, si.Value);
					}
				}
			}
			return obj;
		}
	}
}
