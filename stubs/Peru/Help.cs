// Stand-in for the maker's Peru base library (not available here): a help file opened in the system's help viewer.
namespace Peru
{
    public class Help : BaseObject
    {
        private readonly Uri m_File;

        public Help(Uri file) : base(global::System.IntPtr.Zero)
        {
            m_File = file;
        }

        /// Opens the topic page of the help file: through hh.exe on Windows, else the file itself.
        public void ShowTopic(string topic)
        {
            string path = Pathes.UriToNativePath(m_File);
            global::System.Diagnostics.ProcessStartInfo start = global::System.IO.Path.DirectorySeparatorChar == '\\'
                ? new global::System.Diagnostics.ProcessStartInfo("hh.exe", "\"" + path + "::/" + topic + ".htm\"")
                : new global::System.Diagnostics.ProcessStartInfo(path) { UseShellExecute = true };
            global::System.Diagnostics.Process.Start(start);
        }
    }

    public static class HelpManager
    {
        public static Help CreateHelp(Uri file)
        {
            return new Help(file);
        }
    }
}
