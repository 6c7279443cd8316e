/*
 * Holds the exact text of the attribute names used for WMA tag fields, sorted into groups by
 * prefix: keys with no prefix, WM/, H2/, MM/, and the MusicIP, MusicBrainz, Acoustid and Discogs
 * namespaces. The class has no state and no methods. Each value is plain string data. Because
 * every member is a const, the C# compiler copies its value into each assembly that reads it. An
 * edited value therefore reaches those assemblies only after they are rebuilt.
 */
using System;

namespace ZalreLia.TagFormats.Wma
{
    /// <summary>
    /// Static and made only of consts, so the class cannot be instantiated and nothing in it can
    /// change at run time. Members are grouped by the prefix of their value, not by the tag field
    /// they describe.
    /// </summary>
    public static class WmaConstants
    {
        //System Attributes
        public const string WMF_SDKVersion = "WMFSDKVersion";
        public const string WMF_SDKNeeded = "WMFSDKNeeded";

        // win32 WM_ defines + Media Properties
        public const string WMF_ARTIST = "Author";
        public const string WMF_BITRATE = "Bitrate";
        public const string WMF_COPYRIGHT = "Copyright";
        public const string WMF_COPYRIGHT_URL = "CopyrightURL";
        public const string WMF_COMMENT = "Description";
        public const string WMF_DURATION = "Duration";
        public const string WMF_FILESIZE = "FileSize";
        public const string WMF_ISVBR = "IsVBR";
        public const string WMF_RATING = "Rating";                    // basically Explicit content
        public const string WMF_USER_RATING = "UserRating";
        public const string WMF_TITLE = "Title";

        // WM/ atributel from WMT SDK
        public const string WMF_ALBUM_ARTIST = "WM/AlbumArtist";
        public const string WMF_ALBUM_COVER_URL = "WM/AlbumCoverURL";
        public const string WMF_ALBUM_TITLE = "WM/AlbumTitle";
        public const string WMF_AUDIO_FILE_URL = "WM/AudioFileURL";
        public const string WMF_AUDIO_SOURCE_URL = "WM/AudioSourceURL";
        public const string WMF_AUTHOR_URL = "WM/AuthorURL";
        /// <summary>
        /// One of three BPM keys in this class, along with MM_BPM and WM_BPM_SHORT below. Each is a
        /// separate string, so the tempo can appear under any of the three names.
        /// </summary>
        public const string WMF_BPM = "WM/BeatsPerMinute";
        public const string WMF_CODEC = "WM/Codec";
        public const string WMF_COMPOSER = "WM/Composer";
        public const string WMF_CONDUCTOR = "WM/Conductor";
        public const string WMF_ENCODED_BY = "WM/EncodedBy";
        public const string WMF_ENCODING_SETTINGS = "WM/EncodingSettings";
        public const string WMF_ENCODING_TIME = "WM/EncodingTime";
        public const string WMF_GENRE = "WM/Genre";
        public const string WMF_INITIAL_KEY = "WM/InitialKey";
        public const string WMF_ISRC = "WM/ISRC";
        public const string WMF_LANGUAGE = "WM/Language";
        public const string WMF_LYRICS = "WM/Lyrics";
        public const string WMF_MODIFIED_BY = "WM/ModifiedBy";
        public const string WMF_MOOD = "WM/Mood";
        public const string WMF_ORIGINAL_ALBUMTITLE = "WM/OriginalAlbumTitle";
        public const string WMF_ORIGINAL_ARTIST = "WM/OriginalArtist";
        public const string WMF_ORIGINAL_FILENAME = "WM/OriginalFilename";
        public const string WMF_ORIGINAL_LYRICIST = "WM/OriginalLyricist";
        public const string WMF_ORIGINAL_RELEASEYEAR = "WM/OriginalReleaseYear";
        public const string WMF_PART_OF_SET = "WM/PartOfSet";
        public const string WMF_PICTURE = "WM/Picture";
        public const string WMF_PRODUCER = "WM/Producer";
        public const string WMF_PUBLISHER = "WM/Publisher";
        public const string WMF_SUBTITLE = "WM/SubTitle";
        /// <summary>
        /// WM/TrackNumber and WM/Track on the next line are two distinct keys. Nothing here derives
        /// one from the other.
        /// </summary>
        public const string WMF_TRACKNUMBER = "WM/TrackNumber";
        public const string WMF_TRACK = "WM/Track";
        public const string WMF_WRITER = "WM/Writer";
        public const string WMF_YEAR = "WM/Year";
        public const string WMF_CONTENTGROUPDESCRIPTION = "WM/ContentGroupDescription";
        public const string WMF_ALBUM_SORT_ORDER = "WM/AlbumSortOrder";
        public const string WMF_ARTIST_SORT_ORDER = "WM/ArtistSortOrder";
        public const string WMF_TITLE_SORT_ORDER = "WM/TitleSortOrder";
        public const string WMF_TEXT = "WM/Text";                     // not listed in SDK

        // Additional WM/ atributes from SDK example
        public const string WMF_SHARED_USER_RATING = "WM/SharedUserRating";

        // WMP space H2/ attributes
        public const string WMF_H2_BAND_ORCHESTRA = "H2/BandOrchestra"; // Band or Orchestra Name
        public const string WMF_H2_FEATURED_ARTIST = "H2/FeaturedArtist";
        /// <summary>
        /// Despite the H2 in its name, this value uses the WM/ prefix, as WMF_H2_MEDIA does further
        /// down. Sorting by constant name and sorting by key prefix therefore give different sets.
        /// </summary>
        public const string WMF_H2_ALBUM_SUBTITLE = "WM/SetSubTitle";
        public const string WMF_H2_RATING = "H2/Rating";               // in old file it stores rating1
        public const string WMF_H2_RELYEAR = "H2/ReleaseYear";
        public const string WMF_H2_RECYEAR = "H2/RecordingYear";
        public const string WMF_H2_RELTYPE = "H2/ReleaseType";
        public const string WMF_H2_OBSCURE = "H2/Obscure";
        public const string WMF_H2_PREFERENCE = "H2/Preference";
        public const string WMF_H2_MULTIPLE_ARTISTS = "H2/MultipleArtists";
        public const string WMF_H2_SITUATION = "H2/Situation";
        public const string WMF_H2_STUDIO = "H2/Studio";
        public const string WMF_H2_TEMPO = "H2/Tempo";
        public const string WMF_H2_ALBUM_ARTIST = "H2/AlbumArtist";
        /// <summary>
        /// Differs from WMF_H2_ALBUM_ARTIST on the line above only by the "So" suffix, so the two
        /// must not be swapped.
        /// </summary>
        public const string WMF_H2_ALBUM_ARTIST_SO = "H2/AlbumArtistSo"; //Album Artist Sort Order used by iTunes
        public const string WMF_H2_BIOGRAPHY = "H2/Biography";
        public const string WMF_H2_PART_OF_SERIES = "H2/PartOfSeries";
        public const string WMF_H2_SUBTRACKS = "H2/Subtracks";
        public const string WMF_H2_TAGGING_TIME = "H2/TaggingTime";
        public const string WMF_H2_QUALITY = "H2/Quality";
        public const string WMF_H2_ALBUM_GUID = "H2/AlbumGUID";           // APEv2 Extn
        public const string WMF_H2_MEDIA = "WM/Media";
        public const string WMF_H2_FILE_OWNER = "H2/FileOwner";
        public const string WMF_H2_PRODUCED_NOTICE = "H2/ProducedNotice";
        public const string WMF_H2_PUBLISHER_URL = "H2/PublisherURL";
        public const string WMF_H2_RADIOSTATION_URL = "H2/RadioStationURL";
        public const string WMF_H2_TIPL = "H2/IPL";
        public const string WMF_H2_TMCL = "H2/MCL";
        public const string WMF_H2_CATALOG_NUMBER = "H2/Catalog";
        /// <summary>
        /// Ten numbered custom keys, Custom1 through Custom10. The number is part of the key text,
        /// so "H2/Custom1" is a prefix of "H2/Custom10". A match on the start of the string alone
        /// would take the one for the other.
        /// </summary>
        public const string WMF_H2_CUSTOM_1 = "H2/Custom1";
        public const string WMF_H2_CUSTOM_2 = "H2/Custom2";
        public const string WMF_H2_CUSTOM_3 = "H2/Custom3";
        public const string WMF_H2_CUSTOM_4 = "H2/Custom4";
        public const string WMF_H2_CUSTOM_5 = "H2/Custom5";
        public const string WMF_H2_CUSTOM_6 = "H2/Custom6";
        public const string WMF_H2_CUSTOM_7 = "H2/Custom7";
        public const string WMF_H2_CUSTOM_8 = "H2/Custom8";
        public const string WMF_H2_CUSTOM_9 = "H2/Custom9";
        public const string WMF_H2_CUSTOM_10 = "H2/Custom10";
        public const string WMF_H2_ALBUM_VERSION = "H2/AlbumVersion";        // Version of the original album
        /// <summary>
        /// This key and the media type on the next line carry no slash prefix, like the system and
        /// media property keys near the top.
        /// </summary>
        public const string WMF_SOURCE_URL = "SourceURL";       // redundant - same as WMF_AUDIO_FILE_URL 
        public const string WMF_MEDIA_TYPE = "MediaType";       // type of the file eg MP3

        // Beat per minute (Integer), alternative attribute names
        public const string MM_BPM = "MM/BPM";
   
        public const string WM_BPM_SHORT = "WM/BPM";

        // Musicip/MusicBrainz attributes
        public const string WMF_PUID = "MusicIP/PUID";
        /// <summary>
        /// The MusicBrainz keys contain a space before "Id", and that space is part of the exact
        /// key text. "MusicBrainz/Track Id" names the recording.
        /// </summary>
        public const string WMF_MUSICBRAINZ_ARTIST = "MusicBrainz/Artist Id";
        public const string WMF_MUSICBRAINZ_ALBUM = "MusicBrainz/Album Id";
        public const string WMF_ACOUSTID_ID = "Acoustid/Id";
        public const string WMF_ACOUSTID_FINGERPRINT = "Acoustid/Fingerprint";
        public const string WMF_MUSICBRAINZ_RECORDING = "MusicBrainz/Track Id";
        /// <summary>
        /// Unlike the other identifiers in this group, this key has no namespace prefix and ends in
        /// "DiscID" with no space.
        /// </summary>
        public const string WMF_ACCURATE_RIP_ID = "AccurateRipDiscID";

        // Discogs
        public const string WMF_DISCOGS_RELEASE_ID = "Discogs/Release Id";
        public const string WMF_DISCOGS_ARTIST_ID = "Discogs/Artist Id";
         

    }
}
