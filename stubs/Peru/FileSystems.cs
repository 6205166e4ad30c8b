// Stand-in for the maker's Peru base library (not available here): reading folders named by file URIs.
namespace Peru
{
    /// Walks the entries of one folder: subfolders first, then files, each by name.
    public class FileObjectCursor
    {
        private readonly string[] m_Folders;
        private readonly string[] m_Files;
        private int m_Index = -1;

        internal FileObjectCursor(string folder)
        {
            m_Folders = global::System.IO.Directory.GetDirectories(folder);
            m_Files = global::System.IO.Directory.GetFiles(folder);
            global::System.Array.Sort(m_Folders, global::System.StringComparer.Ordinal);
            global::System.Array.Sort(m_Files, global::System.StringComparer.Ordinal);
        }

        public bool Next()
        {
            if (m_Index < m_Folders.Length + m_Files.Length)
                m_Index++;
            return m_Index < m_Folders.Length + m_Files.Length;
        }

        public bool IsFile()
        {
            return m_Index >= m_Folders.Length;
        }

        public Uri GetURI()
        {
            if (IsFile())
                return Pathes.NativePathToUri(m_Files[m_Index - m_Folders.Length]);
            return Pathes.NativePathToUri(m_Folders[m_Index] + global::System.IO.Path.DirectorySeparatorChar);
        }
    }

    public static class FileSystemManager
    {
        /// A cursor over the folder's entries, or null when the folder does not exist.
        public static FileObjectCursor CreateVirtualFolderContentsCursor(Uri folder)
        {
            string path = Pathes.UriToNativePath(folder);
            return global::System.IO.Directory.Exists(path) ? new FileObjectCursor(path) : null;
        }
    }
}

namespace Peru.FileSystems
{
    /// The local file system; its URIs are file URIs already.
    public class FileSystemWin32 : BaseObject
    {
        public FileSystemWin32() : base(global::System.IntPtr.Zero) { }

        /// The file URI of an item of this file system, or null for a URI it does not serve.
        public Uri ToFileUri(Uri uri)
        {
            return uri != null && uri.Scheme == "file" ? uri : null;
        }
    }
}
