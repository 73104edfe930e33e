// Stands in for the Android framework (Java.IO): own code written from the app's callers.
using System;
using System.IO;

namespace Java.IO
{
    /// <summary>A path on the real file system.</summary>
    public class File : Java.Lang.Object
    {
        public File(string pathname)
        {
            // A null path throws ArgumentNullException here, where Java throws
            // NullPointerException.
            Path = pathname ?? throw new ArgumentNullException(nameof(pathname));
        }

        public File(string parent, string child)
        {
            Path = parent == null ? child : System.IO.Path.Combine(parent, child);
        }

        public File(File parent, string child) : this(parent?.Path, child)
        {
        }

        public string Path { get; }

        public bool IsDirectory
        {
            get { return Directory.Exists(Path); }
        }

        public bool Exists()
        {
            return System.IO.File.Exists(Path) || Directory.Exists(Path);
        }

        /// <summary>True only when the directory was created by this call.</summary>
        public bool Mkdirs()
        {
            if (Exists()) return false;
            try
            {
                Directory.CreateDirectory(Path);
                return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        public bool Delete()
        {
            try
            {
                if (System.IO.File.Exists(Path))
                {
                    System.IO.File.Delete(Path);
                    return true;
                }
                if (Directory.Exists(Path) && Directory.GetFileSystemEntries(Path).Length == 0)
                {
                    Directory.Delete(Path);
                    return true;
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
            return false;
        }

        public override string ToString()
        {
            return Path;
        }
    }

    public abstract class InputStream : Java.Lang.Object
    {
        /// <summary>Reads into the buffer; −1 at the end of the stream.</summary>
        public virtual int Read(byte[] b)
        {
            return Read(b, 0, b.Length);
        }

        internal abstract int Read(byte[] b, int off, int len);
    }
}
