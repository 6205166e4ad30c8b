/*
 * Base class for AudioStream and VideoStream. It holds a native stream handle and reads the codec,
 * index and duration that every stream shares. The constructor is protected, so only subclasses
 * pass a handle on to Peru.BaseObject. Each property calls a native export with Instance on every
 * read.
 */
using System;
using System.Runtime.InteropServices;
using AmfConstants = Amf2_Mediainfo.Interop.Constants;

namespace Amf2_Mediainfo.Interop
{
    public class Stream : Peru.BaseObject
    {
        #region dll imports

        /// <summary>
        /// Members after CODEC_UNKNOWN take implicit sequential values: CODEC_AVC is 1 and
        /// CODEC_AMR is 14. The native return is marshalled straight into this enum, so inserting
        /// or reordering members shifts every later value.
        /// </summary>
        public enum CodecIDs
        {
            CODEC_UNKNOWN = 0,
            CODEC_AVC,
            CODEC_AAC,
            CODEC_PCM,
            CODEC_MPEG_VIDEO,
            CODEC_MPEG_AUDIO,
            CODEC_VC1,
            CODEC_WMA,
            CODEC_AC3,
            CODEC_MPEG4,
            CODEC_FLAC,
            CODEC_VORBIS,
            CODEC_AUDIO_MP3,
            CODEC_AUDIO_MP2,
            CODEC_AMR
        }
        
      
	    [DllImport(AmfConstants.DllName, CallingConvention = CallingConvention.StdCall)]
	    static extern CodecIDs amf2_mediainfo_stream_getCodecID(IntPtr pInstance);

	    [DllImport(AmfConstants.DllName, CallingConvention = CallingConvention.StdCall)]
	    static extern int amf2_mediainfo_stream_getIndex(IntPtr pInstance);

	    [DllImport(AmfConstants.DllName, CallingConvention = CallingConvention.StdCall)]
	    static extern double amf2_mediainfo_stream_getDuration(IntPtr pInstance);


        #endregion
        protected Stream(IntPtr _instance)
            : base (_instance)
        {
           
        }
        public CodecIDs CodecID
        {
            get
            {
               return amf2_mediainfo_stream_getCodecID(this.Instance);
            }
        }

        public int Index
        {
            get
            {
               return amf2_mediainfo_stream_getIndex(this.Instance);
            }
        }

        public double Duration
        {
            get
            {
               return amf2_mediainfo_stream_getDuration(this.Instance);
            }
        }
    }
}
