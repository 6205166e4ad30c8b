// Stand-in for the disc eraser of the maker's burning engine: erasing empties the drive folder and marks the disc blank.
using System;
using Adav2.Interop.Types;

namespace Adav2.Interop
{
    public class EraseProject
    {
        internal Disc DestDisc { get; private set; }

        public void SetDestDisc(Disc disc)
        {
            DestDisc = disc;
        }
    }

    public class DiscEraser
    {
        private readonly EraseProject m_Project;

        public DiscEraser(EraseProject project)
        {
            m_Project = project;
        }

        /// Whether the tray opens after erasing.
        public bool OpenTray { get; set; }

        /// Throws when the disc is no longer in its drive or cannot be erased.
        public void Erase()
        {
            if (m_Project == null || m_Project.DestDisc == null)
                throw new ADAVException("no disc to erase");
            DriveFolder drive = m_Project.DestDisc.Drive;
            Disc disc = drive.ReadDisc();
            if (disc == null)
                throw new ADAVException("no disc in " + drive.Folder);
            if (!disc.IsErasable)
                throw new ADAVException("the disc in " + drive.Folder + " is not erasable: " + disc);

            ADAV.NotifyDriveChanged(drive, ADAV.DriveChangeStatus.DRIVECHANGED_START);
            try
            {
                drive.Clear();
                drive.WriteDisc(disc.MediumType, true, true);
                ADAV.Log("Erase: " + drive.Folder);
                if (OpenTray)
                    drive.TrayOpen = true;
            }
            finally
            {
                ADAV.NotifyDriveChanged(drive, ADAV.DriveChangeStatus.DRIVECHANGED_END);
            }
        }
    }
}
