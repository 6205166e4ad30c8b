// Stand-in for a drive object of the maker's burning engine: a handle on one drive folder.
using System;
using System.IO;
using Adav2.Interop.Types;

namespace Adav2.Interop
{
    public class Drive : ADAVObject
    {
        private readonly DriveFolder m_Drive;

        public Drive(IntPtr drive) : base(drive)
        {
            m_Drive = ADAV.FindDrive(drive);
            if (m_Drive == null)
                throw new ADAVException("unknown drive handle " + drive);
        }

        private Drive(DriveFolder drive) : base(drive.Handle)
        {
            m_Drive = drive;
        }

        private DriveFolder Folder
        {
            get
            {
                if (Instance == IntPtr.Zero)
                    throw new ADAVException("the drive object is disposed");
                return m_Drive;
            }
        }

        public Drive Clone()
        {
            return new Drive(Folder);
        }

        public string Path
        {
            get { return Folder.Folder; }
        }

        public string Name
        {
            get { return System.IO.Path.GetFileName(Folder.Folder.TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar)); }
        }

        public bool HasDisc
        {
            get { return Folder.ReadDisc() != null; }
        }

        /// The disc as it is now, or null when there is none.
        public Disc Disc
        {
            get { return Folder.ReadDisc(); }
        }

        public Drive ADAVDriveObject
        {
            get { return this; }
        }

        /// Opens the tray: the drive has no disc until Reload closes it.
        public void Open()
        {
            Folder.TrayOpen = true;
            ADAV.Log("Open: " + Path);
        }

        /// Closes the tray and reads the disc again.
        public void Reload()
        {
            Folder.TrayOpen = false;
            ADAV.Log("Reload: " + Path);
        }

        /// Copies the folder's content onto a blank disc. The disc counts as written from the first
        /// byte on; false when there is no blank disc, the content does not fit or progress asks to stop.
        public bool Burn(string sourceFolder, double writeSpeed, Func<double, bool> progress)
        {
            DriveFolder drive = Folder;
            Disc disc = drive.ReadDisc();
            if (disc == null || !disc.IsEmpty)
            {
                ADAV.Log("Burn: no blank disc in " + drive.Folder);
                return false;
            }

            string source = System.IO.Path.GetFullPath(sourceFolder).TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
            string[] files = Directory.GetFiles(source, "*", SearchOption.AllDirectories);
            long total = 0;
            foreach (string file in files)
                total += new FileInfo(file).Length;
            if (total > disc.CapacityBytes)
            {
                ADAV.Log("Burn: " + total + " bytes do not fit on " + disc);
                return false;
            }
            if (progress != null && !progress(0))
                return false;

            ADAV.Log("Burn: " + source + " to " + drive.Folder + (writeSpeed > 0 ? " at " + writeSpeed + "x" : " at the highest speed"));
            ADAV.NotifyDriveChanged(drive, ADAV.DriveChangeStatus.DRIVECHANGED_START);
            try
            {
                drive.WriteDisc(disc.MediumType, false, disc.IsErasable);
                foreach (string folder in Directory.GetDirectories(source, "*", SearchOption.AllDirectories))
                    Directory.CreateDirectory(System.IO.Path.Combine(drive.Folder, folder.Substring(source.Length)));

                byte[] buffer = new byte[1 << 20];
                long written = 0;
                foreach (string file in files)
                {
                    using (FileStream input = File.OpenRead(file))
                    using (FileStream output = File.Create(System.IO.Path.Combine(drive.Folder, file.Substring(source.Length))))
                    {
                        int read;
                        while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            output.Write(buffer, 0, read);
                            written += read;
                            if (progress != null && !progress((double)written / total))
                            {
                                ADAV.Log("Burn: stopped after " + written + " bytes");
                                return false;
                            }
                        }
                    }
                }
                if (progress != null && written == 0)
                    progress(1);
                ADAV.Log("Burn: done, " + written + " bytes");
                return true;
            }
            finally
            {
                ADAV.NotifyDriveChanged(drive, ADAV.DriveChangeStatus.DRIVECHANGED_END);
            }
        }

        public override string ToString()
        {
            return Name + " (" + Path + ")";
        }
    }
}
