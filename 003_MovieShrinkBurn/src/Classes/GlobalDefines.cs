/*
 * Collects static string settings for the program: OAuth parameters for the two upload portals,
 * names of stored values and help identifiers. It also has a helper that turns a main-menu command
 * into a translation object bound to a WPF target and property. The upload code reads the OAuth
 * fields when it configures a portal before login, and the menu code can call the helper once per
 * command.
 */
using System;

using Ash_Lang2.Interop;

using LangID2.Interop;

using Peru;

namespace MovieShrinkBurn.Classes
{
    class GlobalDefines
    {
        /// <summary>
        /// Each portal's scope, client id, secret and callback fields are passed together to
        /// SetParam in ProgressUploadItem, one group per portal, before its Login call.
        /// </summary>
        public static readonly string DAILYMOTION_CALLBACK_URI = "http://oauth.example/success.php";
        public static readonly string DAILYMOTION_CLIENT_ID = "YOUR_DAILYMOTION_CLIENT_ID";
        public static readonly string DAILYMOTION_CLIENT_SECRET = "YOUR_DAILYMOTION_CLIENT_SECRET";
        public static readonly string DAILYMOTION_OAUTH_SCOPE = "read+write";
        public static readonly string YOUTUBE_OAUTH_SCOPE = "https://www.googleapis.com/auth/youtube.upload";
        public static readonly string YOUTUBE_CALLBACK_URI = "http://oauth.example/success.php";
        public static readonly string YOUTUBE_CLIENT_ID = "YOUR_YOUTUBE_CLIENT_ID";
        public static readonly string YOUTUBE_CLIENT_SECRET = "YOUR_YOUTUBE_CLIENT_SECRET";

        public static readonly UInt32 ainetprefix = 0x00010000;

        #region #  registry keys

        public static readonly string REG_CURRENT_LANGUAGE = "langID";
        public static readonly string HelpIDContents = "msb_help_contents";
        public static readonly string HelpIDMainPage = "msb_help_main_page";
        public static readonly string HelpIDContentPage = "msb_help_content_page";
        public static readonly string HelpIDDriveSelectionPage = "msb_help_drive_selection_page";
        public static readonly string HelpIDFormatPage = "msb_help_format_page";
        public static readonly string HelpIDProgressPage = "msb_help_progress_page";
        public static readonly string HelpIDResultPage = "msb_help_result_page";
        public static readonly string HelpIDTargetFolderPage = "msb_help_target_folder_page";
        public static readonly string HelpIDMenuThemePage = "msb_help_menu_theme_page";

        public static readonly string REG_LAST_ADD_FOLDER = "lastAddFolder";
        public static readonly string REG_LAST_TARGET_FOLDER = "lastTargetFolder";
        public static readonly string REG_LASTMENUTHEMEN_TEXTID = "lastMenuThemeTextID";
        public static readonly string REG_LASTMENUTHEMEN_TEXTORIGINAL = "lastMenuThemeTextOriginal";
        public static readonly string REG_LASTMENUTHEMEN_NONETHEME = "lastMenuThemeNoneTheme";
        public static readonly string REG_LAST_PLAYER_VOLUME = "lastPlayerVolume";
        #endregion


        /// <summary>
        /// Each handled command maps to a fixed translation key and an English default text. These
        /// are passed with the target object and dependency property to Lang._to, and its result is
        /// returned unchanged.
        /// </summary>
        public static TranslationObject GetMenuTranslationObject(MainCommands command, System.Windows.DependencyObject target, System.Windows.DependencyProperty property)
        {
            switch (command)
            {
                case MainCommands.settings:
                    return Lang._to("MovieShrinkBurn.MainWindow.MenuSettings.Settings", "General options...", target, property);

                case MainCommands.exitprogram:
                    return Lang._to("MovieShrinkBurn.MainWindow.MenuFile.ExitProgram", "Exit", target, property);

                case MainCommands.language:
                    return Lang._to("MovieShrinkBurn.MainWindow.MenuSettings.Language", "Language...", target, property);

                case MainCommands.helpabout:
                    return Lang._to("MovieShrinkBurn.MainWindow.MenuHelp.About", "About...", target, property);

                // A command without a case does not throw; it gets a TranslationObject with the
                // key "no key" and a text of four asterisks, a space and the enum name, so an
                // unmapped menu entry stays visible.
                default:
                    return new TranslationObject("no key", "**** " + command.ToString(), target, property);
            }
        }
    }
}
