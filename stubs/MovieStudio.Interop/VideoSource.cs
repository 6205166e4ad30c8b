// Stand-in for the maker's video engine (not available here): movie sources read through 002's MediaFile, and pictures.
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows.Media.Imaging;
using Amf2_Mediainfo.Interop;

namespace MovieStudio.Interop.Video
{
    public class FileCouldNotBeOpenedException : Exception
    {
        public FileCouldNotBeOpenedException(Peru.Uri uri, Exception inner)
            : base("could not open movie: " + uri, inner)
        {
        }
    }

    /// A picture as 32-bit BGRA pixels.
    public class VideoPicture : Peru.BaseObject
    {
        internal const uint Black = 0xFF000000;

        private readonly int m_Width;
        private readonly int m_Height;
        private readonly byte[] m_Pixels;

        /// Colours are 0xAARRGGBB.
        internal VideoPicture(int width, int height, uint color) : base(IntPtr.Zero)
        {
            m_Width = Math.Max(1, width);
            m_Height = Math.Max(1, height);
            m_Pixels = new byte[m_Width * m_Height * 4];
            FillRectangle(0, 0, m_Width, m_Height, color);
        }

        internal void FillRectangle(int x, int y, int width, int height, uint color)
        {
            byte[] bgra = BitConverter.GetBytes(color);
            for (int row = Math.Max(0, y); row < Math.Min(m_Height, y + height); row++)
            {
                for (int column = Math.Max(0, x); column < Math.Min(m_Width, x + width); column++)
                {
                    Buffer.BlockCopy(bgra, 0, m_Pixels, (row * m_Width + column) * 4, 4);
                }
            }
        }

        /// Frozen, so that it can be handed from the encoder's thread to the user interface.
        public BitmapSource CreateBitmapSource()
        {
            BitmapSource bitmap = BitmapSource.Create(m_Width, m_Height, 96, 96, System.Windows.Media.PixelFormats.Bgra32, null, m_Pixels, m_Width * 4);
            bitmap.Freeze();
            return bitmap;
        }
    }

    /// A movie file. The frame rate is given as the length of one frame (1/25 for 25 frames per
    /// second, 1001/30000 for 29.97), the aspect as the display aspect (16/9).
    public class VideoSource : Peru.BaseObject
    {
        private const int PictureWidth = 320;

        private readonly Peru.Uri m_Uri;

        public VideoSource(Peru.Uri uri, bool open) : base(IntPtr.Zero)
        {
            m_Uri = uri;
            if (open)
                Open();
        }

        public bool IsOpened { get; private set; }

        public int Width { get; private set; }

        public int Height { get; private set; }

        public double Duration { get; private set; }

        public int FrameRateNum { get; private set; }

        public int FrameRateDen { get; private set; }

        public int PixelAspectNum { get; private set; }

        public int PixelAspectDen { get; private set; }

        /// Throws FileCouldNotBeOpenedException for a file that is missing, unreadable or holds no video.
        public void Open()
        {
            double aspectNum, aspectDen;
            try
            {
                using (MediaFile file = new MediaFile(m_Uri))
                {
                    if (file.VideoStreamCount < 1)
                        throw new InvalidOperationException("no video stream");
                    using (VideoStream video = file.GetVideoStream(0))
                    {
                        Width = video.Width;
                        Height = video.Height;
                        aspectNum = video.DisplayAspectNum;
                        aspectDen = video.DisplayAspectDen;
                    }
                    Duration = file.Duration;
                }
            }
            catch (Exception ex)
            {
                throw new FileCouldNotBeOpenedException(m_Uri, ex);
            }

            if (aspectNum <= 0 || aspectDen <= 0)
            {
                aspectNum = Width;
                aspectDen = Height;
            }
            if (aspectNum == Math.Floor(aspectNum) && aspectDen == Math.Floor(aspectDen))
            {
                PixelAspectNum = (int)aspectNum;
                PixelAspectDen = (int)aspectDen;
            }
            else
            {
                PixelAspectNum = (int)Math.Round(aspectNum / aspectDen * 1000);
                PixelAspectDen = 1000;
            }

            int frameNum, frameDen;
            FrameRate.Read(Peru.Pathes.UriToNativePath(m_Uri), out frameNum, out frameDen);
            FrameRateNum = frameNum;
            FrameRateDen = frameDen;
            IsOpened = true;
        }

        public void Close()
        {
            IsOpened = false;
        }

        /// No frames are decoded, so there is no position to move.
        public void SkipToTime(double seconds)
        {
        }

        /// A blank picture in the movie's shape, or null when the source is not open.
        public VideoPicture getNextPicture(bool exact)
        {
            if (!IsOpened || PixelAspectNum <= 0 || PixelAspectDen <= 0)
                return null;
            return new VideoPicture(PictureWidth, (int)Math.Round(PictureWidth * (double)PixelAspectDen / PixelAspectNum), VideoPicture.Black);
        }
    }

    /// The frame rate from Debian's libmediainfo, which 002 does not give; 0/0 when it is unknown.
    internal static class FrameRate
    {
        private const string Library = "libmediainfo.so.0";
        private const int StreamVideo = 1;
        private const int InfoText = 1;
        private const int InfoName = 0;

        [DllImport(Library)]
        private static extern IntPtr MediaInfoA_New();

        [DllImport(Library)]
        private static extern void MediaInfoA_Delete(IntPtr handle);

        [DllImport(Library)]
        private static extern IntPtr MediaInfoA_Option(IntPtr handle, byte[] option, byte[] value);

        [DllImport(Library)]
        private static extern UIntPtr MediaInfoA_Open(IntPtr handle, byte[] fileName);

        [DllImport(Library)]
        private static extern IntPtr MediaInfoA_Get(IntPtr handle, int streamKind, UIntPtr streamNumber, byte[] parameter, int infoKind, int searchKind);

        public static void Read(string path, out int num, out int den)
        {
            num = 0;
            den = 0;
            try
            {
                MediaInfoA_Option(IntPtr.Zero, Text("CharSet"), Text("UTF-8"));
                IntPtr handle = MediaInfoA_New();
                try
                {
                    if (MediaInfoA_Open(handle, Text(path)) == UIntPtr.Zero)
                        return;
                    double rateNum = Number(handle, "FrameRate_Num");
                    double rateDen = Number(handle, "FrameRate_Den");
                    double rate = Number(handle, "FrameRate");
                    if (rateNum > 0 && rateDen > 0 && rateNum == Math.Floor(rateNum) && rateDen == Math.Floor(rateDen))
                    {
                        num = (int)rateDen;
                        den = (int)rateNum;
                    }
                    else if (rate > 0 && Math.Abs(rate - Math.Round(rate)) < 0.001)
                    {
                        num = 1;
                        den = (int)Math.Round(rate);
                    }
                    else if (rate > 0 && Math.Abs(rate * 1.001 - Math.Round(rate * 1.001)) < 0.01)
                    {
                        num = 1001;
                        den = (int)Math.Round(rate * 1.001) * 1000;
                    }
                    else if (rate > 0)
                    {
                        num = 1000;
                        den = (int)Math.Round(rate * 1000);
                    }
                }
                finally
                {
                    MediaInfoA_Delete(handle);
                }
            }
            catch (DllNotFoundException)
            {
            }
            catch (EntryPointNotFoundException)
            {
            }
        }

        private static double Number(IntPtr handle, string parameter)
        {
            string text = Marshal.PtrToStringAnsi(MediaInfoA_Get(handle, StreamVideo, UIntPtr.Zero, Text(parameter), InfoText, InfoName));
            double value;
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : 0;
        }

        private static byte[] Text(string text)
        {
            return System.Text.Encoding.UTF8.GetBytes(text + "\0");
        }
    }
}
