// Stand-in for the error and folder types of the maker's burning engine.
using System;
using System.IO;

namespace Adav2.Interop.Types
{
    public class ADAVException : Exception
    {
        public ADAVException(string message) : base(message)
        {
        }
    }

    /// A folder of a disc image on this machine; files added to it are copied in.
    public class Folder
    {
        public Folder(string nativePath)
        {
            NativePath = nativePath;
            Directory.CreateDirectory(nativePath);
        }

        public string NativePath { get; private set; }

        public void AddFile(string nativePath, string name)
        {
            File.Copy(nativePath, Path.Combine(NativePath, name), true);
        }

        public Folder CreateFolder(string name)
        {
            return new Folder(Path.Combine(NativePath, name));
        }
    }
}
