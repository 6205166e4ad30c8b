/*
 * Holds the user's choices for one burn job and raises property-change notifications so bound
 * views refresh: the drive list, the selected drive and write speed, the disc and menu titles, the
 * erase flag, the menu theme, and an optional folder target. The constructor fills defaults from
 * localized text and from the last menu theme stored in the registry. IsDriveOk filters drives by
 * disc state and by medium type, checked against the DVD or Blu-ray mode held in AppInfo.
 * ProgressBurnDVDProject reads these values once, in its own constructor, so later changes do not
 * reach a job that has already been created.
 */
using System;
using System.Collections.ObjectModel;
using MovieShrinkBurn.Classes;
using Adav2.Interop;
using Common.Logging.Interfaces;
using Common.Logging.Classes;
using Adav2.Interop.Types;

namespace MovieShrinkBurn.Classes.Adav
{
    public class BurningData : BaseBindingItem
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// Owned by this object: Clear disposes every drive in it and drops the collection.
        /// </summary>
        private ObservableCollection<CustomDrive> m_aDrives = new ObservableCollection<CustomDrive>();

        /// <summary>
        /// Initialized to empty here, then replaced by the localized default in the constructor.
        /// </summary>
        private string m_sDiscTitle = String.Empty;
        private string m_sDiscTitleMenu = String.Empty;

        private CustomDrive m_selectedDrive = null;

        private double m_fSelectedWriteSpeed = 0.0;
        private bool m_IsEraseDisc;

        private ThemeItem m_SelectedMenuTheme = null;
        private bool m_IsNoneThemeChecked;

        private String m_sSaveToTargetNativePath = "";
        private bool m_bSaveToTarget = false;

        // data
        private ADAV.DriveChangedCallback _driveChangedCallback = null;
        /// <summary>
        /// The setter stores the delegate only when ADAV.SetDriveChangedCallback accepts it, so a
        /// failed registration keeps the previous callback in the field.
        /// </summary>
        public ADAV.DriveChangedCallback DriveChangedCallback
        {
            get { return _driveChangedCallback; }
            set
            {
                // Assigning the delegate already stored skips the ADAV call entirely.
                if (_driveChangedCallback != value)
                {
                    if (ADAV.SetDriveChangedCallback(value))
                    {
                        _driveChangedCallback = value;
                    }
                }
            }
        }

        // constructors

        public BurningData()
        {
            // The localization lookup falls back to "My Disc" when no translation exists for the
            // key.
            m_sDiscTitle = Ash_Lang2.Interop.Lang._("MovieShrinkBurn.Adav.BurningData.DefaultDiscTitle", "My Disc");
            // The menu title starts with the same text but is set independently afterwards through
            // DiscTitleMenu.
            m_sDiscTitleMenu = m_sDiscTitle;

            // The last theme is identified by two registry strings, and both must match a
            // ThemeItem; with no match, SelectedMenuTheme stays null.
            string sLastTextID = utils.GetRegistryStringValue(GlobalDefines.REG_LASTMENUTHEMEN_TEXTID, "");
            string sLastTextOriginal = utils.GetRegistryStringValue(GlobalDefines.REG_LASTMENUTHEMEN_TEXTORIGINAL, "");
            // The "false" default applies when the none-theme flag was never stored.
            m_IsNoneThemeChecked = utils.GetRegistryBooleanValue(GlobalDefines.REG_LASTMENUTHEMEN_NONETHEME, "false");
            foreach (ThemeItem item in AppInfo.Instance.ThemeManager.ThemeItems)
            {
                // The first item that matches wins, and the loop stops there.
                if ((item.TextID == sLastTextID) && (item.TextOriginal == sLastTextOriginal))
                {
                    m_SelectedMenuTheme = item;
                    break;
                }
            }
        }

        /// <summary>
        /// After Clear, Drives returns null until a new collection is assigned through the Drives
        /// setter, and SelectedDrive returns null.
        /// </summary>
        public void Clear()
        {
            if (m_aDrives != null)
            {
                foreach(CustomDrive drive in m_aDrives) drive.Dispose();
                m_aDrives = null;
            }
            if (m_selectedDrive != null)
            {
                m_selectedDrive = null;
            }
        }

        /// <summary>
        /// Each read creates a delegate bound to this instance, so an override of the virtual
        /// IsDriveOk is the one that gets called.
        /// </summary>
        public CustomDrive.DriveOkHandler DriveOkCheckCallback
        {
            get { return IsDriveOk; }
        }

        public virtual bool IsDriveOk(object driveToCheck)
        {
            CustomDrive drive = driveToCheck as CustomDrive;
            if (drive == null) return false;
            if (!drive.HasDisc) return false;
            if (drive.Disc == null) return false;
            // A disc is rejected when it is neither writable nor erasable, or when it is writable,
            // not empty and not erasable; an empty writable disc passes, and so does any erasable
            // disc.
            if (
                (!drive.Disc.IsWritable && !drive.Disc.IsErasable) ||
                (drive.Disc.IsWritable && !drive.Disc.IsEmpty && !drive.Disc.IsErasable)) return false;

            MediumType mediumType = drive.Disc.MediumType;
            // DVD mode accepts only the nine DVD medium types listed; any other mode accepts only
            // BD-R and BD-RE.
            if (AppInfo.Instance.MSBObject.IsBurnDvd)
            {
                if ((mediumType == MediumType.ADAV_MDT_DVD_R) ||
                    (mediumType == MediumType.ADAV_MDT_DVD_R_DL) ||
                    (mediumType == MediumType.ADAV_MDT_DVD_RAM) ||
                    (mediumType == MediumType.ADAV_MDT_DVD_RW) ||
                    (mediumType == MediumType.ADAV_MDT_DVD_RW_DL) ||
                    (mediumType == MediumType.ADAV_MDT_DVD_PLUS_R) ||
                    (mediumType == MediumType.ADAV_MDT_DVD_PLUS_RW_DL) ||
                    (mediumType == MediumType.ADAV_MDT_DVD_PLUS_R_DL) ||
                    (mediumType == MediumType.ADAV_MDT_DVD_PLUS_RW)) { }
                else
                    return false;
            }
            else
            {
                if ((mediumType == MediumType.ADAV_MDT_BD_R) ||
                    (mediumType == MediumType.ADAV_MDT_BD_RE)) { }
                else return false;
            }
            return true;
        }

        public double SelectedWriteSpeed
        {
            get { return this.m_fSelectedWriteSpeed; }
            set
            {
                this.m_fSelectedWriteSpeed = value;
                this.OnPropertyChanged("SelectedWriteSpeed");
            }
        }

        /// <summary>
        /// Raises a change for WriteSpeeds only when a drive is selected and holds a disc, so views
        /// bound to it re-read the speeds.
        /// </summary>
        public void CheckForDisc()
        {
            if ((m_selectedDrive != null) && (m_selectedDrive.HasDisc))
                this.OnPropertyChanged("WriteSpeeds");
        }

        public String SaveToTargetNativePath
        {
            get { return this.m_sSaveToTargetNativePath; }
            set 
            { 
                this.m_sSaveToTargetNativePath = value;
                // A trailing backslash is appended when missing, e.g. "D:\Out" becomes "D:\Out\";
                // the value must not be null, since EndsWith is called on it.
                if (m_sSaveToTargetNativePath.EndsWith("\\") == false) m_sSaveToTargetNativePath += "\\";
                this.OnPropertyChanged("SaveToTargetNativePath");
            }
        }

        public bool IsSaveToTargetChecked
        {
            get { return this.m_bSaveToTarget; }
            set 
            { 
                this.m_bSaveToTarget = value;
                this.OnPropertyChanged("IsSaveToTargetChecked"); 
            }
        }

        /// <summary>
        /// Every set raises four notifications, with no equality check, so the speed and disc
        /// bindings follow the drive.
        /// </summary>
        public CustomDrive SelectedDrive
        {
            get { return this.m_selectedDrive; }
            set
            {
                this.m_selectedDrive = value;
                this.OnPropertyChanged("SelectedDrive");
                this.OnPropertyChanged("WriteSpeeds");
                this.OnPropertyChanged("SelectedWriteSpeed");
                this.OnPropertyChanged("SelectedDriveHasDisc");
            }
        }

        public ObservableCollection<CustomDrive> Drives
        {
            get { return m_aDrives; }
            set
            {
                m_aDrives = value;
                OnPropertyChanged("Drives");
            }
        }

        public string DiscTitle
        {
            get { return m_sDiscTitle; }
            set
            {
                m_sDiscTitle = value;
                OnPropertyChanged("DiscTitle");
            }
        }
        public string DiscTitleMenu
        {
            get { return m_sDiscTitleMenu; }
            set
            {
                m_sDiscTitleMenu = value;
                OnPropertyChanged("DiscTitleMenu");
            }
        }
        /// <summary>
        /// This setter and the two below raise no change notification, so bound views do not see
        /// values set from code.
        /// </summary>
        public bool IsEraseDisc
        {
            get { return m_IsEraseDisc; }
            set { m_IsEraseDisc = value; }
        }
        public ThemeItem SelectedMenuTheme
        {
            get { return m_SelectedMenuTheme; }
            set { m_SelectedMenuTheme = value; }
        }
        public bool IsNoneThemeChecked
        {
            get { return m_IsNoneThemeChecked; }
            set { m_IsNoneThemeChecked = value; }
        }
    }
}
