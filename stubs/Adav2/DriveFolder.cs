// Stand-in for a disc drive of the maker's burning engine: a folder that holds the disc's files and its medium file.
using System;
using System.IO;
using Adav2.Interop.Types;

namespace Adav2.Interop
{
    /// One drive; every Drive object on the same handle shares it.
    internal class DriveFolder
    {
        /// Lines "medium=DVD+RW", "blank=yes|no", "erasable=yes|no"; without this file the drive is empty.
        public const string MediumFileName = "medium.txt";

        private readonly object m_Lock = new object();

        public DriveFolder(IntPtr handle, string folder)
        {
            Handle = handle;
            Folder = folder;
        }

        public IntPtr Handle { get; private set; }

        public string Folder { get; private set; }

        public volatile bool TrayOpen;

        private string MediumFile
        {
            get { return Path.Combine(Folder, MediumFileName); }
        }

        /// The disc as the medium file describes it; null with the tray open, no file or an unknown medium.
        public Disc ReadDisc()
        {
            lock (m_Lock)
            {
                if (TrayOpen || !File.Exists(MediumFile))
                    return null;

                MediumType? type = null;
                bool blank = false;
                bool? erasable = null;
                foreach (string line in File.ReadAllLines(MediumFile))
                {
                    int eq = line.IndexOf('=');
                    if (eq < 0)
                        continue;
                    string key = line.Substring(0, eq).Trim().ToLowerInvariant();
                    string value = line.Substring(eq + 1).Trim();
                    if (key == "medium")
                        type = Disc.ParseMediumType(value);
                    else if (key == "blank")
                        blank = IsYes(value);
                    else if (key == "erasable")
                        erasable = IsYes(value);
                }
                if (type == null)
                {
                    ADAV.Log("unknown medium in " + MediumFile);
                    return null;
                }
                return new Disc(this, type.Value, blank, erasable ?? Disc.IsRewritable(type.Value));
            }
        }

        public void WriteDisc(MediumType type, bool blank, bool erasable)
        {
            lock (m_Lock)
            {
                File.WriteAllLines(MediumFile, new[]
                {
                    "medium=" + Peru.Utils.MediumTypeToString(type),
                    "blank=" + (blank ? "yes" : "no"),
                    "erasable=" + (erasable ? "yes" : "no")
                });
            }
        }

        /// Deletes the disc's files; the medium file stays.
        public void Clear()
        {
            foreach (string folder in Directory.GetDirectories(Folder))
                Directory.Delete(folder, true);
            foreach (string file in Directory.GetFiles(Folder))
            {
                if (!string.Equals(Path.GetFileName(file), MediumFileName, StringComparison.OrdinalIgnoreCase))
                    File.Delete(file);
            }
        }

        private static bool IsYes(string value)
        {
            return value.Equals("yes", StringComparison.OrdinalIgnoreCase) || value.Equals("true", StringComparison.OrdinalIgnoreCase);
        }
    }
}
