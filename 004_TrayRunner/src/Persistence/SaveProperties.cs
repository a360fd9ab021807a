/*
 * Stores an object as gzip-compressed XML and reads it back. By default, files go under the user's
 * roaming application-data folder, in a subfolder named from the assembly's company and product
 * attributes; that path is computed once and cached. Saving creates the folder, overwrites the
 * file and serializes with XmlSerializer for the object's runtime type. Loading deserializes as
 * the given type and returns null when the file is missing or unreadable, logging to Trace.
 * Composer calls the two-argument overloads with per-program file names.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Xml.Serialization;
using System.Reflection;
using System.Diagnostics;


namespace TrayRunner.Persistence
{
    [Serializable]
    internal sealed class SaveProperties
    {

        private static string _defaultPath = null;

        public static string DefaultPath 
        {
            get
            {
                // Computed on first read only; a non-null value set beforehand skips this, and
                // setting null forces a recompute.
                if (_defaultPath == null)
                {
                    string appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                    Assembly me = Assembly.GetExecutingAssembly();
                    
                    object[] companies = me.GetCustomAttributes(typeof(AssemblyCompanyAttribute), true);
                    string company = "";
                    if (companies.Length > 0)
                    {
                        company = ((AssemblyCompanyAttribute)companies[0]).Company;
                    }
                    // With no company, the assembly's simple name is used; for example, an
                    // assembly App with product Tool gives AppData\App\Tool.
                    if (company == "")
                    {
                        company = me.GetName().Name;
                    }
                    _defaultPath = Path.Combine(appDataPath, company);
                
                    object[] products = me.GetCustomAttributes(typeof(AssemblyProductAttribute), true);
                    string product = "";
                    if (products.Length > 0)
                    {
                        product =((AssemblyProductAttribute)products[0]).Product;
                    }
                    // The product folder is added only when it is non-empty; with none, the
                    // example above stays AppData\App.
                    if (product != "")
                    {
                        _defaultPath = Path.Combine(_defaultPath, product);
                    }
                }
                return _defaultPath;
            }
            set
            {
                _defaultPath = value;
            }

        }

        private static string _defaultFileName = null;

        public static string DefaultFileName
        {
            get
            {
                if (_defaultFileName == null)
                {
                    // The assembly name plus ".options", for example "App.options"; unlike
                    // Composer's per-program names, it carries no ".gz".
                    _defaultFileName = Assembly.GetExecutingAssembly().GetName().Name + ".options";
                }
                return _defaultFileName;
            }
            set
            {
                _defaultFileName = value;
            }
        }


        private static string _defaultFullFileName = null;

        public static string DefaultFullFileName
        {
            get
            {
                if (_defaultFullFileName == null)
                {
                    // Cached on first read, so later changes to DefaultPath or DefaultFileName
                    // leave it unchanged until it is set to null.
                    _defaultFullFileName = Path.Combine(DefaultPath, DefaultFileName);
                }
                return _defaultFullFileName;

            }

            set
            {
                _defaultFullFileName = value;
            }
        }

        // not meant to be instantiated
        SaveProperties()
        {

        }

        // Save to default location
        public static void SaveObject(object objToSave, string fileName)
        {
            // fileName is relative to DefaultPath.
            SaveObject(objToSave, DefaultPath, fileName);
        }

        // save in the named directory
        public static void SaveObject(object objToSave, string fullPath, string fileName)
        {
            // If fileName is an absolute path, Path.Combine returns it as is and fullPath is
            // ignored.
            string file = Path.Combine(fullPath, fileName);
            FileInfo fi = new FileInfo(file);

            // Needed on the first save; it does nothing when the folder already exists.
            Directory.CreateDirectory(fi.Directory.FullName);

            // FileMode.Create truncates an existing file, so a failed serialization can leave it
            // partial; both streams are closed all the same.
            using (FileStream fs = new FileStream(fi.FullName, FileMode.Create))
            {
                // Built for the runtime type, so the load must pass the same type, and that type
                // needs a public parameterless constructor.
                XmlSerializer xs = new XmlSerializer(objToSave.GetType());

                // The inner using disposes the gzip stream first, which writes its final
                // compressed block before the file closes.
                using (GZipStream zs = new GZipStream(fs, CompressionMode.Compress))
                {
                    xs.Serialize(zs, objToSave);
                }
            }
        }


        // load from the default location
        public static object LoadObject(Type type, string fileName)
        {
            return LoadObject(type, DefaultPath, fileName);
        }

        // load from the named directory
        public static object LoadObject(Type type, string filePath, string fileName)
        {
            // As in saving, an absolute fileName replaces filePath.
            string file = Path.Combine(filePath, fileName);

            try
            {
                // Closed also when reading fails, so the file is not left open and locked.
                using (FileStream fs = new FileStream(file, FileMode.Open))
                {
                    // Not disposed itself; closing the file stream releases the file.
                    GZipStream zs = new GZipStream(fs, CompressionMode.Decompress);

                    XmlSerializer xs = new XmlSerializer(type);
                    // XmlSerializer reports malformed content as InvalidOperationException, which
                    // none of the clauses below catch, so it reaches the caller.
                    object reloadObject = xs.Deserialize(zs);

                    return reloadObject;
                }
            }
            catch (FileNotFoundException fnfe)
            {
                // FileNotFoundException derives from IOException, so its clause must come first; a
                // missing file on first run lands here.
                Trace.WriteLine("FNFE:" + fnfe);
            }
            catch (System.Runtime.Serialization.SerializationException se)
            {
                Trace.WriteLine(se.ToString());
                Trace.WriteLine("Deserialization Error. Is the constructor in place in the subclass?");
            }
            catch (System.IO.IOException se)
            {
                // Other I/O failures end here, including DirectoryNotFoundException.
                Trace.WriteLine("IO Exception:" + se);
            }
            // Every caught failure yields null, and Composer then stores that null as the
            // settings.
            return null;
        }


    }
}
