/*
 * Exposes video-specific stream properties: width, height, and the display aspect ratio as a
 * separate numerator and denominator. Each is read by a native call on the handle inherited from
 * Stream. MediaFile.GetVideoStream creates instances.
 */
using System;
using System.Runtime.InteropServices;
using AmfConstants = Amf2_Mediainfo.Interop.Constants;

namespace Amf2_Mediainfo.Interop
{
    public class VideoStream : Stream
    {
        #region dll imports
        [DllImport(AmfConstants.DllName, CallingConvention = CallingConvention.StdCall)]
	    static extern int amf2_mediainfo_videostream_getWidth(IntPtr pInstance);

	    [DllImport(AmfConstants.DllName, CallingConvention = CallingConvention.StdCall)]
	    static extern int amf2_mediainfo_videostream_getHeight(IntPtr pInstance);

	    [DllImport(AmfConstants.DllName, CallingConvention = CallingConvention.StdCall)]
	    static extern double amf2_mediainfo_videostream_getDisplayAspectNum(IntPtr pInstance);

	    [DllImport(AmfConstants.DllName, CallingConvention = CallingConvention.StdCall)]
	    static extern double amf2_mediainfo_videostream_getDisplayAspectDen(IntPtr pInstance);
        #endregion
        /// <summary>
        /// Internal, so code outside this assembly can get a VideoStream only through MediaFile.
        /// </summary>
        internal VideoStream(IntPtr _instance)
            : base(_instance)
        {
           
        }
        public int Width
        {
            get
            {
                return amf2_mediainfo_videostream_getWidth(this.Instance);
            }
        }
        public int Height
        {
            get
            {
                return amf2_mediainfo_videostream_getHeight(this.Instance);
            }
        }
        /// <summary>
        /// The numerator and denominator come back separately, and the caller forms the ratio. For
        /// example, 16 and 9 give 16 / 9 ≈ 1.78. A zero denominator gives infinity or NaN in double
        /// division.
        /// </summary>
        public double DisplayAspectNum
        {
            get
            {
                return amf2_mediainfo_videostream_getDisplayAspectNum(this.Instance);
            }
        }
        public double DisplayAspectDen
        {
            get
            {
                return amf2_mediainfo_videostream_getDisplayAspectDen(this.Instance);
            }
        }
    }
}
