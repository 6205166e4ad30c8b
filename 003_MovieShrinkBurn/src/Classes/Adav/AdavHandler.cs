/*
 * Wraps the ADAV disc-drive library in one lazily created shared object that tracks whether the
 * library is started and whether its drive list has been refreshed. Callers start the library with
 * Init or InitExtended, then call UpdateDrives before GetDriveCount reports anything but zero, and
 * fetch drives by index. Static helpers list the Blu-ray and DVD medium types accepted for burning
 * and check a drive's disc against such a list. A recursive helper mirrors a virtual folder tree
 * into a burn Folder.
 */
namespace MovieShrinkBurn.Classes.Adav {
    using System;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using Adav2.Interop;
    using Adav2.Interop.Types;
    using Common.Logging.Interfaces;
    using Common.Logging.Classes;
    using Peru;
    using MovieStudio.Interop;
    using Uri = Peru.Uri;

    public class AdavHandler {
        #region fields
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();
        /// <summary>
        /// Set by UpdateDrives; until it is true, GetDriveCount returns 0.
        /// </summary>
        private bool m_IsDriveUpdated;
        private bool m_bIsInitialized = false;
        /// <summary>
        /// True when the library was started with the extended flag, so InitExtended can skip only
        /// a start that was already extended.
        /// </summary>
        private bool m_bInitExtended = false;
        #endregion

        #region singleton
        private static AdavHandler m_instance = null;
        private static object m_instanceLock = new object();

        public static AdavHandler Instance {
            get {
                // Locking makes concurrent first calls create a single instance.
                lock(m_instanceLock) {
                    if(m_instance == null)
                        m_instance = new AdavHandler();

                    return m_instance;
                }
            }
        }
        #endregion

        private AdavHandler() {
        }

        #region public methods
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Init() {
            // A repeat call returns here, and so does a call after InitExtended, which leaves the
            // extended flag set.
            if(m_bIsInitialized)
                return;

            ADAV.Init(Moviestudio.Instance.License, false);
            m_bIsInitialized = true;
            m_bInitExtended = false;
            log.Info("AdavHandler - Init()");
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void InitExtended() {
            // A plain Init does not satisfy this check, so Init followed by InitExtended calls
            // ADAV.Init twice, the second time with the extended flag.
            if(m_bIsInitialized && m_bInitExtended)
                return;

            ADAV.Init(Moviestudio.Instance.License, true);
            m_bIsInitialized = true;
            m_bInitExtended = true;
            log.Info("AdavHandler - InitExtended()");
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Deinit() {
            if(m_bIsInitialized == false)
                return;

            ADAV.Deinit();
            m_bIsInitialized = false;
        }

        public void UpdateDrives() {
            if(!m_bIsInitialized) {
                log.Info("UpdateDrives - !m_bIsInitialized");
                return;
            }

            ADAV.UpdateDrives();
            log.Info("UpdateDrives");
            m_IsDriveUpdated = true;
        }

        public int GetDriveCount() {
            // Before UpdateDrives has run, this reports no drives instead of querying ADAV.
            if(!m_bIsInitialized || !m_IsDriveUpdated)
                return 0;

            return ADAV.DriveCount;
        }

        public Drive GetDrive(int index) {
            return ADAV.GetDrive(index);
        }

        public static MediumType[] GetBurnBlurayTypes() {
            return new[] { 
                MediumType.ADAV_MDT_BD_R,
                MediumType.ADAV_MDT_BD_RE,
                MediumType.ADAV_MDT_BD_R_DL,
                MediumType.ADAV_MDT_BD_RE_DL,
            };
        }

        /// <summary>
        /// Walks the folder depth-first: each file is added with its native path and file name, and
        /// each subfolder is created under rootFolder and then filled by recursion. A null cursor
        /// leaves the folder unchanged.
        /// </summary>
        void enumerateFolders(Uri folderURI, Folder rootFolder) {
            FileObjectCursor cursor = FileSystemManager.CreateVirtualFolderContentsCursor(folderURI);
            if(cursor == null) return;

            while(cursor.Next()) {
                if(cursor.IsFile()) {
                    Uri uri = cursor.GetURI();
                    rootFolder.AddFile(Pathes.UriToNativePath(uri), uri.Filename);
                } else {
                    Uri uri = cursor.GetURI();
                    string folder = uri.ToString();
                    // Strips one trailing slash so the last segment is the folder name, e.g.
                    // ".../Video/" gives "Video"; with no slash, LastIndexOf gives -1, idx becomes
                    // 0 and the whole string is kept.
                    if(folder.EndsWith("/")) folder = folder.Remove(folder.Length - 1);
                    int idx = folder.LastIndexOf("/") + 1;
                    string folderName = folder.Substring(idx);

                    enumerateFolders(uri, rootFolder.CreateFolder(folderName));
                }
            }
        }

        public static MediumType[] GetBurnDVDTypes() {
            return new[] { 
                MediumType.ADAV_MDT_DVD_R,
                MediumType.ADAV_MDT_DVD_RW,
                MediumType.ADAV_MDT_DVD_RAM,
                MediumType.ADAV_MDT_DVD_PLUS_R,
                MediumType.ADAV_MDT_DVD_PLUS_RW,
                MediumType.ADAV_MDT_DVD_R_DL,
                MediumType.ADAV_MDT_DVD_RW_DL,
                MediumType.ADAV_MDT_DVD_PLUS_R_DL,
                MediumType.ADAV_MDT_DVD_PLUS_RW_DL
            };
        }

        /// <summary>
        /// Throws when the drive has no disc, the disc is not writable, or its medium type is not
        /// in validTypes. Otherwise the out flag is true only for a non-empty disc that can be
        /// erased.
        /// </summary>
        public static void CheckWritableDisc(Drive selectedDrive, MediumType[] validTypes, out Boolean bIsWriteableDiscThatMustBeErased) {
            bIsWriteableDiscThatMustBeErased = false;
            Disc disc = selectedDrive.Disc;
            if(disc == null) throw new Exception("no disc in drive");
            if(!disc.IsWritable) throw new Exception("disc is not writable");
            if(!validTypes.Contains(disc.MediumType)) throw new Exception("invalid disc type for dvd burning: " + disc.MediumType.ToString());
            if((disc.IsEmpty == false) && (disc.IsErasable == true)) {
                bIsWriteableDiscThatMustBeErased = true;
            }
        }
        #endregion
    }
}
