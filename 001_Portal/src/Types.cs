/*
 * Gathers the shared constants and types for the native boundary: integer truth values, callback
 * event arguments, the native callback delegate, error codes and parameter keys.
 */
using System;
using System.Runtime.InteropServices;

namespace Portal
{
    public class Types
    {
        public Types()
        {

        }

        /// <summary>
        /// Native calls report booleans as these integers, and the wrappers compare against
        /// PORTAL_TRUE, so any other value counts as false.
        /// </summary>
        public static int PORTAL_FALSE = 0;
        public static int PORTAL_TRUE = 1;

        public class PortalCallbackEventArgs : EventArgs
        {
            public PortalCallbackEventArgs(CallbackData _data)
            {
                this.Data = _data;
                // Result starts as true, so a handler that never sets it leaves it true.
                this.Result = true;
            }

            public bool Result { get; set; }
            public CallbackData Data { get; set; }
        };

        public enum ERROR_TYPE
        {
            PORTAL_NOERROR = 0,
            INTERNAL = 1,
            CREATING_PORTAL = 2,
            LOGIN_FAILED = 3,
            OAUTH_DEVELOPERKEY_MISSING = 4,
            OAUTH_CALLBACK_URL_MISSING = 5,
            OAUTH_REQUEST_FAILED = 6,
            OAUTH_AUTHORIZE_FAILED = 7,
            REQUEST_FAILED = 8 
        }

        [UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.StdCall)]
        public delegate int PORTAL_CallbackFunc(IntPtr pUserData, IntPtr pData);

        /// <summary>
        /// Keys go to the native side as plain integers, grouped by kind in ranges starting at 0,
        /// 10, 100, 1000 and 10000; any new key must carry the native number.
        /// </summary>
        public enum Param
        {
            ParamLoginUsername = 0,
            ParamLoginPassword = 1,
            ParamLoginHostURI = 2,

            ParamAppName = 10,
            ParamAppVersion = 11,
            ParamAppKey = 12,

            ParamOAuthClientID = 100,
            ParamOAuthClientSecret = 101,
            ParamOAuthParamCallbackURL = 102,
            ParamOAuthParamScope = 103,

            ParamProductKey = 1000,

            ParamFeatureFileSystemConnect = 10000,
        }
    }
}
