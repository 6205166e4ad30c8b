namespace MovieShrinkBurn
{
    /// <summary>
    /// Product and version information of the application.
    /// </summary>
    public static class Codeman
    {
        /// <summary>
        /// Starts at Stable, the highest value of VersionStates.
        /// </summary>
        public static Codeman.VersionStates VersionState = Codeman.VersionStates.Stable;
        public static string ProductNumber = "0637";
        public static string ObjectName = "MovieShrinkBurn";
        public static string ModuleName = "MovieShrinkBurn";
        /// <summary>
        /// Each long form is the short form plus a fourth component and ProductNumber in
        /// parentheses, so a change to one must be made to the others by hand.
        /// </summary>
        public static string VersionShort = "4.0.2";
        public static string VersionLong = "4.0.2.4 (0637)";
        public static string UpdateVersionShort = "4.0.2";
        public static string DisplayVersionShort = "4.0.2";
        public static string DisplayVersionLong = "4.0.2.4 (0637)";
        /// <summary>
        /// Same text as WindowsRegistryKeyNoSoftware with a Software prefix; the two are separate
        /// literals and must be kept in step. The doubled backslashes are C# escapes, so the stored
        /// path has single separators.
        /// </summary>
        public static string WindowsRegistryKey = "Software\\Pelmerel\\Pelmerel Movie Shrink & Burn 4";
        public static string WindowsRegistryKeyNoSoftware = "Pelmerel\\Pelmerel Movie Shrink & Burn 4";
        public static string ApplicationName = "Pelmerel Movie Shrink & Burn 4";
        /// <summary>
        /// ApplicationName with its spaces removed.
        /// </summary>
        public static string ApplicationNameNoSpace = "PelmerelMovieShrink&Burn4";
        public static string ApplicationCompany = "Pelmerel";
        public static string ApplicationCopyright = "Copyright (C) 2008-2014 Pelmerel Technology GmbH Co. KG";

        /// <summary>
        /// Feature keys of the application.
        /// </summary>
        public static class Features
        {
            /// <summary>
            /// Keys form a dotted hierarchy: each child key is its parent key plus a dot and one
            /// more segment, so Disc.DVD and Disc.BD both start with the Disc key.
            /// </summary>
            public static string MOVIESHRINKBURN_PROJECTS_DISC = "MovieShrinkBurn.Projects.Disc";
            public static string MOVIESHRINKBURN_PROJECTS_DISC_DVD = "MovieShrinkBurn.Projects.Disc.DVD";
            public static string MOVIESHRINKBURN_PROJECTS_DISC_BD = "MovieShrinkBurn.Projects.Disc.BD";
            public static string MOVIESHRINKBURN_PROJECTS_DEVICE = "MovieShrinkBurn.Projects.Device";
            public static string MOVIESHRINKBURN_PROJECTS_DEVICE_APPLE = "MovieShrinkBurn.Projects.Device.Apple";
            public static string MOVIESHRINKBURN_PROJECTS_DEVICE_SONY = "MovieShrinkBurn.Projects.Device.Sony";
            public static string MOVIESHRINKBURN_PROJECTS_DEVICE_ANDROID = "MovieShrinkBurn.Projects.Device.Android";
            public static string MOVIESHRINKBURN_PROJECTS_DEVICE_MICROSOFT = "MovieShrinkBurn.Projects.Device.Microsoft";
            public static string MOVIESHRINKBURN_PROJECTS_UPLOAD = "MovieShrinkBurn.Projects.Upload";
            public static string MOVIESHRINKBURN_PROJECTS_UPLOAD_YOUTUBE = "MovieShrinkBurn.Projects.Upload.YouTube";
            public static string MOVIESHRINKBURN_PROJECTS_UPLOAD_DAILYMOTION = "MovieShrinkBurn.Projects.Upload.Dailymotion";
            public static string MOVIESHRINKBURN_PROJECTS_UPLOAD_FACEBOOK = "MovieShrinkBurn.Projects.Upload.Facebook";
            public static string MOVIESHRINKBURN_PROJECTS_UPLOAD_VIMEO = "MovieShrinkBurn.Projects.Upload.Vimeo";
            public static string MOVIESHRINKBURN_PROJECTS_UPLOAD_MYVIDEO = "MovieShrinkBurn.Projects.Upload.MyVideo";
            public static string MOVIESHRINKBURN_PROJECTS_CONVERT = "MovieShrinkBurn.Projects.Convert";
            public static string MOVIESHRINKBURN_PROJECTS_CONVERT_AVI = "MovieShrinkBurn.Projects.Convert.AVI";
            public static string MOVIESHRINKBURN_PROJECTS_CONVERT_WMV = "MovieShrinkBurn.Projects.Convert.WMV";
            public static string MOVIESHRINKBURN_PROJECTS_CONVERT_MPG = "MovieShrinkBurn.Projects.Convert.MPG";
            public static string MOVIESHRINKBURN_PROJECTS_CONVERT_MP4 = "MovieShrinkBurn.Projects.Convert.MP4";
            public static string MOVIESHRINKBURN_PROJECTS_CONVERT_MKV = "MovieShrinkBurn.Projects.Convert.MKV";
        }

        /// <summary>
        /// Release states of a version.
        /// </summary>
        public enum VersionStates
        {
            /// <summary>
            /// Values rise in steps of one from Unstable at 0 to Stable at 6, so two states can be
            /// compared as integers.
            /// </summary>
            Unstable = 0,
            Alpha = 1,
            Beta = 2,
            RC1 = 3,
            RC2 = 4,
            RC3 = 5,
            Stable = 6,
        }
    }
}
