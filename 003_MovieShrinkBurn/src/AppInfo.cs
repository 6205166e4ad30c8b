/*
 * Holds application-wide state in one lazily created instance: the main window, wizard and page,
 * the encoding object, the profile and theme managers, and paths derived from the executable's
 * folder. Other classes read it through Instance. The upload progress uses CompleteDuration as its
 * denominator, and the image converter resolves files against the profile path. Most properties
 * are plain get/set pairs; the MSBObject and ThemeManager setters release the object they replace.
 */
using System;

using Common.Wizard.Interfaces;

using MovieShrinkBurn.Controls;
using MovieShrinkBurn.Classes;

using Peru;

namespace MovieShrinkBurn
{
    public class AppInfo
    {
        private static object _instanceLock = new object();
        private static AppInfo _instance = null;

        public static AppInfo Instance
        {
            get
            {
                // Every read of Instance takes the lock, so two threads asking for the first time
                // at once still share one object.
                lock (_instanceLock)
                {
                    if (_instance == null)
                    {
                        _instance = new AppInfo();
                    }

                    return _instance;
                }
            }
        }
        private AppInfo()
        {
            // Both paths are built relative to the folder holding the main executable.
            Peru.Uri mainExe = Peru.System.GetMainExecutableFile();

            // ProfileBasePath points at the profile file itself, not at a folder, so users such as
            // the image converter take its ParentFolderURI as the base for relative paths.
            m_ProfilePath = new Peru.Uri(mainExe.FolderURI, new Peru.Uri("profile/profile.xml"));
            m_ThemesPath = new Peru.Uri(mainExe.FolderURI, new Peru.Uri("menutheme/"));
        }

        private MainWindow m_MainWindow;
       
        public MainWindow MainWindow
        {
            get
            {
                return m_MainWindow;
            }
            set
            {
                m_MainWindow = value;
            }
        }
        private IWizard m_Wizard;
        
        public IWizard Wizard
        {
            get
            {
                return m_Wizard;
            }
            set
            {
                m_Wizard = value;
            }
        }

        public Common.IWizardPage MainPage
        {
            get;
            set;
        }

        public TitleContentControl MainWindowTitleControl
        {
            get;
            set;
        }
        
        private MovieShrinkBurnObject m_MSBObject;
        public MovieShrinkBurnObject MSBObject
        {
            get
            {
                return m_MSBObject;
            }
            set
            {
                // Assigning the current object again returns early, so it is not cleared while
                // still in use; any different value, null included, first clears the previous
                // object.
                if (m_MSBObject == value)
                {
                    return;
                }

                if (m_MSBObject != null)
                {
                    m_MSBObject.Clear();
                }
                m_MSBObject = value;
            }
        }

        private FormatManager m_ProfileManager;
        public FormatManager ProfileManager
        {
            get
            {
                return m_ProfileManager;
            }
            set
            {
                m_ProfileManager = value;
            }
        }

        private Peru.Uri m_ProfilePath;
        public Peru.Uri ProfileBasePath
        {
            get
            {
                return m_ProfilePath;
            }
            set
            {
                m_ProfilePath = value;
            }
        }

        private Peru.Uri m_ThemesPath;
        public Peru.Uri ThemesPath
        {
            get
            {
                return m_ThemesPath;
            }
            set
            {
                m_ThemesPath = value;
            }
        }

        private bool m_SuccessfulProgress;
        public bool SuccessfulProgress
        {
            get
            {
                return m_SuccessfulProgress;
            }
            set
            {
                m_SuccessfulProgress = value;
            }
        }
        
        /// <summary>
        /// ProgressUploadItem.CompleteProgress divides its duration-weighted progress sum by this
        /// value, so it must be set before overall progress is read.
        /// </summary>
        private double m_CompleteDuration;
        public double CompleteDuration
        {
            get
            {
                return m_CompleteDuration;
            }
            set
            {
                m_CompleteDuration = value;
            }
        }

        private ThemeManager m_ThemeManager;
        public ThemeManager ThemeManager
        {
            get
            {
                return m_ThemeManager;
            }
            set
            {
                // Same pattern as MSBObject, but the replaced manager is disposed, so an old
                // ThemeManager must not be used after a new one is assigned.
                if (m_ThemeManager == value)
                {
                    return;
                }

                if (m_ThemeManager != null)
                {
                    m_ThemeManager.Dispose();
                }
                m_ThemeManager = value;
            }
        }
    }
}
