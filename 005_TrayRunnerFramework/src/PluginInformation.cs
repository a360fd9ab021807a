/*
 * Holds a serializable description of one plugin; probeDll fills TypeName, Name, Description and
 * PluginIcon. Because of SavePropertiesAttribute, SaveProperties routes it through
 * SerializationSurrogate, which stores and restores its fields by name rather than by default
 * serialization.
 */
using System;
using System.IO;
using System.Reflection;

namespace TrayRunnerFramework
{
	[Serializable][SavePropertiesAttribute]
	public class PluginInformation
	{
		public PluginInformation()
		{
		}

		private AssemblyName _assemblyName;
		public AssemblyName AssemblyName
		{
			get
			{
				return _assemblyName;
			}
			set
			{
				_assemblyName = value;
			}
		}

		private string _name;
		public string Name
		{
			get
			{
				return _name;
			}
			set
			{
				_name = value;
			}
		}

		private string _typeName;
		public string TypeName
		{
			get
			{
				return _typeName;
			}
			set
			{
				_typeName = value;
			}
		}

		private string _description;
		public string Description
		{
			get
			{
				return _description;
			}
			set
			{
				_description = value;
			}
		}

		private FileInfo _assemblyFile;
		public FileInfo AssemblyFile
		{
			get
			{
				return _assemblyFile;
			}
			set
			{
				_assemblyFile = value;
			}
		}

		private bool _isActive;
		public bool IsActive
		{
			get
			{
				return _isActive;
			}
			set
			{
				_isActive = value;
			}
		}

		/// <summary>
		/// Stays null when the attribute names no icon or no resource name ends with it.
		/// </summary>
		private byte[] _pluginIcon= null;
		public byte[] PluginIcon
		{
			get
			{
				return _pluginIcon;
			}
			set
			{
				_pluginIcon = value;
			}
		}
	}
}
