/*
 * Checks the media information reader on two inputs: a short MP4 kept next to this source file,
 * and a PCM WAV that each test instance writes to the temp folder. A test opens a MediaFile from a
 * Peru.Uri and reads its format, duration and tags, or takes numbered video and audio streams and
 * reads their codec and size fields. xUnit builds a new instance for each test, so every test
 * writes its own WAV under a fresh GUID name in the constructor and deletes it in Dispose. The
 * logging summary and the failure cases go through MediaInfoFetcher and through MediaFile with
 * paths that don't exist.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using Amf2_Mediainfo.Interop;
using Stream = Amf2_Mediainfo.Interop.Stream;
using Xunit;

namespace Tests
{
    /// Jobs of 002 through its own classes, on media/tiny.mp4 (1 s, 64x36 AVC + mono AAC, tagged) and on a WAV the
    /// test writes.
    public class MediaInfoTests : IDisposable
    {
        private readonly string m_Wave = Path.Combine(Path.GetTempPath(), "mediainfo-test-" + Guid.NewGuid() + ".wav");

        public MediaInfoTests()
        {
            // Half a second of 16-bit stereo silence at 22050 Hz.
            int dataSize = 22050 / 2 * 2 * 2;
            using (BinaryWriter w = new BinaryWriter(File.Create(m_Wave)))
            {
                // The RIFF size counts everything after its own 8-byte header: 36 bytes for
                // "WAVE", the fmt chunk and the data chunk header, plus the 44100 data bytes.
                // BinaryWriter writes the tag chars as one byte each and the ints little-endian,
                // as WAV needs.
                w.Write("RIFF".ToCharArray()); w.Write(36 + dataSize); w.Write("WAVEfmt ".ToCharArray());
                // The fmt chunk is 16 bytes long: format 1 (PCM), 2 channels, 22050 Hz, a byte
                // rate of 22050 × 4 = 88200, a block align of 4 (2 channels × 2 bytes) and 16
                // bits.
                w.Write(16); w.Write((short)1); w.Write((short)2); w.Write(22050); w.Write(22050 * 4); w.Write((short)4); w.Write((short)16);
                w.Write("data".ToCharArray()); w.Write(dataSize); w.Write(new byte[dataSize]);
            }
        }

        public void Dispose()
        {
            File.Delete(m_Wave);
        }

        private static Peru.Uri Movie([CallerFilePath] string source = "")
        {
            // CallerFilePath gives the path of this source file at compile time, so the movie is
            // found in the media folder beside the source, not beside the built test.
            return new Peru.Uri("file://" + Path.Combine(Path.GetDirectoryName(source), "media", "tiny.mp4"));
        }

        [Fact]
        public void MediaFileGivesDurationInSecondsFormatAndTags()
        {
            MediaFile file = new MediaFile(Movie());
            // The third argument compares to two decimal places, and the 1 s movie must give 1.0,
            // so Duration is in seconds.
            Assert.Equal(1.0, file.Duration, 2);
            Assert.Equal(MediaFile.MediaFormats.MEDIAFORMAT_MPEG4, file.Format);
            Assert.Equal("Test Album", file.AlbumName);
            Assert.Equal("Test Artist", file.ArtistName);
            Assert.Equal("3", file.TrackPosition);
            Assert.Equal("Test Track", file.TrackName);
            Assert.Equal("Test Genre", file.Genre);
            Assert.Equal("2024", file.RecordedDate);
            Assert.Equal("mp4", file.CommonFileExtension);
        }

        [Fact]
        public void VideoStreamGivesCodecSizeAndAspect()
        {
            MediaFile file = new MediaFile(Movie());
            Assert.Equal(1, file.VideoStreamCount);
            VideoStream video = file.GetVideoStream(0);
            Assert.Equal(Stream.CodecIDs.CODEC_AVC, video.CodecID);
            Assert.Equal(0, video.Index);
            Assert.Equal(1.0, video.Duration, 2);
            Assert.Equal(64, video.Width);
            Assert.Equal(36, video.Height);
            Assert.Equal(16.0, video.DisplayAspectNum);
            Assert.Equal(9.0, video.DisplayAspectDen);
        }

        [Fact]
        public void AudioStreamsGiveCodecRateChannelsAndSampleSize()
        {
            MediaFile wave = new MediaFile(new Peru.Uri(m_Wave));
            Assert.Equal(MediaFile.MediaFormats.MEDIAFORMAT_WAVE, wave.Format);
            Assert.Equal(0, wave.VideoStreamCount);
            Assert.Equal(1, wave.AudioStreamCount);
            AudioStream pcm = wave.GetAudioStream(0);
            Assert.Equal(Stream.CodecIDs.CODEC_PCM, pcm.CodecID);
            Assert.Equal(0.5, pcm.Duration, 2);
            Assert.Equal(22050, pcm.SampleRate);
            Assert.Equal(2, pcm.ChannelCount);
            Assert.Equal(2, pcm.BytesPerSample);

            AudioStream aac = new MediaFile(Movie()).GetAudioStream(0);
            Assert.Equal(Stream.CodecIDs.CODEC_AAC, aac.CodecID);
            // The video stream had index 0 and this one has 1, so the test expects Index to count
            // all streams of the file, while GetAudioStream counts audio streams only.
            Assert.Equal(1, aac.Index);
            Assert.Equal(8000, aac.SampleRate);
            Assert.Equal(1, aac.ChannelCount);
        }

        [Fact]
        public void LoggingSummaryIsTheTextReport()
        {
            string report = MediaInfoFetcher.FetchMediaInfoForLogging(new Peru.Uri(m_Wave));
            Assert.Contains("Wave", report);
            // The 22050 Hz rate appears as "22.05 kHz" in the text report.
            Assert.Contains("22.05 kHz", report);
            Assert.Equal(string.Empty, MediaInfoFetcher.FetchMediaInfoForLogging(null));
        }

        [Fact]
        public void MissingFileOrFolderCannotBeOpened()
        {
            // Assert.Throws needs the exact type Exception, not a subclass. A folder URI is
            // refused just like a missing file.
            Assert.Throws<Exception>(() => new MediaFile(new Peru.Uri(m_Wave + ".missing")));
            Assert.Throws<Exception>(() => new MediaFile(new Peru.Uri("file://" + Path.GetTempPath())));
            // The logging fetch returns an empty string for a missing file, unlike the MediaFile
            // constructor, which throws.
            Assert.Equal(string.Empty, MediaInfoFetcher.FetchMediaInfoForLogging(new Peru.Uri(m_Wave + ".missing")));
        }
    }
}
