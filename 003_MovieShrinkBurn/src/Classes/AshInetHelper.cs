/*
 * Builds WPF menu entries for the Ash_Inet library and for the application's own commands, and
 * routes their clicks. For library menus, the native side supplies the count, ID, text and icon
 * path of each entry, and each native string is copied and then freed. The ID is stored in the
 * item's Tag, and the shared click handler passes it to ExecuteAshInetMenuID, which ends in
 * ainet_ProcessMenuItem. Application items carry a MainCommands value in their Tag, which
 * MenuControl_Click forwards to the main window.
 */
using System;

using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Ash_Inet;
using static Ash_Inet.Ash_Inet2;
using Common.Logging.Classes;
using Common.Logging.Interfaces;

namespace MovieShrinkBurn.Classes
{
  public class AshInetHelper
  {
    /// <summary>
    /// Creats a menu structure from a Menu-type.
    /// </summary>
    public static void CreateAshInetMenu(ContextMenu menu, AinetMenuType type)
    {
      // The native count bounds the index i, and the same index is used to fetch the ID, the text
      // and the icon of each entry.
      int cnt = ainet_GetMenuItemsCount(type);

      for (int i = 0; i < cnt; i++)
      {
        AinetMenuID mid = ainet_GetMenuItemsID(type, i);

        // An ID of 0 marks a separator, so no text or icon is fetched for it.
        if (mid == 0)
        {
          Separator sep = new Separator();
          menu.Items.Add(sep);
        }
        else
        {
            
          IntPtr ptStr = ainet_GetMenuItemsText(type, i);
          String sText = Marshal.PtrToStringUni(ptStr); // load and copy to a new string object
          ainet_FreeWideString(ptStr);                  // CAUTION! Free pointer shortly after copying!

          // The icon path is parsed as an absolute URI; a relative or malformed path throws inside
          // the try below.
          ptStr = ainet_GetMenuItemsImagePNG(type, i);
          String sIconUri = Marshal.PtrToStringUni(ptStr); // load and copy to a new string object
          ainet_FreeWideString(ptStr);                     // CAUTION! Free pointer shortly after copying!

          MenuItem item = new MenuItem();
          item.Click += addAshInetMenuItem_OnClick;
          // The Tag keeps the menu ID so the shared click handler can cast it back to AinetMenuID.
          item.Tag = mid;
          item.Header = sText;
          try
          {
            BitmapImage bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.UriSource = new Uri(sIconUri, System.UriKind.Absolute);
            bitmap.EndInit();
            item.Icon = new Image {Source = bitmap};
          }
          catch (Exception ex)
          {
            // If the icon fails to load, the error is logged and the item is still added, just
            // without an icon.
            log.Exception(ex);
          }

          menu.Items.Add(item);
        }
      }
    }


    /// <summary>
    /// Unlike AddMenuItem, this creates a new item and adds it to the parent, but attaches no Click
    /// handler.
    /// </summary>
    public static MenuItem AddSubItem(MenuItem parent, MainCommands command)
    {
        MenuItem mi = new MenuItem();
        mi.Header = GlobalDefines.GetMenuTranslationObject(command, mi, HeaderedItemsControl.HeaderProperty);
        mi.Tag = command;

        const string resourceID = "/Resources/menu_";
        // The icon file name is built from the enum name, e.g. MainCommands.settings gives
        // "/Resources/menu_settings.png".
        string resPath = resourceID + command + ".png";
        mi.Icon = new Image { Source = utils.getImageSourceFromResourceFile(resPath, true) };
        ((Image)mi.Icon).SetValue(System.Windows.Media.RenderOptions.BitmapScalingModeProperty,
                                            System.Windows.Media.BitmapScalingMode.HighQuality);

        parent.Items.Add(mi);

        return mi;
    }


    /// <summary>
    /// Add a MenuItem to a the context menu (or the main application menu).
    /// </summary>
    public static MenuItem AddMenuItem(MenuItem currentItem, MainCommands command)
    {
        // Configures the caller's item in place, neither creating it nor adding it to a menu, and
        // wires it to MenuControl_Click.
        MenuItem mi = currentItem;
        mi.Header = GlobalDefines.GetMenuTranslationObject(command, mi, HeaderedItemsControl.HeaderProperty);
        mi.Tag = command;
        mi.Click += MenuControl_Click;
        
        const string resourceID = "/Resources/menu_";
        string resPath = resourceID + command + ".png";
        mi.Icon = new Image { Source = utils.getImageSourceFromResourceFile(resPath, true) };
        ((Image)mi.Icon).SetValue(System.Windows.Media.RenderOptions.BitmapScalingModeProperty,
                                            System.Windows.Media.BitmapScalingMode.HighQuality);

        return mi;
    }

    private static void MenuControl_Click(object sender, RoutedEventArgs e)
    {
        MenuItem mi = sender as MenuItem;
        if (mi == null) return;

        // Tag must hold a MainCommands value, as set by AddMenuItem; any other type makes this
        // cast throw.
        MainCommands mc = (MainCommands)mi.Tag;
        AppInfo.Instance.MainWindow.HandleMainCommand(mc);


    }




    /// <summary>
    /// If the MenuID is already known and the corresponding action should be executed,
    /// then this is the way to call the ashInet interface.
    /// </summary>
    public static AinetResult ExecuteAshInetMenuID(AinetMenuID menuID)
    {
      // A crash report is handled by App and then still falls through to the native call, while
      // BuyNow returns early.
      if (menuID == AinetMenuID.MI_CrashReport)
      {
        ((App)Application.Current).AddAshInetCrashReports();
      }
      else if (menuID == AinetMenuID.MI_BuyNow)
      {
        return ExecuteAshInetMenuIdBuyNow("x-pos=ai_menu");
      }
      // your custom MenuIDs could be handled here

      AinetResult r = ainet_ProcessMenuItem(AppInfo.Instance.MainWindow.AshInetInteropWindow.EnsureHandle(), (int)menuID);
      return r;
    }

    public static AinetResult ExecuteAshInetMenuIdBuyNow(string sPosParam)
    {
      // Opens the "buynow" web target with the given position parameter, then has the native side
      // show the license window.
      AshInetManager.OpenWebTargetInBrowser2("buynow", sPosParam);
      AinetResult r = ainet_ProcessMenuItem(AppInfo.Instance.MainWindow.AshInetInteropWindow.EnsureHandle(), (int)AinetMenuID.MI_LicenseWindow);
      return r;
    }





    private static void addAshInetMenuItem_OnClick(object sender, RoutedEventArgs e)
    {
      MenuItem mi = sender as MenuItem;
      AinetMenuID mid = (AinetMenuID)mi.Tag;
      AinetResult r = ExecuteAshInetMenuID(mid);
      
      // Only AIR_QuitProgram triggers a shutdown; every other result is ignored.
      if (r == AinetResult.AIR_QuitProgram)
        Application.Current.Shutdown();
    }

    private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

  }
}
