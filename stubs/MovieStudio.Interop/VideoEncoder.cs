// Stand-in for the maker's video engine (not available here): the encoder writes its outputs from the inputs' bytes and burns through Adav2.
using System;
using System.Collections.Generic;
using System.IO;
using Adav2.Interop;
using Adav2.Interop.Types;

namespace MovieStudio.Interop.Video
{
    public class VideoEncoderInput : Peru.BaseObject
    {
        private readonly List<global::MovieStudio.Interop.ItemData.ItemData> m_Items = new List<global::MovieStudio.Interop.ItemData.ItemData>();

        public VideoEncoderInput() : base(IntPtr.Zero)
        {
            Title = string.Empty;
        }

        public string Title { get; set; }

        public void addItemData(global::MovieStudio.Interop.ItemData.ItemData item)
        {
            m_Items.Add(item);
        }

        internal List<global::MovieStudio.Interop.ItemData.ItemData> Items { get { return m_Items; } }
    }

    /// Progress is the share of the whole job, IndividualProgress that of the item Id names.
    public class VideoEncoderProgress
    {
        public enum ProgressTypeEnum
        {
            ProgressTypeJobStart,
            ProgressTypeProgress,
            ProgressTypePicture,
            ProgressTypeJobFinish,
            ProgressTypeMuxingStart,
            ProgressTypeMuxingFinish
        }

        internal VideoEncoderProgress(ProgressTypeEnum type, int id, double progress, double individualProgress)
        {
            ProgressType = type;
            Id = id;
            Progress = progress;
            IndividualProgress = individualProgress;
        }

        public ProgressTypeEnum ProgressType { get; private set; }

        public int Id { get; private set; }

        public double Progress { get; private set; }

        public double IndividualProgress { get; private set; }

        /// A new blank picture on each read; the reader disposes it.
        public VideoPicture Picture { get { return new VideoPicture(160, 90, VideoPicture.Black); } }
    }

    /// Nothing is transcoded: each output holds the bytes of its inputs one after the other. A
    /// callback that returns false stops the job, and the call returns false.
    public class VideoEncoder
    {
        public delegate bool VideoEncoderCallbackEvent(VideoEncoder encoder, VideoEncoderProgress progress);

        public delegate bool VideoEncoderBurnCallbackEvent(VideoEncoder encoder, double progress);

        public enum DVDMediaSize
        {
            DVDSize,
            DLDVDSize
        }

        public enum BlurayMediaSize
        {
            blurayMediaSizeSingle,
            blurayMediaSizeDual
        }

        private const int MenuItemsPerPage = 3;

        public event VideoEncoderCallbackEvent VideoEncoderCallback;

        public event VideoEncoderBurnCallbackEvent VideoEncoderBurnCallback;

        /// Writes the file that output names.
        public bool Encode(List<global::MovieStudio.Interop.ItemData.ItemData> items, Peru.Uri output, global::MovieStudio.Interop.Profile.Video video, global::MovieStudio.Interop.Profile.Audio audio, global::MovieStudio.Interop.Profile.BitrateCalculatorResult bitrate, int frameRateNum, int frameRateDen)
        {
            try
            {
                List<string> sources = Sources(items);
                long total = Length(sources);
                string target = Peru.Pathes.UriToNativePath(output);
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                return CopyFiles(sources, target, written => Report(VideoEncoderProgress.ProgressTypeEnum.ProgressTypeProgress, 0, Share(written, total), Share(written, total)));
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        /// Writes one title VTS_nn_1.VOB per input into the VIDEO_TS folder targetFolder. Ids: the
        /// inputs 0, 1, ...; menu page n is -n.
        public bool EncodeDVD(List<VideoEncoderInput> inputs, Peru.Uri profileBase, Peru.Uri targetFolder, Peru.Uri menuTheme, string title, bool isPal, bool is169, DVDMediaSize mediaSize)
        {
            string folder = Peru.Pathes.UriToNativePath(targetFolder);
            if (!EncodeTitles(inputs, folder, index => string.Format("VTS_{0:00}_1.VOB", index + 1)))
                return false;
            if (menuTheme != null)
            {
                for (int page = 0; page < MenuPageCount(inputs.Count); page++)
                {
                    if (!ReportStep(-(page + 1)))
                        return false;
                }
            }
            return Report(VideoEncoderProgress.ProgressTypeEnum.ProgressTypeMuxingStart, 0, 1, 0)
                && Report(VideoEncoderProgress.ProgressTypeEnum.ProgressTypeMuxingFinish, 0, 1, 1);
        }

        /// Writes BDMV/STREAM/nnnnn.m2ts per input into targetFolder. Ids: the inputs 0, 1, ...;
        /// menu page n is -n; the menu clip of input i is -(pages + 1 + i).
        public bool EncodeBluray(List<VideoEncoderInput> inputs, Peru.Uri profileBase, Peru.Uri targetFolder, Peru.Uri menuTheme, string title, bool isPal, bool is1080, BlurayMediaSize mediaSize)
        {
            string folder = Path.Combine(Peru.Pathes.UriToNativePath(targetFolder), "BDMV", "STREAM");
            if (!EncodeTitles(inputs, folder, index => string.Format("{0:00000}.m2ts", index)))
                return false;
            if (menuTheme != null)
            {
                int pages = MenuPageCount(inputs.Count);
                for (int index = 0; index < inputs.Count; index++)
                {
                    if (!ReportStep(-(pages + 1 + index)))
                        return false;
                }
                for (int page = 0; page < pages; page++)
                {
                    if (!ReportStep(-(page + 1)))
                        return false;
                }
            }
            return true;
        }

        /// The disc gets the folder's files in VIDEO_TS and an empty AUDIO_TS.
        public void BurnDVD(IntPtr adav, Drive drive, Peru.Uri folder, string title, double writeSpeed)
        {
            string source = Peru.Pathes.UriToNativePath(folder);
            string disc = Path.Combine(source, "DISC");
            string videoTs = Path.Combine(disc, "VIDEO_TS");
            Directory.CreateDirectory(videoTs);
            Directory.CreateDirectory(Path.Combine(disc, "AUDIO_TS"));
            foreach (string file in Directory.GetFiles(source))
                File.Move(file, Path.Combine(videoTs, Path.GetFileName(file)));
            Burn(drive, disc, writeSpeed);
        }

        public void BurnBluray(IntPtr adav, Drive drive, Peru.Uri folder, string title, double writeSpeed)
        {
            Burn(drive, Peru.Pathes.UriToNativePath(folder), writeSpeed);
        }

        public void EraseDisc(IntPtr adav, Drive drive)
        {
            EraseProject project = new EraseProject();
            project.SetDestDisc(drive.Disc);
            new DiscEraser(project).Erase();
        }

        /// Throws when the drive could not burn, unless the burn callback stopped it.
        private void Burn(Drive drive, string source, double writeSpeed)
        {
            bool stopped = false;
            bool burnt = drive.Burn(source, writeSpeed, progress =>
            {
                VideoEncoderBurnCallbackEvent handler = VideoEncoderBurnCallback;
                stopped = handler != null && !handler(this, progress);
                return !stopped;
            });
            if (!burnt && !stopped)
                throw new ADAVException("could not burn " + source + " in " + drive);
        }

        private bool EncodeTitles(List<VideoEncoderInput> inputs, string folder, Func<int, string> name)
        {
            try
            {
                return CopyTitles(inputs, folder, name);
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        private bool CopyTitles(List<VideoEncoderInput> inputs, string folder, Func<int, string> name)
        {
            Directory.CreateDirectory(folder);
            List<List<string>> sources = new List<List<string>>();
            List<long> lengths = new List<long>();
            long total = 0;
            foreach (VideoEncoderInput input in inputs)
            {
                sources.Add(Sources(input.Items));
                lengths.Add(Length(sources[sources.Count - 1]));
                total += lengths[lengths.Count - 1];
            }

            long done = 0;
            for (int index = 0; index < sources.Count; index++)
            {
                long length = lengths[index];
                long before = done;
                int id = index;
                if (!Report(VideoEncoderProgress.ProgressTypeEnum.ProgressTypeJobStart, id, Share(before, total), 0)
                    || !Report(VideoEncoderProgress.ProgressTypeEnum.ProgressTypePicture, id, Share(before, total), 0)
                    || !CopyFiles(sources[index], Path.Combine(folder, name(index)), written => Report(VideoEncoderProgress.ProgressTypeEnum.ProgressTypeProgress, id, Share(before + written, total), Share(written, length))))
                    return false;
                done += length;
                if (!Report(VideoEncoderProgress.ProgressTypeEnum.ProgressTypeJobFinish, id, Share(done, total), 1))
                    return false;
            }
            return true;
        }

        /// A menu page or clip: the stand-in has nothing to render, so it starts and finishes at once.
        private bool ReportStep(int id)
        {
            return Report(VideoEncoderProgress.ProgressTypeEnum.ProgressTypeJobStart, id, 1, 0)
                && Report(VideoEncoderProgress.ProgressTypeEnum.ProgressTypePicture, id, 1, 0)
                && Report(VideoEncoderProgress.ProgressTypeEnum.ProgressTypeProgress, id, 1, 1)
                && Report(VideoEncoderProgress.ProgressTypeEnum.ProgressTypeJobFinish, id, 1, 1);
        }

        private bool Report(VideoEncoderProgress.ProgressTypeEnum type, int id, double progress, double individualProgress)
        {
            VideoEncoderCallbackEvent handler = VideoEncoderCallback;
            return handler == null || handler(this, new VideoEncoderProgress(type, id, progress, individualProgress));
        }

        /// Copies the sources one after the other into the target; progress gets the bytes written
        /// so far. The target is removed when progress stops the copy.
        private static bool CopyFiles(List<string> sources, string target, Func<long, bool> progress)
        {
            byte[] buffer = new byte[4 << 20];
            long written = 0;
            bool stopped = false;
            using (FileStream output = File.Create(target))
            {
                foreach (string source in sources)
                {
                    using (FileStream input = File.OpenRead(source))
                    {
                        int read;
                        while (!stopped && (read = input.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            output.Write(buffer, 0, read);
                            written += read;
                            stopped = !progress(written);
                        }
                    }
                }
                if (!stopped && written == 0)
                    stopped = !progress(0);
            }
            if (stopped)
                File.Delete(target);
            return !stopped;
        }

        private static List<string> Sources(List<global::MovieStudio.Interop.ItemData.ItemData> items)
        {
            List<string> sources = new List<string>();
            foreach (global::MovieStudio.Interop.ItemData.ItemData item in items)
            {
                global::MovieStudio.Interop.ItemData.VideoItemData video = item as global::MovieStudio.Interop.ItemData.VideoItemData;
                if (video != null && video.Source != null)
                    sources.Add(Peru.Pathes.UriToNativePath(video.Source));
            }
            return sources;
        }

        private static long Length(List<string> files)
        {
            long length = 0;
            foreach (string file in files)
                length += new FileInfo(file).Length;
            return length;
        }

        private static double Share(long part, long whole)
        {
            return whole > 0 ? (double)part / whole : 1;
        }

        private static int MenuPageCount(int inputCount)
        {
            return (inputCount + MenuItemsPerPage - 1) / MenuItemsPerPage;
        }
    }
}
