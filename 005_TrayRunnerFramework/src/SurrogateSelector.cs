/*
 * Hands a new SerializationSurrogate to any type carrying SavePropertiesAttribute, directly or
 * inherited, and none otherwise. It keeps no chain, so other types get the formatter's default
 * handling.
 */
using System;
using System.Runtime.Serialization;

namespace TrayRunnerFramework
{
	public class SurrogateSelector : ISurrogateSelector
	{
		public SurrogateSelector()
		{
		}

		public void ChainSelector(ISurrogateSelector selector)
		{

		}

		public ISurrogateSelector GetNextSelector()
		{
			return null;
		}

		public ISerializationSurrogate GetSurrogate(Type t, StreamingContext context, out ISurrogateSelector selector)
		{
			object[] surrogateAtt = t.GetCustomAttributes(typeof(SavePropertiesAttribute), true);

			if (surrogateAtt.Length > 0)
			{
				selector = this;
				return new SerializationSurrogate();
			}
			else
			{
				selector = null;
				return null;
			}
		}
	}
}
