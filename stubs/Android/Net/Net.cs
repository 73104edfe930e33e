// Stands in for the Android framework (Android.Net): own code written from the app's callers.
using System;
using Android.OS;

namespace Android.Net
{
    /// <summary>An RFC 2396 reference: scheme, then for hierarchical ones "//authority/path?query#fragment".</summary>
    public sealed class Uri : Java.Lang.Object, IParcelable
    {
        private readonly string _text;

        /// <summary>
        /// Only Scheme and Path are parsed here, at construction; the query and fragment are cut
        /// off and kept nowhere but in the full text.
        /// </summary>
        private Uri(string text)
        {
            _text = text;
            var rest = text;
            var hash = rest.IndexOf('#');
            if (hash >= 0) rest = rest.Substring(0, hash);
            var colon = rest.IndexOf(':');
            var slash = rest.IndexOf('/');
            if (colon > 0 && (slash < 0 || colon < slash))
            {
                Scheme = rest.Substring(0, colon);
                rest = rest.Substring(colon + 1);
                if (!rest.StartsWith("/", StringComparison.Ordinal)) return;
            }
            var query = rest.IndexOf('?');
            if (query >= 0) rest = rest.Substring(0, query);
            if (rest.StartsWith("//", StringComparison.Ordinal))
            {
                var end = rest.IndexOf('/', 2);
                rest = end < 0 ? "" : rest.Substring(end);
            }
            Path = System.Uri.UnescapeDataString(rest);
        }

        public string Scheme { get; }
        public string Path { get; }

        public static Uri Parse(string uriString)
        {
            if (uriString == null) throw new ArgumentNullException(nameof(uriString));
            return new Uri(uriString);
        }

        public static Uri FromFile(Java.IO.File file)
        {
            if (file == null) throw new ArgumentNullException(nameof(file));
            return new Uri("file://" + new System.Uri(System.IO.Path.GetFullPath(file.Path)).AbsolutePath);
        }

        public override string ToString()
        {
            return _text;
        }

        public override bool Equals(object obj)
        {
            return obj is Uri other && other._text == _text;
        }

        public override int GetHashCode()
        {
            return _text.GetHashCode();
        }
    }

    public class Network : Java.Lang.Object
    {
        internal Network()
        {
        }
    }

    public class NetworkInfo : Java.Lang.Object
    {
        internal NetworkInfo()
        {
        }
    }

    /// <summary>The device is always online (the app's traffic goes through the host's own network).</summary>
    public class ConnectivityManager : Java.Lang.Object
    {
        internal ConnectivityManager()
        {
        }

        public Network ActiveNetwork
        {
            get { return new Network(); }
        }

        public NetworkInfo ActiveNetworkInfo
        {
            get { return new NetworkInfo(); }
        }
    }
}
