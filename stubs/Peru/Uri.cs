// Stand-in for the maker's Peru base library (not available here): a URI kept as text, with the
// file and folder parts that the callers read. A folder URI ends with '/'.
namespace Peru
{
    public class Uri : BaseObject
    {
        private readonly string m_Text;

        public Uri(string uri) : base(global::System.IntPtr.Zero)
        {
            m_Text = uri ?? string.Empty;
        }

        /// A relative URI is resolved against the folder of the base; an absolute one stands alone.
        public Uri(Uri baseUri, Uri relativeUri) : this(Combine(baseUri, relativeUri)) { }

        private static string Combine(Uri baseUri, Uri relativeUri)
        {
            string relative = relativeUri == null ? string.Empty : relativeUri.m_Text.Replace('\\', '/');
            if (baseUri == null || baseUri.IsEmpty || relative.Contains(":/") || relative.StartsWith("/"))
                return relative;
            return baseUri.FolderURI.m_Text + global::System.Uri.EscapeUriString(relative);
        }

        public override string ToString() { return m_Text; }

        public override bool Equals(object obj)
        {
            Uri other = obj as Uri;
            return other != null && other.m_Text == m_Text;
        }

        public override int GetHashCode() { return m_Text.GetHashCode(); }

        public bool IsEmpty { get { return m_Text.Length == 0; } }

        public bool IsFolder { get { return m_Text.EndsWith("/"); } }

        public string Scheme
        {
            get
            {
                int colon = m_Text.IndexOf(':');
                return colon > 1 ? m_Text.Substring(0, colon) : string.Empty;
            }
        }

        /// The URI itself for a folder, else the folder that holds the file.
        public Uri FolderURI
        {
            get { return IsFolder ? this : new Uri(m_Text.Substring(0, m_Text.LastIndexOf('/') + 1)); }
        }

        public Uri ParentFolderURI
        {
            get
            {
                string folder = IsFolder ? m_Text.TrimEnd('/') : FolderURI.m_Text.TrimEnd('/');
                return new Uri(folder.Substring(0, folder.LastIndexOf('/') + 1));
            }
        }

        /// The last part of the path, unescaped, without a trailing '/'.
        public string Filename
        {
            get
            {
                string path = m_Text.TrimEnd('/');
                return global::System.Uri.UnescapeDataString(path.Substring(path.LastIndexOf('/') + 1));
            }
        }

        /// The extension with its dot (".avi"), or an empty string.
        public string FileExtension
        {
            get
            {
                string name = Filename;
                int dot = name.LastIndexOf('.');
                return dot < 0 || IsFolder ? string.Empty : name.Substring(dot);
            }
        }
    }
}
