// Stand-in for the native amf2_mediainfo.dll behind 002_Amf2MediainfoInterop, built on Debian's libmediainfo.
#include <MediaInfo/MediaInfo.h>
#include <cctype>
#include <cstdint>
#include <cstdlib>
#include <cstring>
#include <cwchar>
#include <locale.h>
#include <string>
#include <vector>

using namespace MediaInfoLib;

#define EXPORT extern "C" __attribute__((visibility("default")))

namespace
{
    struct MediaFile;

    struct Stream
    {
        MediaFile* file;
        stream_t kind;
        size_t number;
    };

    struct MediaFile
    {
        MediaInfo info;
        std::vector<Stream*> video;
        std::vector<Stream*> audio;
    };

    // Values of 002's MediaFile.MediaFormats and Stream.CodecIDs.
    enum Format { FORMAT_UNKNOWN, FORMAT_MATROSKA, FORMAT_MPEG4, FORMAT_MPEG_VIDEO, FORMAT_BDAV, FORMAT_WINDOWS_MEDIA,
                  FORMAT_MPEG_AUDIO, FORMAT_FLAC, FORMAT_OGG, FORMAT_WAVE, FORMAT_AC3, FORMAT_AIFF, FORMAT_AMR, FORMAT_AUDIO_DTS };
    enum Codec { CODEC_UNKNOWN, CODEC_AVC, CODEC_AAC, CODEC_PCM, CODEC_MPEG_VIDEO, CODEC_MPEG_AUDIO, CODEC_VC1, CODEC_WMA,
                 CODEC_AC3, CODEC_MPEG4, CODEC_FLAC, CODEC_VORBIS, CODEC_AUDIO_MP3, CODEC_AUDIO_MP2, CODEC_AMR };

    // UTF-16 from managed code to UTF-8.
    std::string ToUtf8(const char16_t* text)
    {
        std::string out;
        for (; text && *text; ++text)
        {
            uint32_t c = *text;
            if (c >= 0xD800 && c < 0xDC00 && text[1] >= 0xDC00 && text[1] < 0xE000)
                c = 0x10000 + ((c - 0xD800) << 10) + (*++text - 0xDC00);
            if (c < 0x80)
                out += (char)c;
            else if (c < 0x800)
                out += {(char)(0xC0 | c >> 6), (char)(0x80 | (c & 0x3F))};
            else if (c < 0x10000)
                out += {(char)(0xE0 | c >> 12), (char)(0x80 | (c >> 6 & 0x3F)), (char)(0x80 | (c & 0x3F))};
            else
                out += {(char)(0xF0 | c >> 18), (char)(0x80 | (c >> 12 & 0x3F)), (char)(0x80 | (c >> 6 & 0x3F)), (char)(0x80 | (c & 0x3F))};
        }
        return out;
    }

    // UTF-8 to the 4-byte wchar_t text that libmediainfo takes.
    String ToWide(const std::string& text)
    {
        String out;
        for (size_t i = 0; i < text.size();)
        {
            unsigned char b = text[i];
            int extra = b >= 0xF0 ? 3 : b >= 0xE0 ? 2 : b >= 0xC0 ? 1 : 0;
            uint32_t c = extra ? b & (0x3F >> extra) : b;
            for (++i; extra-- > 0 && i < text.size(); ++i)
                c = c << 6 | (text[i] & 0x3F);
            out += (wchar_t)c;
        }
        return out;
    }

    // A file: URI (percent-escaped) or a plain path, as a path.
    String ToPath(const char16_t* uri)
    {
        std::string text = ToUtf8(uri);
        if (text.compare(0, 5, "file:") != 0)
            return ToWide(text);
        text.erase(0, 5);
        if (text.compare(0, 11, "//localhost") == 0)
            text.erase(0, 11);
        else if (text.compare(0, 2, "//") == 0)
            text.erase(0, 2);
        std::string path;
        for (size_t i = 0; i < text.size(); ++i)
        {
            if (text[i] == '%' && i + 2 < text.size() && isxdigit((unsigned char)text[i + 1]) && isxdigit((unsigned char)text[i + 2]))
            {
                path += (char)strtol(text.substr(i + 1, 2).c_str(), nullptr, 16);
                i += 2;
            }
            else
                path += text[i];
        }
        return ToWide(path);
    }

    // A malloc'd UTF-16 copy that the managed side frees; none for empty text.
    char16_t* ToNative(const String& text)
    {
        if (text.empty())
            return nullptr;
        std::u16string out;
        for (wchar_t w : text)
        {
            uint32_t c = (uint32_t)w;
            if (c >= 0x10000)
            {
                out += (char16_t)(0xD800 + ((c - 0x10000) >> 10));
                out += (char16_t)(0xDC00 + ((c - 0x10000) & 0x3FF));
            }
            else
                out += (char16_t)c;
        }
        char16_t* copy = (char16_t*)malloc((out.size() + 1) * sizeof(char16_t));
        memcpy(copy, out.c_str(), (out.size() + 1) * sizeof(char16_t));
        return copy;
    }

    String Get(const Stream* stream, const wchar_t* field)
    {
        return stream->file->info.Get(stream->kind, stream->number, field);
    }

    // The leading number of a field such as "44100" or "2 / 1"; 0 if none.
    double Number(const String& text)
    {
        return wcstod(text.c_str(), nullptr);
    }

    // Opens the file under a UTF-8 locale on this thread only, since libmediainfo turns the wide path into a
    // byte path through the current locale.
    bool Open(MediaInfo& info, const char16_t* uri)
    {
        if (!uri)
            return false;
        locale_t utf8 = newlocale(LC_CTYPE_MASK, "C.UTF-8", (locale_t)0);
        locale_t previous = utf8 ? uselocale(utf8) : (locale_t)0;
        bool opened = info.Open(ToPath(uri)) != 0;
        if (utf8)
        {
            uselocale(previous);
            freelocale(utf8);
        }
        return opened;
    }

    std::vector<Stream*> MakeStreams(MediaFile* file, stream_t kind)
    {
        std::vector<Stream*> streams;
        for (size_t i = 0; i < file->info.Count_Get(kind); ++i)
            streams.push_back(new Stream{file, kind, i});
        return streams;
    }
}

EXPORT void* amf2_mediainfo_createMediaFile(const char16_t* uri)
{
    MediaFile* file = new MediaFile();
    if (!Open(file->info, uri))
    {
        delete file;
        return nullptr;
    }
    file->video = MakeStreams(file, Stream_Video);
    file->audio = MakeStreams(file, Stream_Audio);
    return file;
}

// Seconds.
EXPORT double amf2_mediainfo_mediafile_getDuration(MediaFile* file)
{
    return Number(file->info.Get(Stream_General, 0, L"Duration")) / 1000.0;
}

EXPORT int amf2_mediainfo_mediafile_getFormat(MediaFile* file)
{
    String format = file->info.Get(Stream_General, 0, L"Format");
    static const struct { const wchar_t* name; Format value; } formats[] = {
        {L"Matroska", FORMAT_MATROSKA}, {L"WebM", FORMAT_MATROSKA}, {L"MPEG-4", FORMAT_MPEG4}, {L"MPEG-PS", FORMAT_MPEG_VIDEO},
        {L"MPEG-TS", FORMAT_MPEG_VIDEO}, {L"MPEG Video", FORMAT_MPEG_VIDEO}, {L"BDAV", FORMAT_BDAV},
        {L"Windows Media", FORMAT_WINDOWS_MEDIA}, {L"MPEG Audio", FORMAT_MPEG_AUDIO}, {L"FLAC", FORMAT_FLAC}, {L"Ogg", FORMAT_OGG},
        {L"Wave", FORMAT_WAVE}, {L"AC-3", FORMAT_AC3}, {L"AIFF", FORMAT_AIFF}, {L"AMR", FORMAT_AMR}, {L"DTS", FORMAT_AUDIO_DTS}};
    for (const auto& f : formats)
        if (format == f.name)
            return f.value;
    return FORMAT_UNKNOWN;
}

EXPORT char16_t* amf2_mediainfo_mediafile_getAlbumName(MediaFile* file)
{
    return ToNative(file->info.Get(Stream_General, 0, L"Album"));
}

EXPORT char16_t* amf2_mediainfo_mediafile_getArtistName(MediaFile* file)
{
    return ToNative(file->info.Get(Stream_General, 0, L"Performer"));
}

EXPORT char16_t* amf2_mediainfo_mediafile_getTrackPosition(MediaFile* file)
{
    return ToNative(file->info.Get(Stream_General, 0, L"Track/Position"));
}

EXPORT char16_t* amf2_mediainfo_mediafile_getTrackName(MediaFile* file)
{
    String name = file->info.Get(Stream_General, 0, L"Track");
    return ToNative(name.empty() ? file->info.Get(Stream_General, 0, L"Title") : name);
}

EXPORT char16_t* amf2_mediainfo_mediafile_getGenre(MediaFile* file)
{
    return ToNative(file->info.Get(Stream_General, 0, L"Genre"));
}

EXPORT char16_t* amf2_mediainfo_mediafile_getRecordedDate(MediaFile* file)
{
    return ToNative(file->info.Get(Stream_General, 0, L"Recorded_Date"));
}

// The file's own extension if the format lists it, else the format's first one.
EXPORT char16_t* amf2_mediainfo_mediafile_getCommonFileExtension(MediaFile* file)
{
    String own = file->info.Get(Stream_General, 0, L"FileExtension");
    String list = L" " + file->info.Get(Stream_General, 0, L"Format/Extensions") + L" ";
    if (!own.empty() && list.find(L" " + own + L" ") != String::npos)
        return ToNative(own);
    return ToNative(list.substr(1, list.find(L' ', 1) - 1));
}

EXPORT int amf2_mediainfo_mediafile_getVideoStreamCount(MediaFile* file)
{
    return (int)file->video.size();
}

EXPORT int amf2_mediainfo_mediafile_getAudioStreamCount(MediaFile* file)
{
    return (int)file->audio.size();
}

EXPORT Stream* amf2_mediainfo_mediafile_getVideoStream(MediaFile* file, int index)
{
    return index >= 0 && index < (int)file->video.size() ? file->video[index] : nullptr;
}

EXPORT Stream* amf2_mediainfo_mediafile_getAudioStream(MediaFile* file, int index)
{
    return index >= 0 && index < (int)file->audio.size() ? file->audio[index] : nullptr;
}

EXPORT int amf2_mediainfo_stream_getCodecID(Stream* stream)
{
    String format = Get(stream, L"Format");
    String profile = Get(stream, L"Format_Profile");
    if (format == L"MPEG Audio")
        return profile == L"Layer 3" ? CODEC_AUDIO_MP3 : profile == L"Layer 2" ? CODEC_AUDIO_MP2 : CODEC_MPEG_AUDIO;
    static const struct { const wchar_t* name; Codec value; } codecs[] = {
        {L"AVC", CODEC_AVC}, {L"AAC", CODEC_AAC}, {L"PCM", CODEC_PCM}, {L"MPEG Video", CODEC_MPEG_VIDEO}, {L"VC-1", CODEC_VC1},
        {L"WMA", CODEC_WMA}, {L"AC-3", CODEC_AC3}, {L"MPEG-4 Visual", CODEC_MPEG4}, {L"FLAC", CODEC_FLAC},
        {L"Vorbis", CODEC_VORBIS}, {L"AMR", CODEC_AMR}};
    for (const auto& c : codecs)
        if (format == c.name)
            return c.value;
    return CODEC_UNKNOWN;
}

// The stream's place in the container (the last part of "StreamOrder"), else its place among its kind.
EXPORT int amf2_mediainfo_stream_getIndex(Stream* stream)
{
    String order = Get(stream, L"StreamOrder");
    size_t dash = order.rfind(L'-');
    return order.empty() ? (int)stream->number : (int)Number(order.substr(dash == String::npos ? 0 : dash + 1));
}

// Seconds.
EXPORT double amf2_mediainfo_stream_getDuration(Stream* stream)
{
    return Number(Get(stream, L"Duration")) / 1000.0;
}

EXPORT int amf2_mediainfo_videostream_getWidth(Stream* stream)
{
    return (int)Number(Get(stream, L"Width"));
}

EXPORT int amf2_mediainfo_videostream_getHeight(Stream* stream)
{
    return (int)Number(Get(stream, L"Height"));
}

// The display aspect as "16:9"-like text split in two, else the ratio over 1, else width over height.
static void DisplayAspect(Stream* stream, double& num, double& den)
{
    String text = Get(stream, L"DisplayAspectRatio/String");
    size_t colon = text.find(L':');
    double ratio = Number(Get(stream, L"DisplayAspectRatio"));
    if (colon != String::npos)
    {
        num = Number(text.substr(0, colon));
        den = Number(text.substr(colon + 1));
    }
    else if (ratio > 0)
    {
        num = ratio;
        den = 1;
    }
    else
    {
        num = amf2_mediainfo_videostream_getWidth(stream);
        den = amf2_mediainfo_videostream_getHeight(stream);
    }
}

EXPORT double amf2_mediainfo_videostream_getDisplayAspectNum(Stream* stream)
{
    double num, den;
    DisplayAspect(stream, num, den);
    return num;
}

EXPORT double amf2_mediainfo_videostream_getDisplayAspectDen(Stream* stream)
{
    double num, den;
    DisplayAspect(stream, num, den);
    return den;
}

EXPORT int amf2_mediainfo_audiostream_getSampleRate(Stream* stream)
{
    return (int)Number(Get(stream, L"SamplingRate"));
}

EXPORT int amf2_mediainfo_audiostream_getChannelCount(Stream* stream)
{
    return (int)Number(Get(stream, L"Channel(s)"));
}

// 0 when the stream states no bit depth (most lossy codecs).
EXPORT int amf2_mediainfo_audiostream_getBytesPerSample(Stream* stream)
{
    return ((int)Number(Get(stream, L"BitDepth")) + 7) / 8;
}

EXPORT char16_t* amf2_mediainfo_fetchMediaInfoForLogging(const char16_t* uri)
{
    MediaInfo info;
    if (!Open(info, uri))
        return nullptr;
    return ToNative(info.Inform());
}
