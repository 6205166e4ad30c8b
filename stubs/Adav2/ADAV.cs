// Stand-in for the maker's disc-burning engine (not available here): its drives are the folders that ADAV_DRIVES names.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Adav2.Interop.Types;

namespace Adav2.Interop
{
    public class ADAV
    {
        public delegate void DriveChangedCallback(IntPtr drive, DriveChangeStatus status);

        public enum DriveChangeStatus
        {
            DRIVECHANGED_START,
            DRIVECHANGED_END
        }

        /// The environment variable that lists the drive folders, separated by Path.PathSeparator.
        public const string DrivesVariable = "ADAV_DRIVES";

        private static readonly object m_Lock = new object();
        private static readonly List<DriveFolder> m_Drives = new List<DriveFolder>();
        private static readonly StringBuilder m_Log = new StringBuilder();
        private static DriveChangedCallback m_Callback = null;
        private static int m_LastHandle = 0;
        private static int m_Session = 0;

        /// Opaque handle of the engine; zero until Init and after Deinit.
        public static IntPtr ADAVObject { get; private set; }

        /// The licence is only handed on; nothing is unlocked by it.
        public static void Init(IntPtr license, bool extended)
        {
            lock (m_Lock)
            {
                ADAVObject = new IntPtr(++m_Session);
                Log("Init" + (extended ? " (extended)" : ""));
            }
        }

        public static void Deinit()
        {
            lock (m_Lock)
            {
                ADAVObject = IntPtr.Zero;
                m_Drives.Clear();
                m_Callback = null;
                Log("Deinit");
            }
        }

        /// Reads the drive folders from the setting again; a folder already known keeps its handle.
        public static void UpdateDrives()
        {
            lock (m_Lock)
            {
                CheckInit();
                List<DriveFolder> drives = new List<DriveFolder>();
                string setting = Environment.GetEnvironmentVariable(DrivesVariable) ?? "";
                foreach (string entry in setting.Split(new[] { Path.PathSeparator }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string folder = Path.GetFullPath(entry.Trim());
                    if (!Directory.Exists(folder))
                    {
                        Log("UpdateDrives: no such folder " + folder);
                        continue;
                    }
                    DriveFolder drive = m_Drives.Find(d => d.Folder == folder) ?? new DriveFolder(new IntPtr(++m_LastHandle), folder);
                    drives.Add(drive);
                }
                m_Drives.Clear();
                m_Drives.AddRange(drives);
                Log("UpdateDrives: " + m_Drives.Count + " drive(s)");
            }
        }

        public static int DriveCount
        {
            get { lock (m_Lock) { return m_Drives.Count; } }
        }

        public static Drive GetDrive(int index)
        {
            lock (m_Lock)
            {
                CheckInit();
                if (index < 0 || index >= m_Drives.Count)
                    throw new ADAVException("no drive with index " + index);
                return new Drive(m_Drives[index].Handle);
            }
        }

        /// Accepted only while the engine is initialized; null removes the callback.
        public static bool SetDriveChangedCallback(DriveChangedCallback callback)
        {
            lock (m_Lock)
            {
                if (ADAVObject == IntPtr.Zero)
                    return false;
                m_Callback = callback;
                return true;
            }
        }

        public static string SystemInfoText
        {
            get
            {
                lock (m_Lock)
                {
                    StringBuilder text = new StringBuilder();
                    text.AppendLine(DrivesVariable + "=" + Environment.GetEnvironmentVariable(DrivesVariable));
                    foreach (DriveFolder drive in m_Drives)
                    {
                        Disc disc = drive.ReadDisc();
                        text.AppendLine(drive.Folder + ": " + (disc == null ? "no disc" : disc.ToString()));
                    }
                    return text.ToString();
                }
            }
        }

        public static string LogText
        {
            get { lock (m_Lock) { return m_Log.ToString(); } }
        }

        internal static DriveFolder FindDrive(IntPtr handle)
        {
            lock (m_Lock)
            {
                return m_Drives.Find(d => d.Handle == handle);
            }
        }

        internal static void NotifyDriveChanged(DriveFolder drive, DriveChangeStatus status)
        {
            DriveChangedCallback callback;
            lock (m_Lock)
            {
                callback = m_Callback;
            }
            if (callback != null)
                callback(drive.Handle, status);
        }

        internal static void Log(string line)
        {
            lock (m_Lock)
            {
                m_Log.AppendLine(DateTime.Now.ToString("HH:mm:ss") + " " + line);
            }
        }

        private static void CheckInit()
        {
            if (ADAVObject == IntPtr.Zero)
                throw new ADAVException("the engine is not initialized");
        }
    }
}
