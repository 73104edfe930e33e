// Stands in for the Android framework (Java.Util, Java.Util.Zip): own code written from the app's callers.
using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using Java.IO;

namespace Java.Util
{
    public sealed class Locale : Java.Lang.Object
    {
        private readonly CultureInfo _culture;

        private Locale(CultureInfo culture)
        {
            _culture = culture;
        }

        /// <summary>The process's current UI culture.</summary>
        public static Locale Default
        {
            get { return new Locale(CultureInfo.CurrentUICulture); }
        }

        /// <summary>The ISO 639-2 code of the language ("rus", "eng", ...); empty for the invariant culture.</summary>
        public string ISO3Language
        {
            get { return _culture.Name.Length == 0 ? "" : _culture.ThreeLetterISOLanguageName; }
        }
    }
}

namespace Java.Util.Zip
{
    public class ZipEntry : Java.Lang.Object
    {
        internal ZipEntry(ZipArchiveEntry entry)
        {
            StandInEntry = entry;
        }

        internal ZipArchiveEntry StandInEntry { get; }

        public bool IsDirectory
        {
            get { return StandInEntry.FullName.EndsWith("/", StringComparison.Ordinal); }
        }

        public long Size
        {
            // The size is known as soon as the entry is returned, whereas Java gives -1 while the
            // entry's size is stored after its data.
            get { return StandInEntry.Length; }
        }

        public long Crc
        {
            get { return StandInEntry.Crc32; }
        }
    }

    /// <summary>Walks the entries of a zip stream; Read returns the current entry's bytes, −1 at its end.</summary>
    public class ZipInputStream : InputStream, IDisposable
    {
        private readonly ZipArchive _archive;
        private int _next;
        private Stream _current;

        public ZipInputStream(Stream input)
        {
            // Disposing leaves the given stream open, unlike Java, whose ZipInputStream.close also
            // closes the stream it wraps.
            _archive = new ZipArchive(input, ZipArchiveMode.Read, true);
        }

        public ZipEntry NextEntry
        {
            get
            {
                _current?.Dispose();
                _current = null;
                if (_next >= _archive.Entries.Count) return null;
                var entry = _archive.Entries[_next++];
                _current = entry.Open();
                return new ZipEntry(entry);
            }
        }

        internal override int Read(byte[] b, int off, int len)
        {
            if (_current == null) return -1;
            if (len == 0) return 0;
            var n = _current.Read(b, off, len);
            return n == 0 ? -1 : n;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _current?.Dispose();
                _archive.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
