// Stands in for the Android framework's resource lookup (Android.Content.Res.Resources): ids from the app's Resource classes, values from the Resources/ files copied next to the app.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using Android.Util;

namespace Android.Content.Res
{
    /// <summary>
    /// Maps a resource id to its kind and name through the const ids of the app's generated
    /// classes (BradeLin.Resource, BradeLin.Library.Resource), and reads the values from
    /// Resources/values/*.xml beside the app (the app's project copies its Resources folder to its
    /// output), as a device reads them from the package's resource table.
    /// </summary>
    public class Resources : Java.Lang.Object
    {
        /// <summary>Generated classes whose nested classes (String, Drawable, Raw, ...) hold the ids.</summary>
        private static readonly string[] ResourceClassNames = { "BradeLin.Resource", "BradeLin.Library.Resource" };

        /// <summary>Folder holding values/, drawable/, raw/; the host may point it elsewhere before the first lookup.</summary>
        internal static string Folder = Path.Combine(AppContext.BaseDirectory, "Resources");

        private static readonly object _lock = new object();
        private static Table _loaded;

        /// <summary>Loaded at the first lookup; loaded again while the app's Resource classes are not yet in the process.</summary>
        private static Table Loaded
        {
            get
            {
                lock (_lock)
                {
                    if (_loaded == null || _loaded.Entries.Count == 0)
                        _loaded = new Table(Folder);
                    return _loaded;
                }
            }
        }

        internal Resources()
        {
            Configuration = new Configuration();
            DisplayMetrics = new DisplayMetrics();
        }

        public Configuration Configuration { get; }

        public DisplayMetrics DisplayMetrics { get; }

        public string GetString(int id)
        {
            return GetText(id);
        }

        /// <summary>
        /// The text of a string id. A device throws NotFoundException for an id of another kind; the
        /// app passes an array id and a style id where a text id belongs (a spinner prompt, a field
        /// name), so for those the stand-in gives the entry's name and the screens stay usable.
        /// </summary>
        public string GetText(int id)
        {
            var table = Loaded;
            var entry = table.Find(id, "String");
            if (entry.Kind == "string")
                return table.Text(entry.Name) ?? throw new NotFoundException(Describe("String", id));
            return entry.Name;
        }

        public Android.Graphics.Color GetColor(int id)
        {
            var table = Loaded;
            var entry = table.Find(id, "Color");
            if (entry.Kind != "color" || !table.Values.TryGetValue(("color", entry.Name), out var value))
                throw new NotFoundException(Describe("Color", id));
            return new Android.Graphics.Color(ParseColor(value));
        }

        public int GetDimensionPixelSize(int id)
        {
            var table = Loaded;
            var entry = table.Find(id, "Dimension");
            if (entry.Kind != "dimen" || !table.Values.TryGetValue(("dimen", entry.Name), out var value))
                throw new NotFoundException(Describe("Dimension", id));
            var unit = new string(value.Reverse().TakeWhile(char.IsLetter).Reverse().ToArray());
            var number = float.Parse(value.Substring(0, value.Length - unit.Length), CultureInfo.InvariantCulture);
            var px = unit == "px" ? number : number * DisplayMetrics.Density;
            // As on a device: rounded, and a non-zero size is at least one pixel.
            var size = (int)(px + 0.5f);
            return size != 0 ? size : number == 0 ? 0 : number > 0 ? 1 : -1;
        }

        /// <summary>0 when there is no such resource; the stand-in carries no framework ("android") resources.</summary>
        public int GetIdentifier(string name, string defType, string defPackage)
        {
            var package = defPackage;
            var colon = name.IndexOf(':');
            if (colon >= 0)
            {
                package = name.Substring(0, colon);
                name = name.Substring(colon + 1);
            }
            var slash = name.IndexOf('/');
            if (slash >= 0)
            {
                defType = name.Substring(0, slash);
                name = name.Substring(slash + 1);
            }
            if (package == "android")
                return 0;
            return Loaded.Ids.TryGetValue((defType, name), out var id) ? id : 0;
        }

        /// <summary>For the other stand-ins (images, sounds): the file of a drawable or raw id, or null.</summary>
        internal static string FindFile(int id)
        {
            var table = Loaded;
            var entry = table.Find(id, "File");
            var dir = Path.Combine(table.Folder, entry.Kind);
            if (!Directory.Exists(dir))
                return null;
            return Directory.GetFiles(dir).FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), entry.Name, StringComparison.OrdinalIgnoreCase));
        }

        private static string Describe(string what, int id)
        {
            return what + " resource ID #0x" + id.ToString("x8");
        }

        private static int ParseColor(string value)
        {
            var hex = value.TrimStart('#');
            if (hex.Length == 3 || hex.Length == 4)
                hex = string.Concat(hex.Select(c => new string(c, 2)));
            var argb = uint.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            if (hex.Length == 6)
                argb |= 0xFF000000;
            return unchecked((int)argb);
        }

        /// <summary>Ids and values, loaded once.</summary>
        private sealed class Table
        {
            public readonly string Folder;
            public readonly Dictionary<int, (string Kind, string Name)> Entries = new Dictionary<int, (string, string)>();
            public readonly Dictionary<(string Kind, string Name), int> Ids = new Dictionary<(string, string), int>();
            /// <summary>Raw value text of each (kind, name): strings as written, colours, dimensions.</summary>
            public readonly Dictionary<(string Kind, string Name), string> Values = new Dictionary<(string, string), string>();

            public Table(string folder)
            {
                Folder = folder;
                foreach (var type in AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => ResourceClassNames.Select(a.GetType)).Where(t => t != null))
                    foreach (var nested in type.GetNestedTypes())
                    {
                        var kind = Kind(nested.Name);
                        foreach (var field in nested.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.IsLiteral && f.FieldType == typeof(int)))
                        {
                            var id = (int)field.GetRawConstantValue();
                            Entries.TryAdd(id, (kind, field.Name));
                            Ids.TryAdd((kind, field.Name), id);
                        }
                    }
                var values = Path.Combine(folder, "values");
                if (!Directory.Exists(values))
                    return;
                foreach (var file in Directory.GetFiles(values, "*.xml").OrderBy(f => f, StringComparer.Ordinal))
                    foreach (var element in XDocument.Load(file).Root.Elements())
                    {
                        var name = (string)element.Attribute("name");
                        if (name != null && (element.Name.LocalName == "string" || element.Name.LocalName == "color" || element.Name.LocalName == "dimen"))
                            Values[(element.Name.LocalName, name)] = element.Value;
                    }
            }

            /// <summary>The kind's name as in the res folder: String → string, Dimension → dimen, Attribute → attr.</summary>
            private static string Kind(string nestedClass)
            {
                switch (nestedClass)
                {
                    case "Dimension": return "dimen";
                    case "Attribute": return "attr";
                    default: return nestedClass.ToLowerInvariant();
                }
            }

            public (string Kind, string Name) Find(int id, string what)
            {
                if (!Entries.TryGetValue(id, out var entry))
                    throw new NotFoundException(Describe(what, id));
                return entry;
            }

            /// <summary>A string's text as aapt compiles it, following @string/ references.</summary>
            public string Text(string name)
            {
                for (var depth = 0; depth < 8; depth++)
                {
                    if (!Values.TryGetValue(("string", name), out var raw))
                        return null;
                    if (!raw.StartsWith("@string/", StringComparison.Ordinal))
                        return Unescape(raw);
                    name = raw.Substring("@string/".Length);
                }
                return null;
            }

            /// <summary>
            /// aapt's rules: outside double quotes runs of white space become one space and the ends
            /// are trimmed; unescaped quotes are dropped; \n \t \uXXXX and \x for any other x.
            /// </summary>
            private static string Unescape(string raw)
            {
                var result = new StringBuilder();
                var quoted = false;
                var lastSpace = -1;
                for (var i = 0; i < raw.Length; i++)
                {
                    var c = raw[i];
                    if (c == '\\' && i + 1 < raw.Length)
                    {
                        var next = raw[++i];
                        if (next == 'n') result.Append('\n');
                        else if (next == 't') result.Append('\t');
                        else if (next == 'u' && i + 4 < raw.Length && int.TryParse(raw.Substring(i + 1, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var code))
                        {
                            result.Append((char)code);
                            i += 4;
                        }
                        else result.Append(next);
                    }
                    else if (c == '"')
                        quoted = !quoted;
                    else if (!quoted && char.IsWhiteSpace(c))
                    {
                        if (lastSpace != result.Length)
                        {
                            result.Append(' ');
                            lastSpace = result.Length;
                        }
                    }
                    else
                        result.Append(c);
                }
                return result.ToString().Trim(' ');
            }
        }

        public class NotFoundException : Exception
        {
            public NotFoundException()
            {
            }

            public NotFoundException(string message) : base(message)
            {
            }
        }
    }
}
