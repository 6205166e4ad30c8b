// Stand-in for the maker's Peru base library (not available here): conversions between native paths and file URIs.
namespace Peru
{
    /// Absolute paths become file:///abs/path URIs (each part escaped); a folder URI ends with '/'.
    /// A relative path stays relative text with '/' separators, so it can be joined to a base URI.
    public static class Pathes
    {
        /// '\' counts as a separator too. A path that ends with a separator or names an existing folder
        /// gives a folder URI.
        public static Uri NativePathToUri(string path)
        {
            if (path == null)
                return null;
            string text = path.Replace('\\', '/');
            bool drive = text.Length >= 3 && char.IsLetter(text[0]) && text[1] == ':' && text[2] == '/';
            if (!drive && !text.StartsWith("/"))
                return new Uri(text);
            if (!text.EndsWith("/") && global::System.IO.Directory.Exists(path))
                text += "/";
            string[] parts = text.Split('/');
            for (int i = 0; i < parts.Length; i++)
                parts[i] = drive && i == 0 ? parts[i] : global::System.Uri.EscapeDataString(parts[i]);
            string joined = string.Join("/", parts);
            // "//server/share" keeps its host; "/x" and "C:/x" get the empty host of "file:///".
            return new Uri(text.StartsWith("//") ? "file:" + joined : drive ? "file:///" + joined : "file://" + joined);
        }

        /// The native path of a file URI (a folder keeps its trailing separator); a relative URI gives a
        /// relative path, any other URI its text.
        public static string UriToNativePath(Uri uri)
        {
            if (uri == null)
                return null;
            string text = uri.ToString();
            if (text.StartsWith("file:", global::System.StringComparison.OrdinalIgnoreCase))
            {
                text = global::System.Uri.UnescapeDataString(text.Substring(5));
                if (text.StartsWith("///"))
                    text = text.Substring(2);
                if (text.Length >= 4 && text[0] == '/' && char.IsLetter(text[1]) && text[2] == ':')
                    text = text.Substring(1);
            }
            else if (uri.Scheme.Length > 0)
            {
                return text;
            }
            return text.Replace('/', global::System.IO.Path.DirectorySeparatorChar);
        }

        public static string GetFilename(Uri uri)
        {
            return uri.Filename;
        }

        public static string GetFileNameWithoutExtension(Uri uri)
        {
            string name = uri.Filename;
            int dot = name.LastIndexOf('.');
            return dot <= 0 || uri.IsFolder ? name : name.Substring(0, dot);
        }
    }
}
