/*
 * Takes one path from the command line, turns it into a file URI and opens it as a MediaFile. It
 * then prints the file-level fields, one line for each video stream and one for each audio stream,
 * and after a blank line the text that MediaInfoFetcher builds for logging from the same URI. It
 * exits with 2 when the argument count is wrong, 1 when the MediaFile constructor throws, and 0
 * otherwise.
 */
using System;
using System.IO;
using Amf2_Mediainfo.Interop;

namespace MediaInfoExample
{
    /// Prints what 002 reads from a media file: mono MediaInfoExample.exe FILE
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: mono MediaInfoExample.exe FILE");
                return 2;
            }
            Peru.Uri uri = new Peru.Uri(new System.Uri(Path.GetFullPath(args[0])).AbsoluteUri);
            MediaFile file;
            try
            {
                // Only the constructor is inside the try; the reads and the fetcher call below run
                // outside it.
                file = new MediaFile(uri);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                return 1;
            }
            // The 0.### format prints at most three decimals, so 12.5 prints as 12.5 and 7.0 as 7.
            Console.WriteLine("Format: {0}, duration: {1:0.###} s, extension: {2}", file.Format, file.Duration, file.CommonFileExtension);
            Console.WriteLine("Album: {0}, artist: {1}, track: {2} {3}, genre: {4}, recorded: {5}",
                file.AlbumName, file.ArtistName, file.TrackPosition, file.TrackName, file.Genre, file.RecordedDate);
            for (int i = 0; i < file.VideoStreamCount; i++)
            {
                // i is the loop position; Index is printed separately, as the stream reports it.
                VideoStream video = file.GetVideoStream(i);
                Console.WriteLine("Video {0}: {1}, index {2}, {3:0.###} s, {4}x{5}, aspect {6}:{7}",
                    i, video.CodecID, video.Index, video.Duration, video.Width, video.Height, video.DisplayAspectNum, video.DisplayAspectDen);
            }
            for (int i = 0; i < file.AudioStreamCount; i++)
            {
                AudioStream audio = file.GetAudioStream(i);
                Console.WriteLine("Audio {0}: {1}, index {2}, {3:0.###} s, {4} Hz, {5} channels, {6} bytes per sample",
                    i, audio.CodecID, audio.Index, audio.Duration, audio.SampleRate, audio.ChannelCount, audio.BytesPerSample);
            }
            Console.WriteLine();
            // The fetcher reads the file again from the URI instead of using the MediaFile opened
            // above.
            Console.WriteLine(MediaInfoFetcher.FetchMediaInfoForLogging(uri));
            return 0;
        }
    }
}
