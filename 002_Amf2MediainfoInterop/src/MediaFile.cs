/*
 * Wraps a native media-file object created from a URI and reads its format, duration, tag text and
 * stream counts through the native library. The constructor stores the native handle in the
 * inherited instance field and throws if creation returns zero. Every property then reads through
 * Instance. Text getters get native pointers that Constants.Converter turns into strings.
 * GetAudioStream and GetVideoStream wrap the stream handle returned for an index in AudioStream or
 * VideoStream.
 */
using System;
using System.Runtime.InteropServices;
using AmfConstants = Amf2_Mediainfo.Interop.Constants;

namespace Amf2_Mediainfo.Interop
{
    public class MediaFile : Peru.BaseObject
    {
        #region dll method
        /// <summary>
        /// The values are written out because the native getFormat result is marshalled straight
        /// into this enum. An integer not listed here still converts, and gives an unnamed
        /// MediaFormats value rather than MEDIAFORMAT_UNKNOWN.
        /// </summary>
        public enum MediaFormats
        {
            MEDIAFORMAT_UNKNOWN = 0,
            MEDIAFORMAT_MATROSKA = 1,
            MEDIAFORMAT_MPEG4 = 2,
            MEDIAFORMAT_MPEG_VIDEO = 3,
            MEDIAFORMAT_BDAV = 4,
            MEDIAFORMAT_WINDOWS_MEDIA = 5,
            MEDIAFORMAT_MPEG_AUDIO = 6,
            MEDIAFORMAT_FLAC = 7,
            MEDIAFORMAT_OGG = 8,
            MEDIAFORMAT_WAVE = 9,
            MEDIAFORMAT_AC3 = 10,
            MEDIAFORMAT_AIFF = 11,
            MEDIAFORMAT_AMR = 12,
            MEDIAFORMAT_AUDIO_DTS = 13
        }
        
        /// <summary>
        /// The URI string is marshalled as a null-terminated UTF-16 buffer (LPWStr). The
        /// constructor treats a zero return as failure.
        /// </summary>
        [DllImport(AmfConstants.DllName, CallingConvention = CallingConvention.StdCall)]
	    static extern IntPtr amf2_mediainfo_createMediaFile([MarshalAs(UnmanagedType.LPWStr)]string sFileURI);

	    [DllImport(AmfConstants.DllName, CallingConvention = CallingConvention.StdCall)]
	    static extern double amf2_mediainfo_mediafile_getDuration(IntPtr pInstance);

	    [DllImport(AmfConstants.DllName, CallingConvention = CallingConvention.StdCall)]
	    static extern MediaFormats amf2_mediainfo_mediafile_getFormat(IntPtr pInstance);

        [DllImport(AmfConstants.DllName, CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr amf2_mediainfo_mediafile_getAlbumName(IntPtr pInstance);

        [DllImport(AmfConstants.DllName, CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr amf2_mediainfo_mediafile_getArtistName(IntPtr pInstance);

        [DllImport(AmfConstants.DllName, CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr amf2_mediainfo_mediafile_getTrackPosition(IntPtr pInstance);

        [DllImport(AmfConstants.DllName, CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr amf2_mediainfo_mediafile_getTrackName(IntPtr pInstance);

        [DllImport(AmfConstants.DllName, CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr amf2_mediainfo_mediafile_getGenre(IntPtr pInstance);

        [DllImport(AmfConstants.DllName, CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr amf2_mediainfo_mediafile_getRecordedDate(IntPtr pInstance);

        [DllImport(AmfConstants.DllName, CallingConvention = CallingConvention.StdCall)]
        static extern IntPtr amf2_mediainfo_mediafile_getCommonFileExtension(IntPtr pInstance);

	    [DllImport(AmfConstants.DllName, CallingConvention = CallingConvention.StdCall)]
	    static extern int amf2_mediainfo_mediafile_getVideoStreamCount(IntPtr pInstance);

	    [DllImport(AmfConstants.DllName, CallingConvention = CallingConvention.StdCall)]
	    static extern int amf2_mediainfo_mediafile_getAudioStreamCount(IntPtr pInstance);

	    /// <summary>
	    /// Both take the file handle and an index and return a native stream handle, which
	    /// GetVideoStream or GetAudioStream then wrap.
	    /// </summary>
	    [DllImport(AmfConstants.DllName, CallingConvention = CallingConvention.StdCall)]
	    static extern IntPtr amf2_mediainfo_mediafile_getVideoStream(IntPtr pInstance, int nIndex);

	    [DllImport(AmfConstants.DllName, CallingConvention = CallingConvention.StdCall)]
	    static extern IntPtr amf2_mediainfo_mediafile_getAudioStream(IntPtr pInstance, int nIndex);



        #endregion
     
        /// <summary>
        /// The base gets IntPtr.Zero because the real handle exists only after the native call
        /// below. The field is assigned directly once that call returns.
        /// </summary>
        public MediaFile(Peru.Uri uri)
            : base(IntPtr.Zero)
        {
           // The native side receives uri.ToString(), so the URI's string form must be one the
           // library can open.
           this.instance = amf2_mediainfo_createMediaFile(uri.ToString());
           // Construction succeeds only when the native call returned a non-zero handle.
           if (this.instance == IntPtr.Zero)
               throw new Exception("could not create mediafile object for uri: " + uri.ToString());
        }
        public double Duration
        {
            get
            {
                return amf2_mediainfo_mediafile_getDuration(this.Instance);
            }
        }

        /// <summary>
        /// The native return is marshalled directly as MediaFormats, so this depends on the
        /// numbering set in the enum above.
        /// </summary>
        public MediaFormats Format
        {
            get
            {
                return amf2_mediainfo_mediafile_getFormat(this.Instance);
            }
        }

        /// <summary>
        /// Like the other text tags below, a zero pointer from the native getter becomes
        /// string.Empty via Converter.ToPeruString.
        /// </summary>
        public string AlbumName
        {
            get
            {
                return AmfConstants.Converter.ToPeruString(amf2_mediainfo_mediafile_getAlbumName(this.Instance));
            }
        }

        public string ArtistName
        {
            get
            {
                return AmfConstants.Converter.ToPeruString(amf2_mediainfo_mediafile_getArtistName(this.Instance));
            }
        }

        /// <summary>
        /// This is kept as the native text and is not parsed into a number.
        /// </summary>
        public string TrackPosition
        {
            get
            {
                return AmfConstants.Converter.ToPeruString(amf2_mediainfo_mediafile_getTrackPosition(this.Instance));
            }
        }
        public string TrackName
        {
            get
            {
                return AmfConstants.Converter.ToPeruString(amf2_mediainfo_mediafile_getTrackName(this.Instance));
            }
        }

        public string Genre
        {
            get
            {
                return AmfConstants.Converter.ToPeruString(amf2_mediainfo_mediafile_getGenre(this.Instance));
            }
        }

        /// <summary>
        /// Also passed through as raw native text; no DateTime parsing happens.
        /// </summary>
        public string RecordedDate
        {
            get
            {
                return AmfConstants.Converter.ToPeruString(amf2_mediainfo_mediafile_getRecordedDate(this.Instance));
            }
        }

        public string CommonFileExtension
        {
            get
            {
                return AmfConstants.Converter.ToPeruString(amf2_mediainfo_mediafile_getCommonFileExtension(this.Instance));
            }
        }
        /// <summary>
        /// Counts come from a native call on every read and are not cached.
        /// </summary>
        public int VideoStreamCount
        {
            get
            {
                return amf2_mediainfo_mediafile_getVideoStreamCount(this.Instance);
            }
        }

        public int AudioStreamCount
        {
            get
            {
                return amf2_mediainfo_mediafile_getAudioStreamCount(this.Instance);
            }
        }

        /// <summary>
        /// Builds a new AudioStream on every call, even for the same index, around whatever handle
        /// the native lookup returns. The index goes to the native side as given.
        /// </summary>
        public AudioStream GetAudioStream(int nIndex)
        {
            return new AudioStream(amf2_mediainfo_mediafile_getAudioStream(this.Instance, nIndex));
        }

        /// <summary>
        /// Same pattern for video: a fresh VideoStream wrapper per call, with the index passed on
        /// unchanged.
        /// </summary>
        public VideoStream GetVideoStream(int nIndex)
        {
            return new VideoStream(amf2_mediainfo_mediafile_getVideoStream(this.Instance, nIndex));
        }

    }
}
