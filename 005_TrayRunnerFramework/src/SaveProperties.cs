/*
 * Writes objects to files and reads them back with BinaryFormatter. Both sides plug in this
 * framework's SurrogateSelector and Binder, so types carrying SavePropertiesAttribute are stored
 * field by field and types resolve by simple assembly name. Default folder and file names are
 * computed on first read and cached in static fields, and the setters override them.
 */
using System;
using System.Reflection;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace TrayRunnerFramework
{
	[Serializable]
	public sealed class SaveProperties
	{
		static string _defaultPath =null;
		public static string DefaultPath
		{
			get
			{
				if (_defaultPath == null)
				{
					string appDataLoc = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
					Assembly ass = Assembly.GetExecutingAssembly();
					object[] attributes = ass.GetCustomAttributes(typeof(AssemblyCompanyAttribute), true);
					string companyName = "";
					if (attributes.Length > 0)
					{
						companyName = ((AssemblyCompanyAttribute)attributes[0]).Company;
					}
					// A missing or empty company name falls back to the assembly's simple name,
					// e.g. an assembly Foo gives ApplicationData\Foo.
					if (companyName == "")
					{
						companyName = ass.GetName().Name;
					}

					_defaultPath = Path.Combine(appDataLoc, companyName);
				}
				return _defaultPath;
			}
			set
			{
				_defaultPath = value;
			}
		}

		static string _defaultFileName =null;
		public static string DefaultFileName
		{
			get
			{
				if (_defaultFileName == null)
				{
					// GetEntryAssembly can be null, as in a domain made with
					// AppDomain.CreateDomain; the executing assembly is used then.
					Assembly ass = Assembly.GetEntryAssembly();
					_defaultFileName = (ass ?? Assembly.GetExecutingAssembly()).GetName().Name + ".options";
				}
				return _defaultFileName;
			}
			set
			{
				_defaultFileName = value;
			}
		}

		static string _defaultFullFileName =null;
		public static string DefaultFullFileName
		{
			get
			{
				if (_defaultFullFileName == null)
				{
					// Combined once and cached, so later changes to DefaultPath or DefaultFileName
					// no longer reach it.
					_defaultFullFileName = Path.Combine(DefaultPath,DefaultFileName);
				}
				return _defaultFullFileName;
			}
			set
			{
				_defaultFullFileName = value;
			}
		}

		private SaveProperties()
		{
		}


		/// <summary>
		/// Builds on DefaultPath, so setting DefaultFullFileName does not steer this overload.
		/// </summary>
		public static void SaveObject(object objToSave, string fileName)
		{
			SaveObject(objToSave, DefaultPath, fileName);
		}

		public static void SaveObject(object objToSave, String fullPath, string fileName)
		{
			string inPath = Path.Combine(fullPath, fileName);
			FileInfo file = new FileInfo(inPath);

			// Creates any missing folders; FileMode.Create overwrites an existing file.
			Directory.CreateDirectory(file.Directory.FullName);
			using (FileStream fs = new FileStream(file.FullName, FileMode.Create))
			{
				System.Runtime.Serialization.Formatters.Binary.BinaryFormatter binF = new BinaryFormatter();
				// The same selector and binder are set in LoadObject, so field names and type
				// lookup match on both sides.
				binF.SurrogateSelector = new SurrogateSelector();
				binF.Binder = new Binder();
				binF.Serialize(fs, objToSave);
				fs.Close();
			}
		}

		public static object LoadObject(string fileName)
		{
			return LoadObject(DefaultPath, fileName);
		}

		/// <summary>
		/// Returns null when the file or folder is missing, since DirectoryNotFoundException is an
		/// IOException, and also on serialization or IO errors. Other exceptions propagate.
		/// </summary>
		public static object LoadObject(String filePath, string fileName)
		{
            try
            {

                string inLoadPath = Path.Combine(filePath, fileName);
                using (FileStream fs = new FileStream(inLoadPath, FileMode.Open))
                {
                    BinaryFormatter binF = new BinaryFormatter();
                    binF.SurrogateSelector = new SurrogateSelector();
                    binF.Binder = new Binder();
                    object val = binF.Deserialize(fs);
                    fs.Close();

                    return val;
                }
            }
            catch (FileNotFoundException)
            {
            }
            catch (System.Runtime.Serialization.SerializationException se)
            {
                System.Diagnostics.Trace.WriteLine(se.ToString());
                System.Diagnostics.Trace.WriteLine("Deserialization Error. Is the constructor in place in the subclass?");
            }
            catch (IOException ioe)
            {
                System.Diagnostics.Trace.WriteLine("IO Exception:" + ioe);
            }
            return null;
        }
    }
}
