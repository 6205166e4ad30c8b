// Stand-in for the maker's online services (Ash_Inet, not available here): no network, not the full version; the menus list
// the items that the program handles (Help: problem report; Other: buy now, licence; Settings: none).
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Ash_Inet
{
    public static class Ash_Inet2
    {
        public enum AinetMenuType
        {
            AinetMenuSettings,
            AinetMenuHelp,
            AinetMenuOther
        }

        /// 0 marks a separator in a menu.
        public enum AinetMenuID
        {
            MI_Separator = 0,
            MI_CrashReport,
            MI_BuyNow,
            MI_LicenseWindow
        }

        public enum AinetResult
        {
            AIR_Done = 0,
            AIR_QuitProgram
        }

        private static readonly List<string> s_ProblemReportFiles = new List<string>();
        private static string s_ProductLang;

        public static void ainet_SetProductLang(string langId)
        {
            s_ProductLang = langId;
        }

        public static void ainet_ProblemReportClearFiles()
        {
            lock (s_ProblemReportFiles)
                s_ProblemReportFiles.Clear();
        }

        public static void ainet_ProblemReportAddFile(string file)
        {
            lock (s_ProblemReportFiles)
                s_ProblemReportFiles.Add(file);
        }

        /// There is no report service here: the collected files stay where they are.
        public static void ainet_ProblemReportSend(IntPtr hwnd)
        {
        }

        /// 1 for the full (paid) version; this stand-in answers 0, the trial.
        public static int ainet_RegistrationManagerIsFullVersion()
        {
            return 0;
        }

        private static AinetMenuID[] MenuItems(AinetMenuType type)
        {
            switch (type)
            {
                case AinetMenuType.AinetMenuHelp: return new[] { AinetMenuID.MI_CrashReport };
                case AinetMenuType.AinetMenuOther: return new[] { AinetMenuID.MI_BuyNow, AinetMenuID.MI_LicenseWindow };
                default: return new AinetMenuID[0];
            }
        }

        public static int ainet_GetMenuItemsCount(AinetMenuType type)
        {
            return MenuItems(type).Length;
        }

        public static AinetMenuID ainet_GetMenuItemsID(AinetMenuType type, int index)
        {
            return MenuItems(type)[index];
        }

        /// The caller frees the text with ainet_FreeWideString.
        public static IntPtr ainet_GetMenuItemsText(AinetMenuType type, int index)
        {
            return Marshal.StringToCoTaskMemUni(AshInetManager.MenuItemsGetText(ainet_GetMenuItemsID(type, index)));
        }

        /// No icons here: an empty string, which the caller frees with ainet_FreeWideString.
        public static IntPtr ainet_GetMenuItemsImagePNG(AinetMenuType type, int index)
        {
            return Marshal.StringToCoTaskMemUni("");
        }

        public static void ainet_FreeWideString(IntPtr text)
        {
            Marshal.FreeCoTaskMem(text);
        }

        /// No menu item has an action here.
        public static AinetResult ainet_ProcessMenuItem(IntPtr hwnd, int menuId)
        {
            return AinetResult.AIR_Done;
        }
    }

    public static class AshInetManager
    {
        /// There is no shop or web site here: nothing is opened.
        public static void OpenWebTargetInBrowser2(string target, string posParam)
        {
        }

        public static string MenuItemsGetText(Ash_Inet2.AinetMenuID id)
        {
            switch (id)
            {
                case Ash_Inet2.AinetMenuID.MI_CrashReport: return "Send problem report...";
                case Ash_Inet2.AinetMenuID.MI_BuyNow: return "Buy full version";
                case Ash_Inet2.AinetMenuID.MI_LicenseWindow: return "License...";
                default: return "";
            }
        }

        /// Analytics record nothing.
        public static void AnalyticsManagerStartFeature(string featureKey)
        {
        }
    }
}
