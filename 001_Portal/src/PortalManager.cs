/*
 * Static entry point to portal.dll: it initialises the library, counts and creates portals, sets
 * the UI language and exposes the library's last error. The static constructor runs PORTAL_Init
 * once, before the first use of any static member, so no create call can reach an uninitialised
 * library. Every create path funnels its native handle through createExplicitPortal. That method
 * returns null on a zero handle; otherwise it asks the library which service the handle belongs to
 * and wraps it in the matching Portal subclass.
 */
using System;
using System.Runtime.InteropServices;


namespace Portal
{
	public class PortalManager
	{
		
		static PortalManager()
		{
			PORTAL_Init();
		}

		~PortalManager()
		{
		}
		
		#region PInvoke
		[DllImport("portal.dll", CallingConvention=CallingConvention.StdCall)]
		static extern int PORTAL_Init();

		[DllImport("portal.dll", CallingConvention=CallingConvention.StdCall)]
		static extern int PORTAL_GetPortalCount();

		[DllImport("portal.dll", CallingConvention=CallingConvention.StdCall)]
		static extern IntPtr PORTAL_CreatePortalByName([MarshalAs(UnmanagedType.LPWStr)] string sName);

		[DllImport("portal.dll", CallingConvention=CallingConvention.StdCall)]
		static extern IntPtr PORTAL_CreatePortal(int nIndex);

		[DllImport("portal.dll", CallingConvention=CallingConvention.StdCall)]
		static extern IntPtr PORTAL_CreatePortalByURI([MarshalAs(UnmanagedType.LPWStr)] string sUri);

		[DllImport("portal.dll", CallingConvention=CallingConvention.StdCall)]
		static extern int PORTAL_SetLanguagePath([MarshalAs(UnmanagedType.LPWStr)] string sUri);

		[DllImport("portal.dll", CallingConvention=CallingConvention.StdCall)]
		static extern int PORTAL_SetLanguage([MarshalAs(UnmanagedType.LPWStr)] string sLanguageID);

		[DllImport("portal.dll", CallingConvention=CallingConvention.StdCall)]
		static extern int PORTAL_GetLastErrorCode();

		[DllImport("portal.dll", CallingConvention=CallingConvention.StdCall)]
		static extern IntPtr PORTAL_GetLastErrorMessage();

		[DllImport("portal.dll", CallingConvention=CallingConvention.StdCall)]
		static extern IntPtr PORTAL_GetLastErrorType();

		// Explicit type checks

		[DllImport("portal.dll", CallingConvention = CallingConvention.StdCall)]
		static extern int PORTAL_FreeDB_isFreeDBPortal(IntPtr instance);

		[DllImport("portal.dll", CallingConvention = CallingConvention.StdCall)]
		static extern int PORTAL_Discogs_isDiscogsPortal(IntPtr instance);

		[DllImport("portal.dll", CallingConvention = CallingConvention.StdCall)]
		static extern int PORTAL_Facebook_isFacebookPortal(IntPtr instance);
		/// <summary>
		/// Each attribute here applies to the extern declared after the blank line, so every import
		/// still pairs with its own function.
		/// </summary>
		[DllImport("portal.dll", CallingConvention = CallingConvention.StdCall)]

		static extern int PORTAL_Picasa_isPicasaPortal(IntPtr instance);
		[DllImport("portal.dll", CallingConvention = CallingConvention.StdCall)]

		static extern int PORTAL_AshFormPost_isAshFormPostPortal(IntPtr instance);
		[DllImport("portal.dll", CallingConvention = CallingConvention.StdCall)]

		static extern int PORTAL_Youtube_isYoutubePostPortal(IntPtr instance);
		[DllImport("portal.dll", CallingConvention = CallingConvention.StdCall)]

		static extern int PORTAL_Dailymotion_isDailymotionPortal(IntPtr instance);
		#endregion PInvoke


		/// <summary>
		/// The checks run in a fixed order and the first match wins, so a handle reporting more
		/// than one type gets the earliest wrapper. For example, a handle that answers true to both
		/// FreeDB and Discogs becomes FreeDB. A handle matching none falls back to a plain Portal.
		/// </summary>
		private static Portal createExplicitPortal(IntPtr instance)
		{
			// A failed create gives a zero handle; the last error tells why.
			if (instance == IntPtr.Zero)
				return null;
			if (PORTAL_FreeDB_isFreeDBPortal(instance) == Types.PORTAL_TRUE)
				return new global::Portal.FreeDB.FreeDB(instance);
			if (PORTAL_Discogs_isDiscogsPortal(instance) == Types.PORTAL_TRUE)
				return new global::Portal.Discogs.Discogs(instance);
			if (PORTAL_Facebook_isFacebookPortal(instance) == Types.PORTAL_TRUE)
				return new global::Portal.Facebook.Facebook(instance);
			if (PORTAL_Picasa_isPicasaPortal(instance) == Types.PORTAL_TRUE)
				return new global::Portal.Picasa.Picasa(instance);
			// The AshFormPost check maps to the Ellavo wrapper.
			if (PORTAL_AshFormPost_isAshFormPostPortal(instance) == Types.PORTAL_TRUE)
				return new global::Portal.Ellavo.Ellavo(instance);
			if (PORTAL_Youtube_isYoutubePostPortal(instance) == Types.PORTAL_TRUE)
			    return new global::Portal.Youtube.Youtube(instance);
			if (PORTAL_Dailymotion_isDailymotionPortal(instance) == Types.PORTAL_TRUE)
			    return new global::Portal.Dailymotion.Dailymotion(instance);
			
			// fallback
			return new Portal(instance);

		}
		
		public static int Count
		{
			get
			{
				return PORTAL_GetPortalCount();
			}
		}
		
		/// <summary>
		/// Null when the native create fails.
		/// </summary>
		public static Portal CreatePortal(int index)
		{
			// The index is passed unchecked; whatever handle comes back, zero included, goes
			// through createExplicitPortal.
			return createExplicitPortal(
				PORTAL_CreatePortal(index));
		}
		
		public static Portal CreatePortalByURI(string uri)
		{
			return createExplicitPortal(
				PORTAL_CreatePortalByURI(uri));
		}

		public static Portal CreatePortalByName(string name)
		{
			return createExplicitPortal(
				PORTAL_CreatePortalByName(name));
		}

		/// <summary>
		/// Both language setters report success only when the native result equals
		/// Types.PORTAL_TRUE.
		/// </summary>
		public static bool SetLanguagePath(string uri)
		{
			return (PORTAL_SetLanguagePath(uri) == Types.PORTAL_TRUE);
		}

		public static bool SetLanguage(string languageId)
		{
			return (PORTAL_SetLanguage(languageId) == Types.PORTAL_TRUE);
		}

		public static Types.ERROR_TYPE LastErrorCode
		{
			get
			{
				// The raw int is cast to the enum, so a code with no named member still comes
				// through as its number.
				return (Types.ERROR_TYPE) PORTAL_GetLastErrorCode();
			}
		}

		/// <summary>
		/// Pair this with LastErrorCode after a create returns null.
		/// </summary>
		public static string LastErrorMessage
		{
			get
			{
				return Utils.getStringFromIntPtr(PORTAL_GetLastErrorMessage());
			}
		}

		public static string LastErrorType
		{
			get
			{
				return Utils.getStringFromIntPtr(PORTAL_GetLastErrorType());
			}
		}
	}
}
