// Stand-in for the maker's Peru base library (not available here): files and folders named by file URIs.
namespace Peru
{
    public static class System
    {
        public enum UserFilesFolderTypes
        {
            MyVideos
        }

        private static readonly global::System.Random s_Random = new global::System.Random();

        public static bool FileExists(Uri uri)
        {
            return uri != null && global::System.IO.File.Exists(Pathes.UriToNativePath(uri));
        }

        public static bool FolderExists(Uri uri)
        {
            return uri != null && global::System.IO.Directory.Exists(Pathes.UriToNativePath(uri));
        }

        public static void DeleteFile(Uri uri)
        {
            if (FileExists(uri))
                global::System.IO.File.Delete(Pathes.UriToNativePath(uri));
        }

        /// Deletes the folder with everything in it; a missing folder is left alone.
        public static void DeleteNonEmptyFolder(Uri uri)
        {
            if (FolderExists(uri))
                global::System.IO.Directory.Delete(Pathes.UriToNativePath(uri), true);
        }

        /// Without createParents the parent folder must exist already. Returns whether the folder exists
        /// afterwards.
        public static bool CreateFolder(Uri uri, bool createParents)
        {
            string path = Pathes.UriToNativePath(uri).TrimEnd(global::System.IO.Path.DirectorySeparatorChar);
            string parent = global::System.IO.Path.GetDirectoryName(path);
            if (!createParents && parent != null && !global::System.IO.Directory.Exists(parent))
                return false;
            global::System.IO.Directory.CreateDirectory(path);
            return true;
        }

        public static Uri GetMainExecutableFile()
        {
            global::System.Reflection.Assembly entry = global::System.Reflection.Assembly.GetEntryAssembly();
            string path = entry != null ? entry.Location
                : global::System.IO.Path.Combine(global::System.AppDomain.CurrentDomain.BaseDirectory, global::System.AppDomain.CurrentDomain.FriendlyName);
            return Pathes.NativePathToUri(path);
        }

        /// Creates baseFolder/prefix + a new number + suffix and returns its folder URI.
        public static Uri CreateFolderWithUniqueName(Uri baseFolder, string prefix, string suffix)
        {
            string parent = Pathes.UriToNativePath(baseFolder.FolderURI);
            string path;
            do
                path = NewName(parent, prefix, suffix);
            while (global::System.IO.Directory.Exists(path) || global::System.IO.File.Exists(path));
            global::System.IO.Directory.CreateDirectory(path);
            return Pathes.NativePathToUri(path + global::System.IO.Path.DirectorySeparatorChar);
        }

        public static Uri CreateTempFolder(string prefix, string suffix)
        {
            return CreateFolderWithUniqueName(Pathes.NativePathToUri(global::System.IO.Path.GetTempPath()), prefix, suffix);
        }

        /// Creates an empty file with a new name in the temp folder.
        public static Uri CreateTempFile(string prefix, string suffix)
        {
            while (true)
            {
                string path = NewName(global::System.IO.Path.GetTempPath(), prefix, suffix);
                try
                {
                    using (new global::System.IO.FileStream(path, global::System.IO.FileMode.CreateNew))
                        return Pathes.NativePathToUri(path);
                }
                catch (global::System.IO.IOException)
                {
                    if (!global::System.IO.File.Exists(path))
                        throw;
                }
            }
        }

        /// folder/prefix + a random number + suffix.
        private static string NewName(string folder, string prefix, string suffix)
        {
            int number;
            lock (s_Random)
                number = s_Random.Next(0x10000000);
            return global::System.IO.Path.Combine(folder, prefix + number.ToString("x7") + suffix);
        }

        /// The user's folder of the kind asked for; the home folder where the system names none.
        public static Uri GetUserFilesFolder(UserFilesFolderTypes type)
        {
            string path = global::System.Environment.GetFolderPath(global::System.Environment.SpecialFolder.MyVideos);
            if (string.IsNullOrEmpty(path))
                path = global::System.Environment.GetFolderPath(global::System.Environment.SpecialFolder.UserProfile);
            return Pathes.NativePathToUri(path.TrimEnd('/', '\\') + "/");
        }

        private static readonly char[] InvalidPathChars = { '<', '>', ':', '"', '|', '?', '*' };

        /// Replaces the characters a file system path may not hold; with isFileName also the separators.
        public static string FixInvalidCharsInPath(string path, string replacement, bool isFileName)
        {
            global::System.Text.StringBuilder result = new global::System.Text.StringBuilder();
            foreach (char c in path)
            {
                bool invalid = c < ' ' || global::System.Array.IndexOf(InvalidPathChars, c) >= 0 || (isFileName && (c == '/' || c == '\\'));
                if (invalid)
                    result.Append(replacement);
                else
                    result.Append(c);
            }
            return result.ToString();
        }
    }
}
