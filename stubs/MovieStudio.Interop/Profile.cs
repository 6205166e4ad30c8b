// Stand-in for the maker's video engine (not available here): output formats and profiles read from profile.xml, and the bitrate calculator.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;

namespace MovieStudio.Interop.Profile
{
    /// The formats of a profile file:
    /// mediaformats/format(text, icon, subtype)/param(name, value) and /profile(text, icon, extension, type),
    /// each profile with video/aspect(ratio "16:9" or "4:3", width, height, minbpp, maxbpp: bits per
    /// pixel) and audio(channels, bitrate in kbit/s).
    public class MediaFormats : Peru.BaseObject
    {
        private readonly List<MediaFormat> m_Formats = new List<MediaFormat>();

        public MediaFormats(Peru.Uri profilePath) : base(IntPtr.Zero)
        {
            XElement root = XElement.Load(Peru.Pathes.UriToNativePath(profilePath));
            foreach (XElement format in root.Elements("format"))
                m_Formats.Add(new MediaFormat(format));
        }

        public int FormatCount { get { return m_Formats.Count; } }

        public MediaFormat GetFormat(int index) { return m_Formats[index]; }
    }

    public class MediaFormat : Peru.BaseObject
    {
        public enum MediaFormatSubTypeEnum
        {
            Mp2Ac3Disc,
            H264BlueRay,
            Devices,
            VideoUpload,
            Convert
        }

        private readonly Dictionary<string, string> m_Parameters = new Dictionary<string, string>();
        private readonly List<XElement> m_Profiles = new List<XElement>();

        internal MediaFormat(XElement format) : base(IntPtr.Zero)
        {
            Text = (string)format.Attribute("text") ?? string.Empty;
            IconName = (string)format.Attribute("icon") ?? string.Empty;
            MediaFormatSubType = (MediaFormatSubTypeEnum)Enum.Parse(typeof(MediaFormatSubTypeEnum), (string)format.Attribute("subtype"));
            foreach (XElement param in format.Elements("param"))
                m_Parameters[(string)param.Attribute("name")] = (string)param.Attribute("value") ?? string.Empty;
            m_Profiles.AddRange(format.Elements("profile"));
        }

        public string Text { get; private set; }

        public string IconName { get; private set; }

        public MediaFormatSubTypeEnum MediaFormatSubType { get; private set; }

        public int ProfileCount { get { return m_Profiles.Count; } }

        public Profile GetProfile(int index) { return new Profile(m_Profiles[index]); }

        /// An empty string for a parameter the format does not set.
        public string GetParamter(string name)
        {
            string value;
            return m_Parameters.TryGetValue(name, out value) ? value : string.Empty;
        }
    }

    public class Profile : Peru.BaseObject
    {
        public enum ProfileTypeEnum
        {
            Standard,
            AvcHD,
            Profile_NTSC_Blu_ray_1080
        }

        private readonly XElement m_Profile;

        internal Profile(XElement profile) : base(IntPtr.Zero)
        {
            m_Profile = profile;
            string type = (string)profile.Attribute("type");
            ProfileType = type == null ? ProfileTypeEnum.Standard : (ProfileTypeEnum)Enum.Parse(typeof(ProfileTypeEnum), type);
        }

        public string Text { get { return (string)m_Profile.Attribute("text") ?? string.Empty; } }

        /// No translations are loaded, so this is the text itself.
        public string TranslatedText { get { return Text; } }

        public string IconName { get { return (string)m_Profile.Attribute("icon") ?? string.Empty; } }

        public string Extension { get { return (string)m_Profile.Attribute("extension") ?? string.Empty; } }

        public ProfileTypeEnum ProfileType { get; private set; }

        public Video Video { get { return new Video(m_Profile.Element("video")); } }

        public Audio Audio { get { return new Audio(m_Profile.Element("audio")); } }

        internal static double Number(XElement element, string name, double defaultValue)
        {
            string text = element == null ? null : (string)element.Attribute(name);
            return text == null ? defaultValue : double.Parse(text, CultureInfo.InvariantCulture);
        }
    }

    public class Video : Peru.BaseObject
    {
        private readonly XElement m_Video;

        internal Video(XElement video) : base(IntPtr.Zero)
        {
            m_Video = video;
        }

        /// Null when the profile has no 16:9 settings.
        public VideoAspect Aspect169 { get { return GetAspect("16:9"); } }

        /// Null when the profile has no 4:3 settings.
        public VideoAspect Aspect43 { get { return GetAspect("4:3"); } }

        private VideoAspect GetAspect(string ratio)
        {
            if (m_Video != null)
            {
                foreach (XElement aspect in m_Video.Elements("aspect"))
                {
                    if ((string)aspect.Attribute("ratio") == ratio)
                        return new VideoAspect(aspect);
                }
            }
            return null;
        }
    }

    public class VideoAspect : Peru.BaseObject
    {
        internal VideoAspect(XElement aspect) : base(IntPtr.Zero)
        {
            Width = (int)Profile.Number(aspect, "width", 0);
            Height = (int)Profile.Number(aspect, "height", 0);
            MinBitsPerPixel = Profile.Number(aspect, "minbpp", 0);
            MaxBitsPerPixel = Profile.Number(aspect, "maxbpp", 0);
        }

        internal int Width { get; private set; }

        internal int Height { get; private set; }

        internal double MinBitsPerPixel { get; private set; }

        internal double MaxBitsPerPixel { get; private set; }
    }

    public class Audio : Peru.BaseObject
    {
        internal Audio(XElement audio) : base(IntPtr.Zero)
        {
            Channels = (int)Profile.Number(audio, "channels", 2);
            Bitrate = Profile.Number(audio, "bitrate", 0);
        }

        internal int Channels { get; private set; }

        /// kbit/s
        internal double Bitrate { get; private set; }
    }

    /// Sizes are in megabytes (1024 * 1024 bytes), bitrates in kbit/s. The frame rate comes as the
    /// length of one frame: 1/25 means 25 frames per second.
    public class BitrateCalculator : Peru.BaseObject
    {
        private readonly double m_Duration;
        private readonly double m_FramesPerSecond;
        private readonly int m_AudioChannelCount;
        private readonly VideoAspect m_Aspect;
        private readonly Audio m_Audio;

        public BitrateCalculator(VideoAspect aspect, Audio audio, double durationSeconds, int frameRateNum, int frameRateDen, int audioChannelCount) : base(IntPtr.Zero)
        {
            m_Aspect = aspect;
            m_Audio = audio;
            m_Duration = Math.Max(0, durationSeconds);
            m_FramesPerSecond = frameRateNum > 0 && frameRateDen > 0 ? (double)frameRateDen / frameRateNum : 25;
            m_AudioChannelCount = audioChannelCount;
        }

        public double MinSize { get { return SizeForBitrate(VideoBitrate(m_Aspect, false) + AudioBitrate(m_Audio)); } }

        public double MaxSize { get { return SizeForBitrate(VideoBitrate(m_Aspect, true) + AudioBitrate(m_Audio)); } }

        /// Quality says where the video bitrate that gives a file of the size lies between the
        /// aspect's lowest (0) and highest (100).
        public BitrateCalculatorResult GetResultForSize(double size, VideoAspect aspect, Audio audio)
        {
            double audioBitrate = AudioBitrate(audio);
            double total = m_Duration > 0 ? size * 1024 * 1024 * 8 / 1000 / m_Duration : 0;
            double videoBitrate = Math.Max(0, total - audioBitrate);
            double min = VideoBitrate(aspect, false);
            double max = VideoBitrate(aspect, true);
            int quality = max > min ? (int)Math.Round(100 * (videoBitrate - min) / (max - min)) : 100;
            return new BitrateCalculatorResult(Math.Max(0, Math.Min(100, quality)));
        }

        private double VideoBitrate(VideoAspect aspect, bool highest)
        {
            if (aspect == null)
                return 0;
            double bitsPerPixel = highest ? aspect.MaxBitsPerPixel : aspect.MinBitsPerPixel;
            return aspect.Width * aspect.Height * m_FramesPerSecond * bitsPerPixel / 1000;
        }

        /// More channels than the profile has raise the audio bitrate in proportion.
        private double AudioBitrate(Audio audio)
        {
            if (audio == null)
                return 0;
            if (m_AudioChannelCount > audio.Channels && audio.Channels > 0)
                return audio.Bitrate * m_AudioChannelCount / audio.Channels;
            return audio.Bitrate;
        }

        private double SizeForBitrate(double bitrate)
        {
            return bitrate * 1000 / 8 * m_Duration / (1024 * 1024);
        }
    }

    public class BitrateCalculatorResult : Peru.BaseObject
    {
        internal BitrateCalculatorResult(int quality) : base(IntPtr.Zero)
        {
            Quality = quality;
        }

        public int Quality { get; private set; }
    }
}
