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
				if (!fi.IsNotSerialized)
				{
					info.AddValue(fi.Name, fi.GetValue(obj));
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
					if (fi != null && !fi.IsNotSerialized &&
						si.Value != null && si.ObjectType == fi.FieldType)
					{
						fi.SetValue(obj, si.Value);
					}
				}
			}
			return obj;
		}
	}
}
