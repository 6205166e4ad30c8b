// Stand-in for the native portal.dll web-service client behind 001_Portal: state in memory, no network.
#include <algorithm>
#include <chrono>
#include <cstdint>
#include <cstdio>
#include <cstdlib>
#include <codecvt>
#include <cstring>
#include <dirent.h>
#include <dlfcn.h>
#include <fstream>
#include <locale>
#include <map>
#include <mutex>
#include <string>
#include <sys/stat.h>
#include <vector>

#define EXPORT extern "C" __attribute__((visibility("default")))

namespace
{
    const int32_t PFALSE = 0, PTRUE = 1;

    // 001's Types.ERROR_TYPE, Types.Param and CallbackData.CallbackType.
    enum ErrorType { NOERROR, INTERNAL, CREATING_PORTAL, LOGIN_FAILED, OAUTH_DEVELOPERKEY_MISSING,
                     OAUTH_CALLBACK_URL_MISSING, OAUTH_REQUEST_FAILED, OAUTH_AUTHORIZE_FAILED, REQUEST_FAILED };
    const char* ErrorTypeNames[] = { "PORTAL_NOERROR", "INTERNAL", "CREATING_PORTAL", "LOGIN_FAILED", "OAUTH_DEVELOPERKEY_MISSING",
                                     "OAUTH_CALLBACK_URL_MISSING", "OAUTH_REQUEST_FAILED", "OAUTH_AUTHORIZE_FAILED", "REQUEST_FAILED" };
    enum Param { LOGIN_USERNAME = 0, LOGIN_PASSWORD = 1, OAUTH_CLIENT_ID = 100, OAUTH_CLIENT_SECRET = 101,
                 OAUTH_CALLBACK_URL = 102, FIRST_INT_PARAM = 10000 };
    const int32_t PROGRESS_UPLOAD = 2;
    const size_t POST_PAGE_SIZE = 25;

    enum Kind { YOUTUBE, DAILYMOTION, FACEBOOK, PICASA, DISCOGS, FREEDB, FORMPOST, KIND_COUNT };
    const char* PortalNames[] = { "youtube", "dailymotion", "facebook", "picasa", "discogs", "freedb", "formpost" };
    const char* PortalURIs[] = { "https://www.youtube.com/", "https://www.dailymotion.com/", "https://www.facebook.com/",
                                 "https://picasaweb.google.com/", "https://www.discogs.com/", "http://freedb.freedb.org/",
                                 "formpost://upload/" };

    // ---- text ----

    // UTF-16 of managed code to and from the UTF-8 kept inside; text with a bad sequence becomes "?".
    typedef std::wstring_convert<std::codecvt_utf8_utf16<char16_t>, char16_t> Utf;

    std::string In(const char16_t* text)
    {
        return text ? Utf("?", u"?").to_bytes(text) : std::string();
    }

    // A malloc'd UTF-16 copy, freed by PORTAL_ReleaseString.
    char16_t* Out(const std::string& text)
    {
        std::u16string out = Utf("?", u"?").from_bytes(text);
        char16_t* copy = (char16_t*)malloc((out.size() + 1) * sizeof(char16_t));
        memcpy(copy, out.c_str(), (out.size() + 1) * sizeof(char16_t));
        return copy;
    }

    std::string Lower(std::string text)
    {
        for (char& c : text)
            c = (char)tolower((unsigned char)c);
        return text;
    }

    // Lower case letters and digits; any run of other ASCII characters becomes one space.
    std::string Normalize(const std::string& text)
    {
        std::string out;
        bool gap = false;
        for (unsigned char c : text)
        {
            if (c < 0x80 && !isalnum(c))
            {
                gap = true;
                continue;
            }
            if (gap && !out.empty())
                out += ' ';
            gap = false;
            out += (char)tolower(c);
        }
        return out;
    }

    bool Contains(const std::string& text, const std::string& part)
    {
        return Normalize(text).find(Normalize(part)) != std::string::npos;
    }

    std::vector<std::string> Split(const std::string& text, char separator)
    {
        std::vector<std::string> parts;
        size_t start = 0, end;
        while ((end = text.find(separator, start)) != std::string::npos)
        {
            parts.push_back(text.substr(start, end - start));
            start = end + 1;
        }
        parts.push_back(text.substr(start));
        return parts;
    }

    // A file: URI (percent-escaped) or a plain path, as a path.
    std::string LocalPath(const std::string& uri)
    {
        if (uri.compare(0, 7, "file://") != 0)
            return uri;
        std::string path;
        size_t start = uri.compare(7, 9, "localhost") == 0 ? 16 : 7;
        for (size_t i = start; i < uri.size(); ++i)
        {
            if (uri[i] == '%' && i + 2 < uri.size())
            {
                path += (char)strtol(uri.substr(i + 1, 2).c_str(), nullptr, 16);
                i += 2;
            }
            else
                path += uri[i];
        }
        return path;
    }

    std::string FileName(const std::string& path)
    {
        return path.substr(path.find_last_of('/') + 1);
    }

    // Scheme and host without "www.", the part of a URI that names a portal.
    std::string HostKey(const std::string& uri)
    {
        std::string text = Lower(uri);
        size_t host = text.find("://");
        host = host == std::string::npos ? 0 : host + 3;
        std::string key = text.substr(0, host);
        std::string rest = text.substr(host, text.find('/', host) - host);
        return key + (rest.compare(0, 4, "www.") == 0 ? rest.substr(4) : rest);
    }

    int64_t NowMillis()
    {
        return std::chrono::duration_cast<std::chrono::milliseconds>(std::chrono::system_clock::now().time_since_epoch()).count();
    }

    // ---- last error (per thread) ----

    struct Error
    {
        int code = NOERROR;
        std::string message, detail;
    };
    thread_local Error LastError;

    void ClearError()
    {
        LastError = Error();
    }

    std::nullptr_t Fail(int code, const std::string& message, const std::string& detail)
    {
        LastError.code = code;
        LastError.message = message;
        LastError.detail = detail;
        return nullptr;
    }

    // ---- objects behind the handles ----

    struct Object
    {
        virtual ~Object() {}
    };

    template <class T> T* As(void* handle)
    {
        return handle ? dynamic_cast<T*>(static_cast<Object*>(handle)) : nullptr;
    }

    struct Photo : Object
    {
        std::string id, name;
        int64_t created = 0, modified = 0;
    };

    struct Album : Object
    {
        std::string id, name, description, profile;
        int64_t created = 0, modified = 0;
        std::vector<Photo*> photos;
    };

    struct List : Object
    {
        std::vector<Object*> items;
    };

    struct Post : Object
    {
        std::string id, message, name, picture, link, caption, description, icon, type;
        int64_t created = 0, updated = 0;
    };

    struct PostsResult : Object
    {
        std::vector<Post*> posts;
        size_t page = 0;
    };

    struct Video : Object
    {
        std::string id, path, title, description;
        std::vector<std::string> tags;
    };

    struct HttpResponse : Object
    {
        int status = 0;
        std::string body;
    };

    struct CallbackData : Object
    {
        int type = PROGRESS_UPLOAD;
        std::string message;
        int64_t total = 0, current = 0, speed = 0;
    };

    typedef int32_t (*Callback)(void* userData, void* data);

    struct Portal : Object
    {
        int kind = 0;
        std::map<int, std::string> params;
        bool loggedIn = false;
        Callback callback = nullptr;
        void* userData = nullptr;
        std::vector<Album*> albums;
        std::vector<Post*> posts;
        std::vector<Video*> videos;
        int nextId = 1;

        std::string NewId(const char* prefix) { return prefix + std::to_string(nextId++); }
        bool Has(int param) { return params.count(param) && !params[param].empty(); }
    };

    Portal* PortalOf(void* handle, int kind)
    {
        Portal* portal = As<Portal>(handle);
        if (!portal || portal->kind != kind)
            return Fail(INTERNAL, "Wrong portal", std::string("the handle is not a ") + PortalNames[kind] + " portal");
        return portal;
    }

    Portal* LoggedIn(void* handle, int kind)
    {
        ClearError();
        Portal* portal = PortalOf(handle, kind);
        if (portal && !portal->loggedIn)
            return Fail(REQUEST_FAILED, "Not logged in", std::string("the call needs a login to ") + PortalNames[kind]);
        return portal;
    }

    Portal* NewPortal(int kind)
    {
        Portal* portal = new Portal();
        portal->kind = kind;
        return portal;
    }

    struct Upload
    {
        std::string path;
        int64_t size = 0;
    };

    // Reads the local file that the URI names, reporting ProgressUpload to the portal's callback;
    // false when the file is missing or the callback answers 1.
    bool ReadUpload(Portal* portal, const char16_t* uri, Upload& upload)
    {
        upload.path = LocalPath(In(uri));
        FILE* file = fopen(upload.path.c_str(), "rb");
        struct stat info;
        if (!file || fstat(fileno(file), &info) != 0 || S_ISDIR(info.st_mode))
        {
            if (file)
                fclose(file);
            Fail(REQUEST_FAILED, "File not found", upload.path);
            return false;
        }
        CallbackData data;
        data.message = "Uploading " + FileName(upload.path);
        data.total = info.st_size;
        int64_t start = NowMillis();
        char buffer[65536];
        do
        {
            data.current += fread(buffer, 1, sizeof(buffer), file);
            data.speed = data.current * 1000 / std::max<int64_t>(1, NowMillis() - start);
            if (portal->callback && portal->callback(portal->userData, &data) == 1)
            {
                fclose(file);
                Fail(REQUEST_FAILED, "Upload aborted", upload.path);
                return false;
            }
        } while (data.current < data.total && !feof(file) && !ferror(file));
        fclose(file);
        upload.size = data.current;
        return true;
    }

    // Records an uploaded video on the portal.
    Video* AddVideo(Portal* portal, const Upload& upload, const char16_t* title, const char16_t* description)
    {
        Video* video = new Video();
        video->id = portal->NewId("video");
        video->path = upload.path;
        video->title = In(title);
        video->description = In(description);
        portal->videos.push_back(video);
        return video;
    }

    Album* FindAlbum(Portal* portal, const std::string& id)
    {
        for (Album* album : portal->albums)
            if (album->id == id)
                return album;
        return nullptr;
    }

    Album* NewAlbum(Portal* portal, const std::string& name, const std::string& description, const std::string& profile)
    {
        Album* album = new Album();
        album->id = portal->NewId("album");
        album->name = name;
        album->description = description;
        album->profile = profile;
        album->created = album->modified = NowMillis();
        portal->albums.push_back(album);
        return album;
    }

    // Uploads a photo into an album (none when the id is empty) and records it there.
    Photo* UploadPhoto(Portal* portal, const char16_t* uri, const std::string& name, const std::string& albumId, Upload& upload)
    {
        Album* album = albumId.empty() ? nullptr : FindAlbum(portal, albumId);
        if (!albumId.empty() && !album)
            return Fail(REQUEST_FAILED, "Unknown album", albumId);
        if (!ReadUpload(portal, uri, upload))
            return nullptr;
        Photo* photo = new Photo();
        photo->id = portal->NewId("photo");
        photo->name = name.empty() ? FileName(upload.path) : name;
        photo->created = photo->modified = NowMillis();
        if (album)
        {
            album->photos.push_back(photo);
            album->modified = photo->created;
        }
        return photo;
    }

    List* AlbumList(Portal* portal, const std::string& profile)
    {
        List* list = new List();
        for (Album* album : portal->albums)
            if (album->profile == profile)
                list->items.push_back(album);
        return list;
    }

    // ---- catalogue of Discogs releases and FreeDB discs, beside the library ----

    struct Release
    {
        std::string type, artist, title, year, genre, style, format;
        int id = 0, images = 0;
        std::vector<std::string> tracks;
    };

    struct Track
    {
        int64_t start = 0, length = 0;
        std::string title;
    };

    struct Disc
    {
        std::string genre, artist, album, year, id;
        std::vector<Track> tracks;
    };

    std::vector<Release> Releases;
    std::vector<Disc> Discs;

    int DigitSum(int64_t n)
    {
        int sum = 0;
        for (; n > 0; n /= 10)
            sum += n % 10;
        return sum;
    }

    // The CDDB disc ID: digit sums of the track starts in seconds (with the 150-frame lead-in),
    // the playing time in seconds and the track count.
    std::string DiscId(const std::vector<Track>& tracks)
    {
        int64_t sum = 0;
        for (const Track& track : tracks)
            sum += DigitSum((track.start + 150) / 75);
        int64_t seconds = (tracks.back().start + tracks.back().length + 150) / 75 - (tracks.front().start + 150) / 75;
        char id[16];
        snprintf(id, sizeof(id), "%08x", (unsigned)((sum % 0xFF) << 24 | seconds << 8 | tracks.size()));
        return id;
    }

    std::string Folder()
    {
        Dl_info info;
        dladdr((void*)&Folder, &info);
        std::string path = info.dli_fname ? info.dli_fname : "";
        return path.substr(0, path.find_last_of('/') + 1);
    }

    // Lines: release<TAB>id<TAB>artist<TAB>title<TAB>year<TAB>genres<TAB>styles<TAB>format<TAB>images<TAB>track;track...
    //        disc<TAB>genre<TAB>artist<TAB>album<TAB>year<TAB>start,length,title;...
    bool LoadCatalogue()
    {
        static std::once_flag once;
        static bool loaded = false;
        std::call_once(once, []
        {
            std::ifstream file(Folder() + "portal-catalogue.txt");
            std::string line;
            while (std::getline(file, line))
            {
                std::vector<std::string> f = Split(line, '\t');
                if (f[0] == "disc" && f.size() == 6)
                {
                    Disc disc { f[1], f[2], f[3], f[4] };
                    for (const std::string& entry : Split(f[5], ';'))
                    {
                        std::vector<std::string> t = Split(entry, ',');
                        disc.tracks.push_back(Track { atoll(t[0].c_str()), atoll(t[1].c_str()), entry.substr(t[0].size() + t[1].size() + 2) });
                    }
                    disc.id = DiscId(disc.tracks);
                    Discs.push_back(disc);
                }
                else if (f.size() == 10)
                    Releases.push_back(Release { f[0], f[2], f[3], f[4], f[5], f[6], f[7], atoi(f[1].c_str()), atoi(f[8].c_str()), Split(f[9], ';') });
            }
            loaded = !Releases.empty() || !Discs.empty();
        });
        if (!loaded)
            Fail(INTERNAL, "Catalogue not found", Folder() + "portal-catalogue.txt");
        return loaded;
    }

    const Release* FindRelease(int id)
    {
        for (const Release& release : Releases)
            if (release.id == id)
                return &release;
        return nullptr;
    }

    struct Search : Object
    {
        std::string type, query, title, releaseTitle, artist, format, track;
    };

    struct SearchResult : Object
    {
        std::vector<const Release*> items;
    };

    struct SearchResultItem : Object
    {
        const Release* release = nullptr;
    };

    struct Query : Object
    {
        std::vector<Track> tracks;
    };

    struct QueryResponse : Object
    {
        std::vector<const Disc*> discs;
    };

    // A query match and a read answer: one disc.
    struct DiscAnswer : Object
    {
        const Disc* disc = nullptr;
    };

    struct ImageManager : Object
    {
        std::string folder;
    };

    bool Matches(const Search& search, const Release& release)
    {
        std::string all = release.artist + " " + release.title;
        bool anyTrack = search.track.empty();
        for (const std::string& track : release.tracks)
        {
            all += " " + track;
            anyTrack = anyTrack || Contains(track, search.track);
        }
        for (const std::string& word : Split(Normalize(search.query), ' '))
            if (!Contains(all, word))
                return false;
        return anyTrack && (search.type.empty() || Lower(search.type) == release.type)
            && Contains(release.artist + " - " + release.title, search.title) && Contains(release.title, search.releaseTitle)
            && Contains(release.artist, search.artist) && Contains(release.format, search.format);
    }

    int32_t SetField(void* search, std::string Search::*field, const char16_t* value)
    {
        Search* s = As<Search>(search);
        if (!s)
            return PFALSE;
        s->*field = In(value);
        return PTRUE;
    }
}

// ---- library, portals, errors ----

EXPORT int32_t PORTAL_Init() { return PTRUE; }
EXPORT void PORTAL_Initialize() {}
EXPORT int32_t PORTAL_Shutdown() { return PTRUE; }
EXPORT void PORTAL_ReleaseString(char16_t* text) { free(text); }
EXPORT int32_t PORTAL_GetPortalCount() { return KIND_COUNT; }

EXPORT void* PORTAL_CreatePortal(int32_t index)
{
    ClearError();
    if (index < 0 || index >= KIND_COUNT)
        return Fail(CREATING_PORTAL, "Unknown portal", "no portal at index " + std::to_string(index));
    return NewPortal(index);
}

EXPORT void* PORTAL_CreatePortalByName(const char16_t* name)
{
    ClearError();
    for (int kind = 0; kind < KIND_COUNT; ++kind)
        if (Lower(In(name)) == PortalNames[kind])
            return NewPortal(kind);
    return Fail(CREATING_PORTAL, "Unknown portal", "no portal named '" + In(name) + "'");
}

EXPORT void* PORTAL_CreateInstance(const char16_t* name) { return PORTAL_CreatePortalByName(name); }

EXPORT void* PORTAL_CreatePortalByURI(const char16_t* uri)
{
    ClearError();
    for (int kind = 0; kind < KIND_COUNT; ++kind)
        if (HostKey(In(uri)) == HostKey(PortalURIs[kind]))
            return NewPortal(kind);
    return Fail(CREATING_PORTAL, "Unknown portal", "no portal at '" + In(uri) + "'");
}

EXPORT int32_t PORTAL_SetLanguagePath(const char16_t* uri)
{
    struct stat info;
    return stat(LocalPath(In(uri)).c_str(), &info) == 0 && S_ISDIR(info.st_mode) ? PTRUE : PFALSE;
}

EXPORT int32_t PORTAL_SetLanguage(const char16_t* languageId) { return languageId && *languageId ? PTRUE : PFALSE; }

EXPORT int32_t PORTAL_GetLastErrorCode() { return LastError.code; }
EXPORT char16_t* PORTAL_GetLastErrorMessage() { return Out(LastError.message); }
EXPORT char16_t* PORTAL_GetLastErrorType() { return Out(ErrorTypeNames[LastError.code]); }
EXPORT char16_t* PORTAL_GetLastErrorDetail() { return Out(LastError.detail); }

EXPORT int32_t PORTAL_FreeDB_isFreeDBPortal(void* p) { return As<Portal>(p) && As<Portal>(p)->kind == FREEDB; }
EXPORT int32_t PORTAL_Discogs_isDiscogsPortal(void* p) { return As<Portal>(p) && As<Portal>(p)->kind == DISCOGS; }
EXPORT int32_t PORTAL_Facebook_isFacebookPortal(void* p) { return As<Portal>(p) && As<Portal>(p)->kind == FACEBOOK; }
EXPORT int32_t PORTAL_Picasa_isPicasaPortal(void* p) { return As<Portal>(p) && As<Portal>(p)->kind == PICASA; }
EXPORT int32_t PORTAL_AshFormPost_isAshFormPostPortal(void* p) { return As<Portal>(p) && As<Portal>(p)->kind == FORMPOST; }
EXPORT int32_t PORTAL_Youtube_isYoutubePostPortal(void* p) { return As<Portal>(p) && As<Portal>(p)->kind == YOUTUBE; }
EXPORT int32_t PORTAL_Dailymotion_isDailymotionPortal(void* p) { return As<Portal>(p) && As<Portal>(p)->kind == DAILYMOTION; }

// ---- one portal ----

EXPORT char16_t* PORTAL_PortalGetName(void* p) { return As<Portal>(p) ? Out(PortalNames[As<Portal>(p)->kind]) : nullptr; }
EXPORT char16_t* PORTAL_PortalGetURI(void* p) { return As<Portal>(p) ? Out(PortalURIs[As<Portal>(p)->kind]) : nullptr; }
EXPORT int32_t PORTAL_PortalClearCache(void* p) { return As<Portal>(p) ? PTRUE : PFALSE; }  // the stand-in caches nothing
EXPORT void* PORTAL_PortalCreateFileSystem(void*) { return Fail(INTERNAL, "No file system", "the stand-in serves no files"); }

EXPORT int32_t PORTAL_PortalSetCallback(void* p, Callback callback, void* userData)
{
    Portal* portal = As<Portal>(p);
    if (!portal)
        return PFALSE;
    portal->callback = callback;
    portal->userData = userData;
    return PTRUE;
}

EXPORT int32_t PORTAL_PortalSetParam(void* p, int32_t param, const char16_t* value)
{
    Portal* portal = As<Portal>(p);
    if (!portal)
        return PFALSE;
    portal->params[param] = In(value);
    return PTRUE;
}

// 001 imports this one with a string value and with an int value: the feature switches
// (ids from 10000) take an int, every other parameter a string.
EXPORT void PORTAL_SetParam(void* p, int32_t param, intptr_t value)
{
    if (param >= FIRST_INT_PARAM && As<Portal>(p))
        As<Portal>(p)->params[param] = std::to_string((int32_t)value);
    else
        PORTAL_PortalSetParam(p, param, (const char16_t*)value);
}

EXPORT char16_t* PORTAL_PortalGetParam(void* p, int32_t param, const char16_t* defaultValue)
{
    Portal* portal = As<Portal>(p);
    if (portal && portal->params.count(param))
        return Out(portal->params[param]);
    return defaultValue ? Out(In(defaultValue)) : nullptr;
}

EXPORT char16_t* PORTAL_GetParam(void* p, int32_t param) { return PORTAL_PortalGetParam(p, param, nullptr); }

EXPORT int32_t PORTAL_GetIntParam(void* p, int32_t param)
{
    Portal* portal = As<Portal>(p);
    return portal && portal->params.count(param) ? atoi(portal->params[param].c_str()) : 0;
}

EXPORT int32_t PORTAL_GetBooleanParam(void* p, int32_t param)
{
    Portal* portal = As<Portal>(p);
    if (!portal || !portal->params.count(param))
        return PFALSE;
    std::string value = Lower(portal->params[param]);
    return value == "true" || atoi(value.c_str()) != 0 ? PTRUE : PFALSE;
}

// An OAuth client id, secret and callback URL, or a user name and password.
EXPORT int32_t PORTAL_PortalLogin(void* p, void*)
{
    ClearError();
    Portal* portal = As<Portal>(p);
    if (!portal)
        return PFALSE;
    portal->loggedIn = (portal->Has(OAUTH_CLIENT_ID) && portal->Has(OAUTH_CLIENT_SECRET) && portal->Has(OAUTH_CALLBACK_URL))
        || (portal->Has(LOGIN_USERNAME) && portal->Has(LOGIN_PASSWORD));
    if (!portal->loggedIn)
        Fail(LOGIN_FAILED, "Login failed", std::string("no OAuth client id, secret and callback URL nor user name and password for ")
            + PortalNames[portal->kind]);
    return portal->loggedIn ? PTRUE : PFALSE;
}

EXPORT int32_t PORTAL_Logout(void* p)
{
    Portal* portal = As<Portal>(p);
    if (!portal)
        return PFALSE;
    portal->loggedIn = false;
    return PTRUE;
}

EXPORT int32_t PORTAL_CallbackDataGetType(void* d) { return As<CallbackData>(d) ? As<CallbackData>(d)->type : 0; }
EXPORT char16_t* PORTAL_CallbackDataGetMessage(void* d) { return As<CallbackData>(d) ? Out(As<CallbackData>(d)->message) : nullptr; }
EXPORT int64_t PORTAL_CallbackDataGetTotalBytes(void* d) { return As<CallbackData>(d) ? As<CallbackData>(d)->total : 0; }
EXPORT int64_t PORTAL_CallbackDataGetCurrentBytes(void* d) { return As<CallbackData>(d) ? As<CallbackData>(d)->current : 0; }
EXPORT int64_t PORTAL_CallbackDataGetCurrentSpeed(void* d) { return As<CallbackData>(d) ? As<CallbackData>(d)->speed : 0; }

// ---- lists, albums, photos, posts, thumbnails ----

EXPORT int32_t PORTAL_ListGetCount(void* l) { return As<List>(l) ? (int32_t)As<List>(l)->items.size() : 0; }

EXPORT void* PORTAL_ListGetAt(void* l, int32_t index)
{
    List* list = As<List>(l);
    return list && index >= 0 && index < (int32_t)list->items.size() ? list->items[index] : nullptr;
}

EXPORT char16_t* PORTAL_AlbumGetId(void* a) { return As<Album>(a) ? Out(As<Album>(a)->id) : nullptr; }
EXPORT char16_t* PORTAL_AlbumGetName(void* a) { return As<Album>(a) ? Out(As<Album>(a)->name) : nullptr; }
EXPORT int64_t PORTAL_AlbumGetModifiedTime(void* a) { return As<Album>(a) ? As<Album>(a)->modified : 0; }
EXPORT int64_t PORTAL_AlbumGetCreatedTime(void* a) { return As<Album>(a) ? As<Album>(a)->created : 0; }

EXPORT char16_t* PORTAL_PhotoGetId(void* f) { return As<Photo>(f) ? Out(As<Photo>(f)->id) : nullptr; }
EXPORT char16_t* PORTAL_PhotoGetName(void* f) { return As<Photo>(f) ? Out(As<Photo>(f)->name) : nullptr; }
EXPORT int64_t PORTAL_PhotoGetModifiedTime(void* f) { return As<Photo>(f) ? As<Photo>(f)->modified : 0; }
EXPORT int64_t PORTAL_PhotoGetCreatedTime(void* f) { return As<Photo>(f) ? As<Photo>(f)->created : 0; }

EXPORT char16_t* PORTAL_Post_GetId(void* p) { return As<Post>(p) ? Out(As<Post>(p)->id) : nullptr; }
EXPORT char16_t* PORTAL_Post_GetMessage(void* p) { return As<Post>(p) ? Out(As<Post>(p)->message) : nullptr; }
EXPORT int64_t PORTAL_Post_GetCreationTime(void* p) { return As<Post>(p) ? As<Post>(p)->created : 0; }
EXPORT int64_t PORTAL_Post_GetUpdateTime(void* p) { return As<Post>(p) ? As<Post>(p)->updated : 0; }

// The stand-in hands out no thumbnails.
EXPORT char16_t* PORTAL_ThumbnailGetURI(void*) { return nullptr; }
EXPORT int32_t PORTAL_ThumbnailGetWidth(void*) { return 0; }
EXPORT int32_t PORTAL_ThumbnailGetHeight(void*) { return 0; }
EXPORT char16_t* PORTAL_ThumbnailGetMimeType(void*) { return nullptr; }

// ---- video uploads ----

EXPORT void* PORTAL_Youtube_uploadVideo(void* p, const char16_t* uri, const char16_t* message, const char16_t* description,
                                        const char16_t** tags, int32_t tagCount)
{
    Portal* portal = LoggedIn(p, YOUTUBE);
    Upload upload;
    if (!portal || !ReadUpload(portal, uri, upload))
        return nullptr;
    Video* video = AddVideo(portal, upload, message, description);
    for (int32_t i = 0; i < tagCount; ++i)
        video->tags.push_back(In(tags[i]));
    return video;
}

EXPORT int32_t PORTAL_Dailymotion_uploadVideo(void* p, const char16_t* uri, const char16_t* message, const char16_t* description)
{
    Portal* portal = LoggedIn(p, DAILYMOTION);
    Upload upload;
    if (!portal || !ReadUpload(portal, uri, upload))
        return PFALSE;
    AddVideo(portal, upload, message, description);
    return PTRUE;
}

// ---- form post ----

EXPORT void* PORTAL_AshFormPost_uploadItem(void* p, const char16_t* uri)
{
    Portal* portal = LoggedIn(p, FORMPOST);
    Upload upload;
    if (!portal || !ReadUpload(portal, uri, upload))
        return nullptr;
    HttpResponse* response = new HttpResponse();
    response->status = 200;
    response->body = "received " + FileName(upload.path) + " (" + std::to_string(upload.size) + " bytes)";
    return response;
}

EXPORT char16_t* PORTAL_HttpResponse_getResponseAsString(void* r) { return As<HttpResponse>(r) ? Out(As<HttpResponse>(r)->body) : nullptr; }
EXPORT int32_t PORTAL_HttpResponse_getHttpStatusCode(void* r) { return As<HttpResponse>(r) ? As<HttpResponse>(r)->status : 0; }

// ---- Facebook ----

EXPORT void* PORTAL_Facebook_CreateAlbum(void* p, const char16_t* message, const char16_t* profileId)
{
    Portal* portal = LoggedIn(p, FACEBOOK);
    return portal ? NewAlbum(portal, In(message), "", In(profileId)) : nullptr;
}

EXPORT void* PORTAL_Facebook_GetAlbumList(void* p, const char16_t* profileId)
{
    Portal* portal = LoggedIn(p, FACEBOOK);
    return portal ? AlbumList(portal, In(profileId)) : nullptr;
}

// A photo is posted to the timeline; the post tells what was posted where.
EXPORT void* PORTAL_Facebook_UploadPhoto(void* p, const char16_t* uri, const char16_t* message, const char16_t* albumId)
{
    Portal* portal = LoggedIn(p, FACEBOOK);
    Upload upload;
    Photo* photo = portal ? UploadPhoto(portal, uri, "", In(albumId), upload) : nullptr;
    if (!photo)
        return nullptr;
    Album* album = FindAlbum(portal, In(albumId));
    Post* post = new Post();
    post->id = portal->NewId("post");
    post->message = In(message);
    post->name = photo->name;
    post->picture = std::string(PortalURIs[FACEBOOK]) + "photo/" + photo->id;
    post->link = album ? std::string(PortalURIs[FACEBOOK]) + "album/" + album->id : post->picture;
    post->caption = album ? album->name : "";
    post->description = photo->name + " (" + std::to_string(upload.size) + " bytes)";
    post->icon = std::string(PortalURIs[FACEBOOK]) + "icon/photo";
    post->type = "photo";
    post->created = post->updated = photo->created;
    portal->posts.insert(portal->posts.begin(), post);
    return photo;
}

// Newest first, a page at a time.
EXPORT void* PORTAL_Facebook_getPosts(void* p)
{
    Portal* portal = LoggedIn(p, FACEBOOK);
    if (!portal)
        return nullptr;
    PostsResult* result = new PostsResult();
    result->posts = portal->posts;
    return result;
}

EXPORT int32_t PORTAL_Facebook_GetPostsResult_fetchNextPage(void* r)
{
    PostsResult* result = As<PostsResult>(r);
    if (!result || result->page * POST_PAGE_SIZE >= result->posts.size())
        return PFALSE;
    result->page++;
    return result->page * POST_PAGE_SIZE < result->posts.size() ? PTRUE : PFALSE;
}

EXPORT int32_t PORTAL_Facebook_GetPostsResult_getPostCount(void* r)
{
    PostsResult* result = As<PostsResult>(r);
    if (!result || result->page * POST_PAGE_SIZE >= result->posts.size())
        return 0;
    return (int32_t)std::min(POST_PAGE_SIZE, result->posts.size() - result->page * POST_PAGE_SIZE);
}

EXPORT void* PORTAL_Facebook_GetPostsResult_getPost(void* r, int32_t index)
{
    if (index < 0 || index >= PORTAL_Facebook_GetPostsResult_getPostCount(r))
        return nullptr;
    PostsResult* result = As<PostsResult>(r);
    return result->posts[result->page * POST_PAGE_SIZE + index];
}

EXPORT int32_t PORTAL_Facebook_FacebookPost_IsFacebookPost(void* p) { return As<Post>(p) ? PTRUE : PFALSE; }
EXPORT char16_t* PORTAL_Facebook_FacebookPost_GetPictureURI(void* p) { return As<Post>(p) ? Out(As<Post>(p)->picture) : nullptr; }
EXPORT char16_t* PORTAL_Facebook_FacebookPost_GetLinkURI(void* p) { return As<Post>(p) ? Out(As<Post>(p)->link) : nullptr; }
EXPORT char16_t* PORTAL_Facebook_FacebookPost_GetCaption(void* p) { return As<Post>(p) ? Out(As<Post>(p)->caption) : nullptr; }
EXPORT char16_t* PORTAL_Facebook_FacebookPost_GetName(void* p) { return As<Post>(p) ? Out(As<Post>(p)->name) : nullptr; }
EXPORT char16_t* PORTAL_Facebook_FacebookPost_GetDescription(void* p) { return As<Post>(p) ? Out(As<Post>(p)->description) : nullptr; }
EXPORT char16_t* PORTAL_Facebook_FacebookPost_GetIconURI(void* p) { return As<Post>(p) ? Out(As<Post>(p)->icon) : nullptr; }
EXPORT char16_t* PORTAL_Facebook_FacebookPost_GetType(void* p) { return As<Post>(p) ? Out(As<Post>(p)->type) : nullptr; }

// ---- Picasa ----

EXPORT void* PORTAL_Picasa_CreateAlbum(void* p, const char16_t* title, const char16_t* description)
{
    Portal* portal = LoggedIn(p, PICASA);
    return portal ? NewAlbum(portal, In(title), In(description), "") : nullptr;
}

EXPORT void* PORTAL_Picasa_GetAlbumList(void* p)
{
    Portal* portal = LoggedIn(p, PICASA);
    return portal ? AlbumList(portal, "") : nullptr;
}

EXPORT void* PORTAL_Picasa_UploadPhoto(void* p, const char16_t* uri, const char16_t* title, const char16_t*, const char16_t* albumId)
{
    Portal* portal = LoggedIn(p, PICASA);
    Upload upload;
    return portal ? UploadPhoto(portal, uri, In(title), In(albumId), upload) : nullptr;
}

// ---- Discogs ----

EXPORT void* PORTAL_Discogs_createSearch(void* p) { return PortalOf(p, DISCOGS) ? new Search() : nullptr; }
EXPORT int32_t PORTAL_Discogs_Search_setType(void* s, const char16_t* v) { return SetField(s, &Search::type, v); }
EXPORT int32_t PORTAL_Discogs_Search_setQuery(void* s, const char16_t* v) { return SetField(s, &Search::query, v); }
EXPORT int32_t PORTAL_Discogs_Search_setTitle(void* s, const char16_t* v) { return SetField(s, &Search::title, v); }
EXPORT int32_t PORTAL_Discogs_Search_setReleaseTitle(void* s, const char16_t* v) { return SetField(s, &Search::releaseTitle, v); }
EXPORT int32_t PORTAL_Discogs_Search_setArtist(void* s, const char16_t* v) { return SetField(s, &Search::artist, v); }
EXPORT int32_t PORTAL_Discogs_Search_setFormat(void* s, const char16_t* v) { return SetField(s, &Search::format, v); }
EXPORT int32_t PORTAL_Discogs_Search_setTrack(void* s, const char16_t* v) { return SetField(s, &Search::track, v); }
EXPORT char16_t* PORTAL_Discogs_Search_normalize(const char16_t* text) { return Out(Normalize(In(text))); }

EXPORT void* PORTAL_Discogs_executeSearch(void* p, void* s)
{
    ClearError();
    Search* search = As<Search>(s);
    if (!PortalOf(p, DISCOGS) || !search || !LoadCatalogue())
        return nullptr;
    SearchResult* result = new SearchResult();
    for (const Release& release : Releases)
        if (Matches(*search, release))
            result->items.push_back(&release);
    return result;
}

EXPORT int32_t PORTAL_Discogs_SearchResult_getItemCount(void* r) { return As<SearchResult>(r) ? (int32_t)As<SearchResult>(r)->items.size() : 0; }

EXPORT void* PORTAL_Discogs_SearchResult_getItemAt(void* r, int32_t index)
{
    SearchResult* result = As<SearchResult>(r);
    if (!result || index < 0 || index >= (int32_t)result->items.size())
        return nullptr;
    SearchResultItem* item = new SearchResultItem();
    item->release = result->items[index];
    return item;
}

static const Release* ItemOf(void* item) { return As<SearchResultItem>(item) ? As<SearchResultItem>(item)->release : nullptr; }

EXPORT char16_t* PORTAL_Discogs_SearchResultItem_getTitle(void* i) { return ItemOf(i) ? Out(ItemOf(i)->artist + " - " + ItemOf(i)->title) : nullptr; }
EXPORT char16_t* PORTAL_Discogs_SearchResultItem_getYear(void* i) { return ItemOf(i) ? Out(ItemOf(i)->year) : nullptr; }
EXPORT char16_t* PORTAL_Discogs_SearchResultItem_getFirstGenre(void* i) { return ItemOf(i) ? Out(Split(ItemOf(i)->genre, ',')[0]) : nullptr; }
EXPORT char16_t* PORTAL_Discogs_SearchResultItem_getFirstStyle(void* i) { return ItemOf(i) ? Out(Split(ItemOf(i)->style, ',')[0]) : nullptr; }
EXPORT int32_t PORTAL_Discogs_SearchResultItem_getId(void* i) { return ItemOf(i) ? ItemOf(i)->id : 0; }

// Images are kept in a folder of the temp folder; the stand-in downloads nothing, so an image URI
// names the file that the cache holds for that release and index.
EXPORT void* PORTAL_Discogs_ImageManager_create(const char16_t* subFolder)
{
    const char* temp = getenv("TMPDIR");
    ImageManager* manager = new ImageManager();
    manager->folder = std::string(temp && *temp ? temp : "/tmp") + "/" + In(subFolder) + "/";
    mkdir(manager->folder.c_str(), 0755);
    return manager;
}

EXPORT char16_t* PORTAL_Discogs_ImageManager_getLocalTempFolderUri(void* m)
{
    return As<ImageManager>(m) ? Out("file://" + As<ImageManager>(m)->folder) : nullptr;
}

EXPORT char16_t* PORTAL_Discogs_ImageManager_getImage(void* m, int32_t releaseId, int32_t index)
{
    ClearError();
    ImageManager* manager = As<ImageManager>(m);
    if (!manager || !LoadCatalogue())
        return nullptr;
    const Release* release = FindRelease(releaseId);
    if (!release || index < 0 || index >= release->images)
        return Fail(REQUEST_FAILED, "No such image", "release " + std::to_string(releaseId) + " image " + std::to_string(index));
    return Out("file://" + manager->folder + std::to_string(releaseId) + "-" + std::to_string(index) + ".jpg");
}

EXPORT int32_t PORTAL_Discogs_ImageManager_clearCache(void* m)
{
    ImageManager* manager = As<ImageManager>(m);
    DIR* dir = manager ? opendir(manager->folder.c_str()) : nullptr;
    if (!dir)
        return PFALSE;
    while (dirent* entry = readdir(dir))
        if (entry->d_type == DT_REG)
            remove((manager->folder + entry->d_name).c_str());
    closedir(dir);
    return PTRUE;
}

// ---- FreeDB ----

EXPORT void* PORTAL_FreeDB_createQuery(void* p) { return PortalOf(p, FREEDB) ? new Query() : nullptr; }

EXPORT int32_t PORTAL_FreeDB_Query_addTrack(void* q, int64_t startBlock, int64_t lengthBlocks, int64_t)
{
    Query* query = As<Query>(q);
    if (!query)
        return PFALSE;
    query->tracks.push_back(Track { startBlock, lengthBlocks, "" });
    return PTRUE;
}

EXPORT void* PORTAL_FreeDB_query(void* p, void* q)
{
    ClearError();
    Query* query = As<Query>(q);
    if (!PortalOf(p, FREEDB) || !query || !LoadCatalogue())
        return nullptr;
    if (query->tracks.empty())
        return Fail(REQUEST_FAILED, "No tracks", "the query has no tracks");
    QueryResponse* response = new QueryResponse();
    std::string id = DiscId(query->tracks);
    for (const Disc& disc : Discs)
        if (disc.id == id)
            response->discs.push_back(&disc);
    return response;
}

EXPORT int32_t PORTAL_FreeDB_QueryResponse_getResultCount(void* r) { return As<QueryResponse>(r) ? (int32_t)As<QueryResponse>(r)->discs.size() : 0; }

EXPORT void* PORTAL_FreeDB_QueryResponse_getResult(void* r, int32_t index)
{
    QueryResponse* response = As<QueryResponse>(r);
    if (!response || index < 0 || index >= (int32_t)response->discs.size())
        return nullptr;
    DiscAnswer* answer = new DiscAnswer();
    answer->disc = response->discs[index];
    return answer;
}

static const Disc* DiscOf(void* answer) { return As<DiscAnswer>(answer) ? As<DiscAnswer>(answer)->disc : nullptr; }

// CDDB track titles of a compilation read "artist / title".
static std::string TrackPart(void* answer, int32_t index, bool artist)
{
    const Disc* disc = DiscOf(answer);
    if (!disc || index < 0 || index >= (int32_t)disc->tracks.size())
        return "";
    const std::string& title = disc->tracks[index].title;
    size_t slash = title.find(" / ");
    if (slash == std::string::npos)
        return artist ? disc->artist : title;
    return artist ? title.substr(0, slash) : title.substr(slash + 3);
}

EXPORT char16_t* PORTAL_FreeDB_QueryResult_getGenre(void* r) { return DiscOf(r) ? Out(DiscOf(r)->genre) : nullptr; }
EXPORT char16_t* PORTAL_FreeDB_QueryResult_getID(void* r) { return DiscOf(r) ? Out(DiscOf(r)->id) : nullptr; }
EXPORT char16_t* PORTAL_FreeDB_QueryResult_getArtist(void* r) { return DiscOf(r) ? Out(DiscOf(r)->artist) : nullptr; }
EXPORT char16_t* PORTAL_FreeDB_QueryResult_getAlbumName(void* r) { return DiscOf(r) ? Out(DiscOf(r)->album) : nullptr; }
EXPORT char16_t* PORTAL_FreeDB_QueryResult_getYear(void* r) { return DiscOf(r) ? Out(DiscOf(r)->year) : nullptr; }

EXPORT void* PORTAL_FreeDB_read(void* p, const char16_t* id, const char16_t* genre)
{
    ClearError();
    if (!PortalOf(p, FREEDB) || !LoadCatalogue())
        return nullptr;
    for (const Disc& disc : Discs)
        if (disc.id == Lower(In(id)) && disc.genre == Lower(In(genre)))
        {
            DiscAnswer* answer = new DiscAnswer();
            answer->disc = &disc;
            return answer;
        }
    return Fail(REQUEST_FAILED, "No such disc", In(genre) + " " + In(id));
}

EXPORT int32_t PORTAL_FreeDB_ReadResponse_getTrackCount(void* r) { return DiscOf(r) ? (int32_t)DiscOf(r)->tracks.size() : 0; }
EXPORT char16_t* PORTAL_FreeDB_ReadResponse_getArtist(void* r, int32_t index) { return DiscOf(r) ? Out(TrackPart(r, index, true)) : nullptr; }
EXPORT char16_t* PORTAL_FreeDB_ReadResponse_getTitle(void* r, int32_t index) { return DiscOf(r) ? Out(TrackPart(r, index, false)) : nullptr; }
EXPORT char16_t* PORTAL_FreeDB_ReadResponse_getYear(void* r) { return DiscOf(r) ? Out(DiscOf(r)->year) : nullptr; }
