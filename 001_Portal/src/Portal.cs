using System;
using System.Runtime.InteropServices;

namespace Portal
{
	/// <summary>
    /// C# wrapper around a portal.dll portal instance
	/// </summary>
    public partial class Portal : Peru.BaseObject
	{
        [DllImport("portal.dll", EntryPoint = "PORTAL_PortalGetName", ExactSpelling = true, CallingConvention=CallingConvention.StdCall)]
        private static extern IntPtr PORTAL_PortalGetName(IntPtr instance);

		[DllImport("portal.dll", EntryPoint = "PORTAL_PortalClearCache", ExactSpelling = true, CallingConvention=CallingConvention.StdCall)]
        private static extern int PORTAL_PortalClearCache(IntPtr instance);

        [DllImport("portal.dll", EntryPoint = "PORTAL_PortalSetParam", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern int PORTAL_PortalSetParam(IntPtr instance, int nName, [MarshalAs(UnmanagedType.LPWStr)] string sValue);

        [DllImport("portal.dll", EntryPoint = "PORTAL_PortalGetParam", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr PORTAL_PortalGetParam(IntPtr instance, int nName, [MarshalAs(UnmanagedType.LPWStr)] string sValue);

        [DllImport("portal.dll", EntryPoint = "PORTAL_PortalLogin", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern int PORTAL_PortalLogin(IntPtr instance, IntPtr pParentWindow);

		[DllImport("portal.dll", EntryPoint = "PORTAL_PortalCreateFileSystem", ExactSpelling = true, CallingConvention=CallingConvention.StdCall)]
		private static extern IntPtr PORTAL_PortalCreateFileSystem(IntPtr instance);

		[DllImport("portal.dll", EntryPoint = "PORTAL_PortalGetURI", ExactSpelling = true, CallingConvention=CallingConvention.StdCall)]
		private static extern IntPtr PORTAL_PortalGetURI(IntPtr instance);

		[DllImport("portal.dll", EntryPoint = "PORTAL_PortalSetCallback", ExactSpelling = true, CallingConvention=CallingConvention.StdCall)]
		private static extern int PORTAL_PortalSetCallback(IntPtr instance, Types.PORTAL_CallbackFunc callback, IntPtr pUserData);


		/// Event fired when action needs to be performed or
		/// data need be stored.
		public event EventHandler<Types.PortalCallbackEventArgs> Callback;

		private IntPtr thisComFunctionPointer;
		
		/// <summary>
		/// The COM IUnknown pointer is the user data handed back on every native callback. It keeps
		/// a reference to this object until Dispose releases it, so a Portal that is never disposed
		/// is never collected.
		/// </summary>
		public Portal(IntPtr _Instance) : base (_Instance)
		{
			// make this object a COM object suitable for COM calbacks
			thisComFunctionPointer = Marshal.GetIUnknownForObject(this);
			// A single static delegate serves every instance; the user data pointer is what
			// selects the target Portal.
			PORTAL_PortalSetCallback(_Instance, m_PORTAL_Callback, thisComFunctionPointer);
			// do not RELEASE right now!!!
		}
		
		/// <summary>
		/// Unregisters first so that no callback can arrive after the IUnknown is released.
		/// Reversing these two steps would let the native side call back through a freed reference.
		/// The IUnknown is released once; a second Dispose, as after Logout, leaves it alone.
		/// </summary>
		public override void Dispose()
		{
			// remove a callback function
			PORTAL_PortalSetCallback(Instance, null, System.IntPtr.Zero);
			// release a COM object through which callback references this object
			if (thisComFunctionPointer != IntPtr.Zero)
			{
				Marshal.Release(thisComFunctionPointer);
				thisComFunctionPointer = IntPtr.Zero;
			}
			base.Dispose();
		}
		
		#region Public interface

		public string Name
        {
            get
            {
                return Utils.getStringFromIntPtr(PORTAL_PortalGetName(instance));
            }
        }
		
		public Peru.Uri URI
		{
			get
			{
				return new Peru.Uri(Utils.getStringFromIntPtr(PORTAL_PortalGetURI(instance)));
			}
		}

		public void ClearCache()
        {
            PORTAL_PortalClearCache(instance);
        }

        /// <summary>
        /// Use this func to set up the portal.
        /// </summary>
        public bool SetParam(Types.Param name, string value)
        {
            // The enum is passed as its int value, so Types.Param values must match the native
            // parameter numbering.
            return PORTAL_PortalSetParam(Instance, (int)name, value) == Types.PORTAL_TRUE;
        }

        /// <summary>
        /// Use this func to get portal's parameters.
        /// </summary>
        public string GetParam(Types.Param name, string defaultValue)
        {
            // defaultValue goes to the native side, which decides what to return when the
            // parameter is unset.
            return Utils.getStringFromIntPtr(PORTAL_PortalGetParam(Instance, (int)name, defaultValue));
        }
		
       	public bool Login(IntPtr parentWindow)
        {
            return PORTAL_PortalLogin(Instance, parentWindow) == Types.PORTAL_TRUE;
        }

		/// <summary>
        /// Very important function. Use this function to create cache 
        /// and retrieve files from it.
		/// NOTE: The caller should reference the FileSystem.
        /// </summary>
        public Peru.FileSystem CreateFileSystem()
        {
			// Built from the portal handle; the portal must stay alive while the FileSystem is in
			// use.
			return new Peru.FileSystem(Instance);
        }
		#endregion Public interface
		
		
		#region Callback related
		
		/// <summary>
		/// C# code that will be called on callback from the dll.
		/// </summary>
		private int PORTAL_Callback(IntPtr pData)
		{
			// With no subscriber the callback returns 0, the same value as a handler that sets
			// Result to true.
			if (Callback != null)
			{
				Types.PortalCallbackEventArgs e = new Types.PortalCallbackEventArgs(new CallbackData (pData));
                Callback(this, e);
                
                // The result is inverted for native code: Result true maps to 0 and false maps to
                // 1.
                if	(e.Result)
                	return 0;
                else
                	return 1;
			}
			
			return 0;
		}
		
		/// <summary>
		/// This method is called from the native code. It passes it to
		/// the proper instance.
		/// </summary>
		public static int PORTAL_CallbackStatic(IntPtr pUserData, IntPtr pData)
		{
			// Recovers the Portal from the IUnknown pointer registered in the constructor. It
			// throws if the pointer does not wrap a Portal.
			Portal pObj = (Portal)Marshal.GetObjectForIUnknown(pUserData);
			return pObj.PORTAL_Callback(pData);
		}
		
		/// <summary>
		/// Held in a static field so the delegate handed to native code is never garbage collected
		/// while a callback is registered.
		/// </summary>
		protected static Types.PORTAL_CallbackFunc m_PORTAL_Callback = 
			new Types.PORTAL_CallbackFunc((userData, pData) => PORTAL_CallbackStatic(userData, pData));

		#endregion Callback related
	}
}
