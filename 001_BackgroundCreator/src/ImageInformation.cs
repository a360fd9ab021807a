/*
 * Describes one image file by directory, name, size and last-used time. Equality and hashing use
 * the lowercased full path, so lists and sets treat differently cased paths to the same file as
 * one entry.
 */
using System;

namespace BackgroundCreator
{
    [Serializable]
	public class ImageInformation
	{
        private string _directory;

		public string Directory
		{
			get { return _directory; }
			set { _directory = value; }
		}

		private string _fileName;

		public string FileName
		{
			get { return _fileName; }
			set { _fileName = value; }
		}
		private long _crc;

		public long CRC
		{
			get { return _crc; }
			set { _crc = value; }
		}

		public string FullName
		{
			get
			{
				// For example, directory C:\Pics and name a.jpg combine to C:\Pics\a.jpg.
				return System.IO.Path.Combine(_directory, _fileName);
			}
		}

		private DateTime _lastUsed = DateTime.Now;

		public ImageInformation()
		{}
		public ImageInformation(string FileName)
		{
			var fi = new System.IO.FileInfo(FileName);
			_fileName = fi.Name;
			_directory = fi.Directory.FullName;
			// Holds the file length in bytes as reported by FileInfo.
			_crc = fi.Length;
		}

		public override string ToString()
		{
			return FullName;
		}
        public override bool Equals(object obj)
        {
            ImageInformation b = obj as ImageInformation;
            if (b != null)
                if (b.FullName.ToLower() == this.FullName.ToLower())
                    return true;
            return false;
        }
        /// <summary>
        /// Lowercases just as Equals does, so paths differing only in case hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return this.FullName.ToLower().GetHashCode();
        }

		public DateTime LastUsed
		{
			get { return _lastUsed; }
			set { _lastUsed = value; }
		}
	}
}
