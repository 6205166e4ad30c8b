/*
 * Runs the portals that PortalManager creates through their public calls. The tests cover creation
 * by index, name and address, parameters, login and logout, uploads with progress events, and the
 * album, post, search, image cache and disc lookup calls of single portals. LoggedIn sets made-up
 * OAuth client values and a callback address before Login. A username and password alone also log
 * in, as ConfiguresPortalAndLogsInAndOut shows. Each test instance works in its own GUID-named
 * temp folder, which the constructor creates and Dispose deletes with its files, and MakeFile
 * writes zero-filled files of a chosen size there. Errors come back as LastError fields on the
 * manager and as GetLastErrorCode and GetLastErrorDetail on a portal.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Portal;
using Xunit;

namespace Tests
{
    public class PortalTests : IDisposable
    {
        private readonly string m_Folder = Path.Combine(Path.GetTempPath(), "portal-tests-" + Guid.NewGuid().ToString("N"));

        public PortalTests()
        {
            Directory.CreateDirectory(m_Folder);
        }

        public void Dispose()
        {
            Directory.Delete(m_Folder, true);
        }

        private string MakeFile(string name, int size)
        {
            string path = Path.Combine(m_Folder, name);
            // The bytes are zeros because the uploads only use the size: the progress checks
            // expect exactly this many bytes to be reported.
            File.WriteAllBytes(path, new byte[size]);
            return path;
        }

        private static T LoggedIn<T>(string name) where T : global::Portal.Portal
        {
            // The cast throws if the name yields another portal type, so a wrong mapping fails the
            // test at this point.
            T portal = (T)PortalManager.CreatePortalByName(name);
            portal.SetParam(Types.Param.ParamOAuthClientID, "client");
            portal.SetParam(Types.Param.ParamOAuthClientSecret, "secret");
            // Client id, secret and callback URL together let Login succeed.
            // LoginNeedsOAuthClientOrUserAndPassword shows that id and secret without the callback
            // fail.
            portal.SetParam(Types.Param.ParamOAuthParamCallbackURL, "http://localhost/callback");
            Assert.True(portal.Login(IntPtr.Zero));
            return portal;
        }

        [Fact]
        public void CreatesTypedPortalsByNameIndexAndUri()
        {
            var expected = new Dictionary<string, Type>
            {
                { "youtube", typeof(global::Portal.Youtube.Youtube) },
                { "dailymotion", typeof(global::Portal.Dailymotion.Dailymotion) },
                { "facebook", typeof(global::Portal.Facebook.Facebook) },
                { "picasa", typeof(global::Portal.Picasa.Picasa) },
                { "discogs", typeof(global::Portal.Discogs.Discogs) },
                { "freedb", typeof(global::Portal.FreeDB.FreeDB) },
                { "formpost", typeof(global::Portal.Ellavo.Ellavo) },
            };
            // The manager must offer exactly as many portals as the table lists, and each index
            // must create a portal whose Name is a key of the table.
            Assert.Equal(expected.Count, PortalManager.Count);
            for (int i = 0; i < PortalManager.Count; i++)
            {
                var portal = PortalManager.CreatePortal(i);
                Assert.IsType(expected[portal.Name], portal);
                // Names are matched regardless of case, so the upper-case name yields the same
                // type.
                Assert.IsType(expected[portal.Name], PortalManager.CreatePortalByName(portal.Name.ToUpper()));
                // Any address that starts with a portal's own URI selects that portal.
                Assert.IsType(expected[portal.Name], PortalManager.CreatePortalByURI(portal.URI + "some/page"));
            }
            // A full https address on the dailymotion.com host with another path also selects
            // Dailymotion.
            Assert.IsType<global::Portal.Dailymotion.Dailymotion>(PortalManager.CreatePortalByURI("https://dailymotion.com/video/x1"));
        }

        [Fact]
        public void UnknownPortalGivesNullAndLastError()
        {
            Assert.Null(PortalManager.CreatePortalByName("nosuch"));
            // A failed lookup leaves the error on the manager as a code, as the code's name in
            // text and as a non-empty message.
            Assert.Equal(Types.ERROR_TYPE.CREATING_PORTAL, PortalManager.LastErrorCode);
            Assert.Equal("CREATING_PORTAL", PortalManager.LastErrorType);
            Assert.NotEmpty(PortalManager.LastErrorMessage);
            // Count is one past the last valid index, so passing it gives null, just like an
            // unknown address does below.
            Assert.Null(PortalManager.CreatePortal(PortalManager.Count));
            Assert.Null(PortalManager.CreatePortalByURI("https://www.example.org/"));
            Assert.NotNull(PortalManager.CreatePortalByName("freedb"));
            // A successful create resets LastErrorCode, so the error always describes the most
            // recent call.
            Assert.Equal(Types.ERROR_TYPE.PORTAL_NOERROR, PortalManager.LastErrorCode);
        }

        [Fact]
        public void ConfiguresPortalAndLogsInAndOut()
        {
            var portal = PortalManager.CreatePortalByName("youtube");
            Assert.Equal("youtube", portal.Name);
            Assert.Equal("https://www.youtube.com/", portal.URI.ToString());
            // The value holds a non-ASCII letter and a character outside the Basic Multilingual
            // Plane, which needs a UTF-16 surrogate pair, and it must come back unchanged.
            Assert.True(portal.SetParam(Types.Param.ParamAppName, "Schön 🎬"));
            Assert.Equal("Schön 🎬", portal.GetParam(Types.Param.ParamAppName, "none"));
            // GetParam returns the given default for a parameter that was never set, while
            // GetString returns null for one.
            Assert.Equal("none", portal.GetParam(Types.Param.ParamAppVersion, "none"));
            portal.SetString(Types.Param.ParamAppVersion, "2.5");
            Assert.Equal("2.5", portal.GetString(Types.Param.ParamAppVersion));
            Assert.Null(portal.GetString(Types.Param.ParamProductKey));
            portal.SetInt(Types.Param.ParamFeatureFileSystemConnect, 7);
            // One stored value reads as the int 7, as true and as the text "7".
            Assert.Equal(7, portal.GetInt(Types.Param.ParamFeatureFileSystemConnect));
            Assert.True(portal.GetBoolean(Types.Param.ParamFeatureFileSystemConnect));
            Assert.Equal("7", portal.GetString(Types.Param.ParamFeatureFileSystemConnect));
            portal.ClearCache();

            portal.SetParam(Types.Param.ParamLoginUsername, "user");
            portal.SetParam(Types.Param.ParamLoginPassword, "password");
            // A username and password log in without any OAuth values, and a successful login
            // leaves no error code.
            Assert.True(portal.Login(IntPtr.Zero));
            Assert.Null(portal.GetLastErrorCode());
            portal.Logout();
            Assert.Equal(IntPtr.Zero, portal.Instance);
            // Disposing again releases no second COM reference: a new one brings the count to 1, its release to 0.
            portal.Dispose();
            Assert.Equal(0, Marshal.Release(Marshal.GetIUnknownForObject(portal)));
        }

        /// <summary>
        /// The rows set nothing, then client id and secret without a callback URL, then a username
        /// without a password. Each must fail with LOGIN_FAILED and a non-empty detail.
        /// </summary>
        [Theory]
        [InlineData(false, false, false)]
        [InlineData(true, false, false)]
        [InlineData(false, true, false)]
        public void LoginNeedsOAuthClientOrUserAndPassword(bool oauthWithoutCallback, bool user, bool password)
        {
            var portal = PortalManager.CreatePortalByName("picasa");
            if (oauthWithoutCallback)
            {
                portal.SetParam(Types.Param.ParamOAuthClientID, "client");
                portal.SetParam(Types.Param.ParamOAuthClientSecret, "secret");
            }
            if (user)
                portal.SetParam(Types.Param.ParamLoginUsername, "user");
            if (password)
                portal.SetParam(Types.Param.ParamLoginPassword, "password");
            Assert.False(portal.Login(IntPtr.Zero));
            Assert.Equal((int)Types.ERROR_TYPE.LOGIN_FAILED, portal.GetLastErrorCode());
            Assert.NotEmpty(portal.GetLastErrorDetail());
        }

        [Fact]
        public void UploadsVideosReportingProgress()
        {
            string path = MakeFile("movie.mp4", 200000);
            var progress = new List<string>();
            var youtube = LoggedIn<global::Portal.Youtube.Youtube>("youtube");
            // Each progress event is recorded as its type, bytes so far / total bytes and message,
            // so the last entry shows how the upload ended.
            youtube.Callback += (sender, e) => progress.Add(e.Data.Type + " " + e.Data.CurrentBytes + "/" + e.Data.TotalBytes + " " + e.Data.Message);
            // YouTube's upload returns a non-null value on success and null when aborted, as the
            // abort test shows, and it takes its tags as a list.
            Assert.NotNull(youtube.uploadVideo(new Peru.Uri("file://" + path), "Movie", "", new List<string> { "tag1", "tag2" }));
            Assert.True(progress.Count > 1);
            // The final event reports all 200000 bytes of the file, with the file name in its
            // message.
            Assert.Equal("ProgressUpload 200000/200000 Uploading movie.mp4", progress[progress.Count - 1]);

            var dailymotion = LoggedIn<global::Portal.Dailymotion.Dailymotion>("dailymotion");
            long sent = 0;
            // Dailymotion's upload returns a bool instead. This handler keeps only the latest byte
            // count, which must end at the file size.
            dailymotion.Callback += (sender, e) => sent = e.Data.CurrentBytes;
            Assert.True(dailymotion.uploadVideo(new Peru.Uri("file://" + path), "Movie", "About it"));
            Assert.Equal(200000, sent);
        }

        [Fact]
        public void UploadFailsWhenAbortedMissingOrNotLoggedIn()
        {
            string path = MakeFile("movie.mp4", 200000);
            var youtube = LoggedIn<global::Portal.Youtube.Youtube>("youtube");
            int calls = 0;
            // The handler answers through e.Result: true on the first event (1 < 2) and false on
            // the second (2 < 2), which aborts the upload.
            youtube.Callback += (sender, e) => e.Result = ++calls < 2;
            Assert.Null(youtube.uploadVideo(new Peru.Uri("file://" + path), "Movie", "", new List<string>()));
            // Exactly two calls show that no event follows the false answer, and the aborted
            // upload is reported as REQUEST_FAILED.
            Assert.Equal(2, calls);
            Assert.Equal((int)Types.ERROR_TYPE.REQUEST_FAILED, youtube.GetLastErrorCode());

            string missing = Path.Combine(m_Folder, "missing.mp4");
            var dailymotion = LoggedIn<global::Portal.Dailymotion.Dailymotion>("dailymotion");
            Assert.False(dailymotion.uploadVideo(new Peru.Uri("file://" + missing), "Movie", ""));
            Assert.Contains(missing, dailymotion.GetLastErrorDetail());
            // The form post portal throws for a missing file instead of returning false. ThrowsAny
            // accepts any exception type.
            Assert.ThrowsAny<Exception>(() => LoggedIn<global::Portal.Ellavo.Ellavo>("formpost").UploadPhoto(missing));

            var notLoggedIn = (global::Portal.Dailymotion.Dailymotion)PortalManager.CreatePortalByName("dailymotion");
            // Without LoggedIn the portal has no login, so the upload fails with REQUEST_FAILED.
            Assert.False(notLoggedIn.uploadVideo(new Peru.Uri("file://" + path), "Movie", ""));
            Assert.Equal((int)Types.ERROR_TYPE.REQUEST_FAILED, notLoggedIn.GetLastErrorCode());
        }

        [Fact]
        public void FacebookAlbumsPhotosAndPostPages()
        {
            var facebook = LoggedIn<global::Portal.Facebook.Facebook>("facebook");
            var album = facebook.CreateAlbum("Holiday");
            var albums = facebook.GetAlbumList();
            Assert.Equal(1, albums.Count);
            Assert.Equal(album.Id, albums.GetAlbum(0).Id);
            Assert.Equal("Holiday", albums.GetAlbum(0).Name);
            // With the argument "someone" the list is empty, although one album exists.
            Assert.Equal(0, facebook.GetAlbumList("someone").Count);

            string path = MakeFile("beach.jpg", 1000);
            // This makes 26 uploads, one more than the 25 posts that the first page holds.
            for (int i = 0; i < 26; i++)
                Assert.Equal("beach.jpg", facebook.UploadPhoto("file://" + path, "photo " + i, album.Id).Name);
            // A plain path combined with an unknown album id must throw.
            Assert.ThrowsAny<Exception>(() => facebook.UploadPhoto(path, "photo", "no-album"));

            var posts = facebook.GetPosts();
            Assert.Equal(25, posts.GetPostCount());
            var newest = posts.GetPost(0);
            // Posts come newest first: the last upload, "photo 25", is post 0, and its caption is
            // the album's name.
            Assert.Equal("photo 25", newest.Message);
            Assert.Equal("beach.jpg", newest.Name);
            Assert.Equal("Holiday", newest.Caption);
            Assert.Equal("photo", newest.TypePost);
            Assert.StartsWith("https://www.facebook.com/", newest.PictureURI);
            Assert.True(global::Portal.Facebook.Post.IsFacebookPost(newest));
            // Each FetchNextPage replaces the page: the second page holds only the first upload,
            // and the third is empty.
            posts.FetchNextPage();
            Assert.Equal(1, posts.GetPostCount());
            Assert.Equal("photo 0", posts.GetPost(0).Message);
            posts.FetchNextPage();
            Assert.Equal(0, posts.GetPostCount());
        }

        [Fact]
        public void PicasaAlbumsAndPhotos()
        {
            var picasa = LoggedIn<global::Portal.Picasa.Picasa>("picasa");
            var album = picasa.CreateAlbum("Trip", "Summer");
            Assert.Equal("Trip", picasa.GetAlbumList().GetAlbum(0).Name);
            string path = MakeFile("tree.jpg", 5000);
            var photo = picasa.UploadPhoto(path, "Tree", "A tree", album.Id);
            Assert.Equal("Tree", photo.Name);
            // An upload with empty title and description and no album still succeeds and gets a
            // new Id.
            Assert.NotEqual(photo.Id, picasa.UploadPhoto(path, "", "", null).Id);
            // After a photo goes into the album, its ModifiedTime is not earlier than its
            // CreatedTime.
            Assert.True(picasa.GetAlbumList().GetAlbum(0).ModifiedTime >= album.CreatedTime);
        }

        [Fact]
        public void FormPostGivesHttpResponse()
        {
            var response = LoggedIn<global::Portal.Ellavo.Ellavo>("formpost").UploadPhoto("file://" + MakeFile("card.png", 1234));
            Assert.Equal(200, response.GetStatusCode());
            // The response body must echo the file name and its byte size.
            Assert.Contains("card.png (1234 bytes)", response.GetResponseAsString());
        }

        [Fact]
        public void DiscogsSearchesCatalogueAndCachesImages()
        {
            var discogs = (global::Portal.Discogs.Discogs)PortalManager.CreatePortalByName("discogs");
            var search = discogs.CreateSearch();
            search.SetArtist("example band");
            search.SetFormat("CD");
            // The artist and format filters together narrow the result to one release.
            var result = discogs.ExecuteSearch(search);
            Assert.Equal(1, result.Count);
            Assert.Equal("The Example Band - Test Pressing", result[0].Title);
            Assert.Equal("1999", result[0].Year);
            Assert.Equal("Rock", result[0].Genre);
            Assert.Equal("Indie Rock", result[0].Style);
            Assert.Equal(1001, result[0].Id);

            search = discogs.CreateSearch();
            search.SetQuery("goodbye");
            search.SetType("release");
            Assert.Equal(2, discogs.ExecuteSearch(search).Count);
            search.SetTrack("bonus");
            // The track filter is added to the same search object, and 1002 comes first, so
            // filters add up on one search.
            Assert.Equal(1002, discogs.ExecuteSearch(search)[0].Id);
            // In this example the text becomes lower case, '-' and the apostrophe become spaces
            // ("example band s"), the brackets and '!' are dropped, and the leading spaces are
            // trimmed.
            Assert.Equal("the example band s 2nd", global::Portal.Discogs.Search.NormalizeSearchText("  The Example-Band's (2nd)!"));

            // The manager gets only the folder's name, and the asserts expect its cache folder to
            // be m_Folder itself, inside the temp folder.
            var images = new global::Portal.Discogs.ImageManager(Path.GetFileName(m_Folder));
            string folder = images.GetLocalTempFolderUriString();
            Assert.EndsWith(Path.GetFileName(m_Folder) + "/", folder);
            // An image URI is the cache folder plus "<release id>-<image number>.jpg".
            Assert.Equal(folder + "1001-1.jpg", images.GetImageUri(1001, 1).ToString());
            Assert.Null(images.GetImageUriString(1001, 2));
            string cached = MakeFile("1001-0.jpg", 10);
            images.ClearCache();
            // The file is named like a cached image and written straight into m_Folder, and
            // ClearCache must delete it.
            Assert.False(File.Exists(cached));
        }

        [Fact]
        public void FreeDBFindsDiscByTracksAndReadsIt()
        {
            var freedb = (global::Portal.FreeDB.FreeDB)PortalManager.CreatePortalByName("freedb");
            var query = freedb.CreateQuery();
            // The query matches a disc by its list of tracks, each given as three numbers.
            query.AddTrack(0, 15000, 150);
            query.AddTrack(15000, 13500, 0);
            query.AddTrack(28500, 20250, 0);
            var matches = freedb.Query(query);
            Assert.Equal(1, matches.Count);
            var match = matches.getResult(0);
            Assert.Equal("rock", match.Genre);
            // A match carries the ID and genre. The second Read below passes such a pair directly,
            // without a Query.
            Assert.Equal("13028a03", match.ID);
            Assert.Equal("The Example Band", match.Artist);
            Assert.Equal("Test Pressing", match.AlbumName);
            Assert.Equal("1999", match.Year);
            var disc = freedb.Read(match);
            Assert.Equal(3, disc.TrackCount);
            Assert.Equal("Long Goodbye", disc.getTitle(2));
            Assert.Equal("The Example Band", disc.getArtist(0));
            Assert.Equal("1999", disc.Year);

            var sampler = freedb.Read("0b017c02", "misc");
            Assert.Equal("The Example Band", sampler.getArtist(1));
            Assert.Equal("Radio Edit", sampler.getTitle(1));
            // A fourth track makes the list match no disc.
            query.AddTrack(48750, 1000, 0);
            Assert.Equal(0, freedb.Query(query).Count);
        }
    }
}
