/*
 * Exposes audio-specific properties of one stream by passing the handle inherited from Stream to
 * native exports. MediaFile.GetAudioStream creates instances around the handle that the native
 * lookup returns. Each property read makes a fresh native call, and nothing is cached on the
 * managed side.
 */
using System;
using System.Runtime.InteropServices;
using AmfConstants = Amf2_Mediainfo.Interop.Constants;

namespace Amf2_Mediainfo.Interop
{
    public class AudioStream : Stream
    {
        #region dll imports
     
	    [DllImport(AmfConstants.DllName, CallingConvention = CallingConvention.StdCall)]
	    static extern int amf2_mediainfo_audiostream_getSampleRate(IntPtr pInstance);

	    [DllImport(AmfConstants.DllName, CallingConvention = CallingConvention.StdCall)]
	    static extern int amf2_mediainfo_audiostream_getChannelCount(IntPtr pInstance);

	    [DllImport(AmfConstants.DllName, CallingConvention = CallingConvention.StdCall)]
	    static extern int amf2_mediainfo_audiostream_getBytesPerSample(IntPtr pInstance);

        #endregion
        /// <summary>
        /// Internal, so code outside this assembly can get an AudioStream only through MediaFile.
        /// </summary>
        internal AudioStream(IntPtr _instance)
            : base(_instance)
        {
           
        }
        public int SampleRate
        {
            get
            {
                return amf2_mediainfo_audiostream_getSampleRate(this.Instance);
            }
        }
        public int ChannelCount
        {
            get
            {
                return amf2_mediainfo_audiostream_getChannelCount(this.Instance);
            }
        }
        public int BytesPerSample
        {
            get
            {
                return amf2_mediainfo_audiostream_getBytesPerSample(this.Instance);
            }
        }
    }
}
