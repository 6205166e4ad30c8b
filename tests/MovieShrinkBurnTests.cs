/*
 * Exercises the movie list builder, the disc drive handler and the frame rate chooser of the
 * MovieShrinkBurn classes, using plain folders instead of drives. A fixture shared by the class
 * points XDG_DATA_HOME and XDG_CONFIG_HOME at one temp folder. When done it restores them, clears
 * the drive variable and deletes the folder. Each test instance makes its own GUID-named subfolder
 * there, copies the sample MP4 under chosen names to build movie trees, and writes drive folders
 * whose medium.txt describes a disc. UseDrives puts such folders into ADAV.DrivesVariable and
 * initializes the shared AdavHandler.Instance again before the drives are read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using Adav2.Interop;
using Adav2.Interop.Types;
using MovieShrinkBurn.Classes;
using MovieShrinkBurn.Classes.Adav;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The program's logs and settings go to a temp folder, which is deleted at the end.
    /// </summary>
    public class MovieShrinkBurnFixture : IDisposable
    {
        /// <summary>
        /// The values found at construction, possibly null, are put back in Dispose, because
        /// environment variables belong to the whole process.
        /// </summary>
        private readonly string m_DataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
        private readonly string m_ConfigHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

        public MovieShrinkBurnFixture()
        {
            Folder = Path.Combine(Path.GetTempPath(), "msb-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Folder);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Folder);
        }

        public string Folder { get; private set; }

        public void Dispose()
        {
            // UseDrives sets this variable, and clearing it stops it from naming folders that the
            // next line deletes.
            Environment.SetEnvironmentVariable(ADAV.DrivesVariable, null);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", m_DataHome);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", m_ConfigHome);
            // This also removes every test's subfolder, with all movies and drive folders in it.
            Directory.Delete(Folder, true);
        }
    }

    /// <summary>
    /// The jobs of MovieShrinkBurn.exe whose classes load under Mono (no WPF type on their path).
    /// </summary>
    public class MovieShrinkBurnTests : IClassFixture<MovieShrinkBurnFixture>
    {
        private readonly string m_Folder;

        public MovieShrinkBurnTests(MovieShrinkBurnFixture fixture)
        {
            // The fixture folder is shared, so a fresh subfolder for each test instance keeps one
            // test's movies out of another test's folder scan.
            m_Folder = Path.Combine(fixture.Folder, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(m_Folder);
        }

        private string AddMovie(string relativePath)
        {
            string path = Path.Combine(m_Folder, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // The content is always the same small MP4, so only the given name and its extension
            // decide whether the list builder takes the file.
            File.Copy(MediaFile(), path);
            return path;
        }

        private static string MediaFile([CallerFilePath] string source = "")
        {
            return Path.Combine(Path.GetDirectoryName(source), "media", "tiny.mp4");
        }

        /// <summary>
        /// A drive folder holding the disc that medium.txt describes (no medium: an empty drive).
        /// </summary>
        private string MakeDrive(string name, string medium, bool blank)
        {
            string folder = Path.Combine(m_Folder, name);
            Directory.CreateDirectory(folder);
            if (medium != null)
                File.WriteAllLines(Path.Combine(folder, "medium.txt"), new[] { "medium=" + medium, "blank=" + (blank ? "yes" : "no") });
            return folder;
        }

        /// <summary>
        /// As App and DriveSelectionPage do: extended init, then the drive list.
        /// </summary>
        private static void UseDrives(params string[] folders)
        {
            // The folders are joined with the platform's path list separator, ':' on Unix and ';'
            // on Windows.
            Environment.SetEnvironmentVariable(ADAV.DrivesVariable, string.Join(Path.PathSeparator.ToString(), folders));
            // Init must come before UpdateDrives: the Deinit test shows that UpdateDrives lists no
            // drives while the handler is not initialized.
            AdavHandler.Instance.InitExtended();
            AdavHandler.Instance.UpdateDrives();
        }

        [Fact]
        public void AddFolder_FindsTheMoviesInItsSubfolders()
        {
            string first = AddMovie("tiny.mp4");
            // The upper-case .MKV file two folders deep is still expected, so subfolders are
            // searched and the extension match ignores case.
            string nested = AddMovie(Path.Combine("holiday", "day 2", "beach.MKV"));
            File.WriteAllText(Path.Combine(m_Folder, "holiday", "notes.txt"), "no movie");

            List<string> found = new FileListManager(m_Folder).GetFilelist();

            // The expected order puts the top-level file first and the nested one second.
            Assert.Equal(new[] { first, nested }, found);
        }

        [Fact]
        public void ChooseDrive_ListsTheDriveFoldersAndChecksTheirDiscsBeforeBurning()
        {
            string dvd = MakeDrive("dvd", "DVD+R DL", true);
            string bluray = MakeDrive("bluray", "BD-RE DL", false);

            UseDrives(dvd, bluray);

            Assert.Equal(2, AdavHandler.Instance.GetDriveCount());
            Drive dvdDrive = AdavHandler.Instance.GetDrive(0);
            Drive blurayDrive = AdavHandler.Instance.GetDrive(1);
            Assert.Equal(dvd, dvdDrive.Path);
            bool mustErase;
            // A blank DVD+R DL is among the DVD burn types and needs no erase, which
            // CheckWritableDisc reports through mustErase.
            AdavHandler.CheckWritableDisc(dvdDrive, AdavHandler.GetBurnDVDTypes(), out mustErase);
            Assert.False(mustErase);
            // A written rewritable disc is erased before the burn.
            AdavHandler.CheckWritableDisc(blurayDrive, AdavHandler.GetBurnBlurayTypes(), out mustErase);
            Assert.True(mustErase);
        }

        [Fact]
        public void AddFolder_SkipsDollarNamesAndBluRayStreamsAndTakesAFileNamedDirectly()
        {
            AddMovie("$tmp.mp4");
            AddMovie("00001.m2ts");
            string single = AddMovie(Path.Combine("other", "clip.avi"));

            // Names starting with '$' and .m2ts streams are left out. A list of paths keeps only
            // the existing movie and drops the missing text file.
            Assert.Equal(new[] { single }, new FileListManager(m_Folder).GetFilelist());
            Assert.Equal(new[] { single }, new FileListManager(new[] { single, Path.Combine(m_Folder, "missing.txt") }).GetFilelist());
        }

        /// <summary>
        /// The rows cover four cases. A drive folder without medium.txt gives "no disc", and a
        /// written DVD+R gives "not writable". A BD-R for a DVD burn, or a DVD-RW for a Blu-ray
        /// burn, gives "invalid disc type".
        /// </summary>
        [Theory]
        [InlineData(null, true, true, "no disc")]
        [InlineData("DVD+R", false, true, "not writable")]
        [InlineData("BD-R", true, true, "invalid disc type")]
        [InlineData("DVD-RW", true, false, "invalid disc type")]
        public void CheckWritableDisc_RefusesAnEmptyDriveAFullDiscAndTheOtherDiscKind(string medium, bool blank, bool burnDvd, string error)
        {
            UseDrives(MakeDrive("drive", medium, blank));
            Drive drive = AdavHandler.Instance.GetDrive(0);
            MediumType[] types = burnDvd ? AdavHandler.GetBurnDVDTypes() : AdavHandler.GetBurnBlurayTypes();

            bool mustErase;
            Exception ex = Assert.Throws<Exception>(() => AdavHandler.CheckWritableDisc(drive, types, out mustErase));
            // The message is checked with Contains, so only the named phrase of the error text is
            // fixed.
            Assert.Contains(error, ex.Message);
        }

        [Fact]
        public void AdavHandler_ListsNoDrivesAfterDeinitUntilInitializedAgain()
        {
            UseDrives(MakeDrive("drive", "DVD-R", true));
            // Deinit leaves the drive variable set, so the zero count below comes from the handler
            // state and not from an empty list.
            AdavHandler.Instance.Deinit();

            AdavHandler.Instance.UpdateDrives();
            Assert.Equal(0, AdavHandler.Instance.GetDriveCount());

            AdavHandler.Instance.InitExtended();
            AdavHandler.Instance.UpdateDrives();
            Assert.Equal(1, AdavHandler.Instance.GetDriveCount());

            // The plain init lists the drives as well.
            AdavHandler.Instance.Deinit();
            AdavHandler.Instance.Init();
            AdavHandler.Instance.UpdateDrives();
            Assert.Equal(1, AdavHandler.Instance.GetDriveCount());
        }

        /// <summary>
        /// Convert and the size estimate hand the movie's time per frame (num/den seconds) and get
        /// the nearest rate that the encoder takes.
        /// </summary>
        [Theory]
        [InlineData(1, 25, 1, 25)]
        [InlineData(1001, 30000, 1001, 30000)]
        [InlineData(1, 30, 1001, 30000)]
        [InlineData(1, 24, 1, 24)]
        public void OptimalFramerate_IsTheNearestEncoderRate(int num, int den, int expectedNum, int expectedDen)
        {
            int rateNum, rateDen;
            // The first argument is seconds per frame, for example 1/30 ≈ 0.0333. The row (1, 30)
            // expects 1001/30000 back, while 1/25, 1001/30000 and 1/24 come back unchanged.
            Assert.True(FormatProfile.GetOptimalFramerate((double)num / den, -1, out rateNum, out rateDen));
            Assert.Equal(new[] { expectedNum, expectedDen }, new[] { rateNum, rateDen });
        }
    }
}
