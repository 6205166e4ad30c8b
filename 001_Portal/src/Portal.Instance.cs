/*
 * Holds the core portal handle and the native calls that the service subclasses build on. Static
 * Initialize and Shutdown wrap library-wide native calls, and Create makes an instance by name,
 * reporting failure through its bool result and a null portal. Settings are written and read
 * through numbered Types.Param keys, with string and integer values both sent to the one native
 * SetParam entry under different managed signatures. Errors are read back as a last error code and
 * a detail text, and Logout ends the session natively and then disposes the wrapper.
 */
using System;
using System.Runtime.InteropServices;

namespace Portal
{
    public partial class Portal : Peru.BaseObject
    {
        #region Imported Methods
        #region Utils
        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "PORTAL_GetLastErrorCode", ExactSpelling = true)]
        protected static extern int PORTAL_GetLastErrorCode();

        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "PORTAL_GetLastErrorDetail", ExactSpelling = true)]
        protected static extern IntPtr PORTAL_GetLastErrorDetail();


        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "PORTAL_Initialize")]
        private static extern void PORTAL_Initialize();

        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "PORTAL_Shutdown")]
        private static extern int PORTAL_Shutdown();
        #endregion

        #region Instance

        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "PORTAL_CreateInstance")]
        private static extern IntPtr PORTAL_CreateInstance([MarshalAs(UnmanagedType.LPWStr)] string name);

        /// <summary>
        /// The string and integer setters share the native PORTAL_SetParam entry; the string form
        /// passes a UTF-16 pointer and the integer form a 32-bit value in the same argument
        /// position.
        /// </summary>
        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "PORTAL_SetParam", ExactSpelling = true)]
        protected static extern void PORTAL_SetStringParam(IntPtr instance, int param, [MarshalAs(UnmanagedType.LPWStr)] string value);

        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "PORTAL_SetParam", ExactSpelling = true)]
        protected static extern void PORTAL_SetIntParam(IntPtr instance, int param, Int32 value);

        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "PORTAL_GetParam", ExactSpelling = true)]
        protected static extern IntPtr PORTAL_GetParam(IntPtr instance, int param);

        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "PORTAL_GetIntParam", ExactSpelling = true)]
        protected static extern int PORTAL_GetIntParam(IntPtr instance, int param);

        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall, EntryPoint="PORTAL_GetBooleanParam", ExactSpelling=true)]
        protected static extern int PORTAL_GetBooleanParam(IntPtr instance, int param);

        [DllImport("portal.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "PORTAL_Logout", ExactSpelling = true)]
        protected static extern Int32 PORTAL_Logout(IntPtr instance);
        #endregion
        #endregion
        
        #region interface


        public static bool Create(ref Portal portal, string name)
        {
            IntPtr pInstance = PORTAL_CreateInstance(name);
            // A zero handle means the named instance could not be created; portal is assigned in
            // both branches, so the caller never keeps an earlier value.
            if(pInstance == IntPtr.Zero)
            {
                portal = null;
                return false;
            }

            portal = new Portal(pInstance);
            return true;
        }

        public static void Initialize()
        {
            PORTAL_Initialize();
        }

        public static void Shutdown()
        {
            PORTAL_Shutdown();
        }

        public void SetString(Types.Param param, string value)
        {
            // param is cast to its integer value, so the Types.Param numbers must match the native
            // numbering.
            PORTAL_SetStringParam(this.Instance, (int) param, value);
        }

        public void SetInt(Types.Param param, int value)
        {
            PORTAL_SetIntParam(this.Instance, (int) param, value);
        }

        public string GetString(Types.Param param)
        {
            return Utils.getStringFromIntPtr(PORTAL_GetParam(this.Instance, (int)param));
        }
        public int GetInt(Types.Param param)
        {
            return PORTAL_GetIntParam(this.Instance, (int)param);
        }

        public bool GetBoolean(Types.Param param)
        {
            // Only a native 1 (PORTAL_TRUE) yields true; 0 and any other value give false.
            return (PORTAL_GetBooleanParam(Instance, (int) param) == Types.PORTAL_TRUE);
        }

        public byte[] GetImage(Types.Param param, int[] dims)
        {
            return null;
        }
        #endregion

        public int? GetLastErrorCode()
        {
            int code = PORTAL_GetLastErrorCode();
            // 0 equals both PORTAL_FALSE and ERROR_TYPE.PORTAL_NOERROR, so no error becomes null;
            // a code of 3 (LOGIN_FAILED), for example, is returned as 3.
            if (code == Types.PORTAL_FALSE)
                return null;

            return code;
        }

        public string GetLastErrorDetail()
        {
            return Utils.getStringFromIntPtr(PORTAL_GetLastErrorDetail());
        }

        public void Logout()
        {
            // The native logout runs first and the wrapper is disposed after it, so this object
            // should not be used once Logout returns.
            PORTAL_Logout(Instance);
            this.Dispose();
        }
    }
}
