/*
 * Creates the portal registered as "youtube", sets its four OAuth parameters and logs in. It then
 * subscribes to progress reports and uploads the given file, passing the file name without
 * extension, an empty string and a one-item list. It exits with 2 when the argument count is wrong
 * and 0 after an upload. It exits with 1 when the login fails or the upload returns null, and in
 * both cases prints PortalManager's last message followed by the portal's own detail.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace PortalExample
{
    /// <summary>
    /// Logs in to YouTube with OAuth parameters and uploads the file given on the command line,
    /// printing the progress that the portal reports.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.WriteLine("usage: mono PortalExample.exe FILE");
                return 2;
            }

            var youtube = Portal.PortalManager.CreatePortalByName("youtube") as Portal.Youtube.Youtube;
            youtube.SetParam(Portal.Types.Param.ParamOAuthClientID, "example-client-id");
            youtube.SetParam(Portal.Types.Param.ParamOAuthClientSecret, "example-client-secret");
            youtube.SetParam(Portal.Types.Param.ParamOAuthParamCallbackURL, "http://localhost/oauth2callback");
            youtube.SetParam(Portal.Types.Param.ParamOAuthParamScope, "https://www.googleapis.com/auth/youtube.upload");
            if (!youtube.Login(IntPtr.Zero))
            {
                Console.WriteLine(Portal.PortalManager.LastErrorMessage + ": " + youtube.GetLastErrorDetail());
                return 1;
            }

            // Starting at -1 makes the first report print, because the first computed percent
            // differs from it.
            long lastPercent = -1;
            // The handler is attached after the login, so only the reports raised from here on are
            // printed.
            youtube.Callback += (sender, e) =>
            {
                // This is integer division, so 512 of 2048 bytes gives 25 and 2047 of 2048 gives
                // 99; a total of 0 counts as 100.
                long percent = e.Data.TotalBytes > 0 ? e.Data.CurrentBytes * 100 / e.Data.TotalBytes : 100;
                // Further reports at the same whole percent are not printed, so each percent value
                // appears once in a row.
                if (percent != lastPercent)
                    Console.WriteLine("{0}: {1} of {2} bytes ({3}%)", e.Data.Message, e.Data.CurrentBytes, e.Data.TotalBytes, percent);
                lastPercent = percent;
            };

            string path = Path.GetFullPath(args[0]);
            var video = youtube.uploadVideo(new Peru.Uri("file://" + path), Path.GetFileNameWithoutExtension(path), "", new List<string> { "example" });
            if (video == null)
            {
                Console.WriteLine(Portal.PortalManager.LastErrorMessage + ": " + youtube.GetLastErrorDetail());
                return 1;
            }
            Console.WriteLine("Uploaded " + path);
            return 0;
        }
    }
}
