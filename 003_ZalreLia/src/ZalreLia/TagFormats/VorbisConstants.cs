/*
 * Collects string constants used as Vorbis comment field names and related markers. Many fields
 * appear under several names, such as an unprefixed name beside an H2_ variant, an _OLD spelling
 * or another spelling with spaces or prefixes. The class only holds the text.
 */
namespace ZalreLia.TagFormats {
    public static class VorbisConstants {
        /// <summary>
        /// Character code 3, placed before "vorbis" in VORBIS_TAG_ID.
        /// </summary>
        private const char CHR_3 = '\x03';
        public const string VORBIS_OGG_VENDOR = "Xiph.Org libVorbis I 20020717";
        /// <summary>
        /// ReplayGain field names: gain and peak are separate fields for track and album, plus a
        /// reference loudness.
        /// </summary>
        public const string OGG_REPLAYGAIN_TRACK_PEAK = "REPLAYGAIN_TRACK_PEAK";
        public const string OGG_REPLAYGAIN_TRACK_GAIN = "REPLAYGAIN_TRACK_GAIN";
        public const string OGG_REPLAYGAIN_ALBUM_PEAK = "REPLAYGAIN_ALBUM_PEAK";
        public const string OGG_REPLAYGAIN_ALBUM_GAIN = "REPLAYGAIN_ALBUM_GAIN";
        public const string OGG_REPLAYGAIN_REFERENCE_LOUDNESS = "REPLAYGAIN_REFERENCE_LOUDNESS";


        /// <summary>
        /// The lowercase form ends with the = separator of a NAME=value entry, so it matches the
        /// start of a raw entry. The _KEY form is the bare uppercase name.
        /// </summary>
        public const string C_COVERART = "coverart=";
        public const string C_COVERART_KEY = "COVERART";
        public const int C_OGG_BLOCK_LENGTH = 44;
        public const int C_OGG_SEGMENT_SIZE = 4379;
        /// <summary>
        /// Same pairing as the cover art constants: lyrics= with the separator and LYRICS without.
        /// LYRICS also equals OGG_LYRICS_ID.
        /// </summary>
        public const string C_LYRICS = "lyrics=";
        public const string C_LYRICS_KEY = "LYRICS";

        /// <summary>
        /// KEY_ARTIST and OGG_ARTIST_ID hold the same ARTIST text, so either can be used.
        /// </summary>
        public const string KEY_ARTIST = "ARTIST";
        public const string OGG_ARTIST_ID = "ARTIST";
        public const string OGG_TITLE_ID = "TITLE";
        public const string OGG_ISRC = "ISRC";
        public const string OGG_ALBUM_ID = "ALBUM";
        public const string OGG_COMMENT_ID = "COMMENT";
        public const string OGG_GENRE_ID = "GENRE";
        public const string OGG_LYRICS_ID = "LYRICS";
        public const string OGG_PART = "PART";
        public const string OGG_SUBTITLE = "SUBTITLE";
        /// <summary>
        /// Four spellings of the album artist field: with a space, without it, with the H2_ prefix,
        /// and with a WM/ prefix.
        /// </summary>
        public const string OGG_ALBUM_ARTIST = "ALBUM ARTIST";
        public const string OGG_ALBUM_ARTIST_SAGE = "ALBUMARTIST";
        public const string OGG_H2_ALBUM_ARTIST = "H2_ALBUM_ARTIST";
        public const string OGG_DBPOWERAMP_ALBUM_ARTIST = "WM/ALBUMARTIST";
        public const string OGG_VERSION_ID = "VERSION";

        /// <summary>
        /// A multi-word field name containing spaces and commas, listed beside REMIXEDBY. Vorbis
        /// field names may contain spaces but not the = sign.
        /// </summary>
        public const string OGG_DB_POWERAMP_REMIX = "INTERPRETED, REMIXED, OR OTHERWISE MODIFIED BY";
        public const string OGG_REMIXEDBY = "REMIXEDBY";


        /// <summary>
        /// Sort order fields. ARTISTSORT pairs with an _OLD ARTISTSORTORDER spelling, and album,
        /// artist and title sort each have a short H2_ form (H2_ASO, H2_ARSO, H2_TSO).
        /// </summary>
        public const string OGG_ALBUMSORTORDER = "ALBUMSORTORDER";
        public const string OGG_H2_ALBUM_SORT_ORDER = "H2_ASO";
        public const string OGG_ARTISTSORTORDER = "ARTISTSORT";
        public const string OGG_ARTISTSORTORDER_OLD = "ARTISTSORTORDER";
        public const string OGG_H2_ARTIST_SORT_ORDER = "H2_ARSO";
        public const string OGG_TITLESORTORDER = "TITLESORTORDER";
        public const string OGG_H2_TITLE_SORT_ORDER = "H2_TSO";

        public const string OGG_ENSEMBLE = "ENSEMBLE";

        public const string OGG_BIOGRAPHY = "BIOGRAPHY";
        public const string OGG_H2_BIOGRAPHY = "H2_BIO";

        public const string OGG_BPM = "BPM";
        public const string OGG_COMPOSER = "COMPOSER";
        public const string OGG_CONDUCTOR = "CONDUCTOR";
        public const string OGG_COPYRIGHT_ID = "COPYRIGHT";
        /// <summary>
        /// OGG_ENCODED_BY_EX and OGG_ENCODED_BY_EX_EX hold the identical text ENCODED BY, so they
        /// match the same field; only the hyphen differs from OGG_ENCODED_BY.
        /// </summary>
        public const string OGG_ENCODED_BY = "ENCODED-BY";
        public const string OGG_ENCODED_BY_EX = "ENCODED BY";
        public const string OGG_ENCODED_BY_EX_EX = "ENCODED BY";
        public const string OGG_LYRICIST = "LYRICIST";
        public const string OGG_MOOD = "MOOD";
        public const string OGG_ORIGINALFILENAME = "ORIGINALFILENAME";
        public const string OGG_H2_ORIGINAL_FILENAME = "H2_ORIGINAL_FILENAME";
        public const string OGG_PREFERENCE = "PREFERENCE";
        public const string OGG_H2_PREFERENCE = "H2_PREFERENCE";
        public const string OGG_PUBLISHER = "PUBLISHER";
        /// <summary>
        /// Same text as OGG_ORGANIZATION_ID further down.
        /// </summary>
        public const string OGG_ORGANIZATION = "ORGANIZATION";

        public const string OGG_SITUATION = "SITUATION";
        public const string OGG_H2_SITUATION = "H2_SITUATION";
        public const string OGG_LOCATION_ID = "LOCATION";
        public const string OGG_TEMPO = "TEMPO";
        public const string OGG_H2_TEMPO = "H2_TEMPO";
        public const string OGG_ORIGINALTITLE = "ORIGINALTITLE";
        public const string OGG_H2_ORIGINAL_TITLE = "H2_ORIGINAL_TITLE";
        public const string OGG_ORIGINAL_ARTIST = "ORIGINALARTIST";
        public const string OGG_H2_ORIGINAL_ARTIST = "H2_ORIGINAL_ARTIST";
        public const string OGG_AUTHOR_URL = "AUTHORURL";
        public const string OGG_AUDIO_FILE_URL = "AUDIOFILEURL";
        public const string OGG_ORIGINALLYRICIST = "ORIGINALLYRICIST";
        public const string OGG_H2_ORIGINAL_LYRICIST = "H2_ORIGINAL_LYRICIST";
        public const string OGG_LANGUAGE = "LANGUAGE";
        public const string OGG_H2_LANGUAGE = "H2_LANGUAGE";
        /// <summary>
        /// Unlike most H2_ names, this constant's value lacks the prefix, and its _OLD partner
        /// holds the prefixed H2_ spelling. The CUSTOM, OBSCURE, RELEASE_TYPE, TAGGING_TIME and
        /// QUALITY pairs follow the same pattern.
        /// </summary>
        public const string OGG_H2_PART_OF_SERIES = "PART_OF_SERIES";
        public const string OGG_H2_PART_OF_SERIES_OLD = "H2_PART_OF_SERIES";
        public const string OGG_H2_SUBTRACKS = "H2_SUBTRACKS";
        public const string OGG_ALBUM_SUBTITLE = "ALBUMSUBTITLE";
        public const string OGG_H2_ALBUM_SUBTITLE = "H2_ALBUM_SUBTITLE";
        public const string OGG_ALBUM_VERSION = "ALBUMVERSION";
        public const string OGG_H2_ALBUM_GUID = "H2_ALBUM_GUID";
        /// <summary>
        /// Two names for the source media field: SOURCEMEDIA and the shorter SOURCE.
        /// </summary>
        public const string OGG_SOURCEMEDIA = "SOURCEMEDIA";
        public const string OGG_SOURCEMEDIA_EX = "SOURCE";
        public const string OGG_ENCODING = "ENCODING";
        /// <summary>
        /// ALBUMARTISTSORT has an _OLD ALBUMARTISTSORTORDER spelling and a long H2_ form.
        /// </summary>
        public const string OGG_ALBUMARTISTSORTORDER = "ALBUMARTISTSORT";
        public const string OGG_ALBUMARTISTSORTORDER_OLD = "ALBUMARTISTSORTORDER";
        public const string OGG_H2_ALBUM_ARTIST_SO = "H2_ALBUM_ARTIST_SORT_ORDER";

        /// <summary>
        /// Ten custom slots; each number has an unprefixed CUSTOM_n value and an _OLD H2_CUSTOM_n
        /// value.
        /// </summary>
        public const string OGG_H2_CUST_1 = "CUSTOM_1";
        public const string OGG_H2_CUST_1_OLD = "H2_CUSTOM_1";
        public const string OGG_H2_CUST_2 = "CUSTOM_2";
        public const string OGG_H2_CUST_2_OLD = "H2_CUSTOM_2";
        public const string OGG_H2_CUST_3 = "CUSTOM_3";
        public const string OGG_H2_CUST_3_OLD = "H2_CUSTOM_3";
        public const string OGG_H2_CUST_4 = "CUSTOM_4";
        public const string OGG_H2_CUST_4_OLD = "H2_CUSTOM_4";
        public const string OGG_H2_CUST_5 = "CUSTOM_5";
        public const string OGG_H2_CUST_5_OLD = "H2_CUSTOM_5";
        public const string OGG_H2_CUST_6 = "CUSTOM_6";
        public const string OGG_H2_CUST_6_OLD = "H2_CUSTOM_6";
        public const string OGG_H2_CUST_7 = "CUSTOM_7";
        public const string OGG_H2_CUST_7_OLD = "H2_CUSTOM_7";
        public const string OGG_H2_CUST_8 = "CUSTOM_8";
        public const string OGG_H2_CUST_8_OLD = "H2_CUSTOM_8";
        public const string OGG_H2_CUST_9 = "CUSTOM_9";
        public const string OGG_H2_CUST_9_OLD = "H2_CUSTOM_9";
        public const string OGG_H2_CUST_10 = "CUSTOM_10";
        public const string OGG_H2_CUST_10_OLD = "H2_CUSTOM_10";

        public const string OGG_INITIALKEY = "INITIALKEY";
        public const string OGG_PUID = "MUSICIP_PUID";
        public const string OGG_CONTENTGROUPDESCRIPTION = "CONTENTGROUPDESCRIPTION";
        /// <summary>
        /// Differs from CONTENTGROUPDESCRIPTION only in the CONTENCT spelling, so entries written
        /// that way have a name of their own.
        /// </summary>
        public const string OGG_OLD_CONTENCTGROUPDESCRIPTION = "CONTENCTGROUPDESCRIPTION";
        public const string OGG_H2_CONTENT_GROUP_DESCRIPTION = "H2_CONTENTGROUPDESCRIPTION";
        public const string OGG_COMMERCIALURL = "COMMERCIALURL";
        public const string OGG_H2_COMMERCIAL_URL = "H2_COMMERCIAL_URL";
        public const string OGG_RADIOSTATION_URL = "RADIOSTATIONURL";
        public const string OGG_PUBLISHERURL = "PUBLISHERURL";
        public const string OGG_H2_PUBLISHER_URL = "H2_PUBLISHERURL";
        /// <summary>
        /// Involved people and musician credits each pair a descriptive name with an H2_ form whose
        /// value reuses the ID3v2 frame keys TIPL and TMCL.
        /// </summary>
        public const string OGG_INVOLVEDPEOPLES = "INVOLVEDPEOPLES";
        public const string OGG_H2_TIPL = "H2_TIPL";
        public const string OGG_MUSICIANCREDITS = "MUSICIANCREDITS";
        public const string OGG_H2_TMCL = "H2_TMCL";
        public const string OGG_FILEOWNER = "FILEOWNER";
        public const string OGG_H2_FILEOWNER = "H2_FILEOWNER";
        public const string OGG_PRODUCED_NOTICE = "PRODUCEDNOTICE";
        public const string OGG_H2_PRODUCED_NOTICE = "H2_PRODUCEDNOTICE";
        /// <summary>
        /// Catalog number appears as LABELNO, as CATALOG NUMBER with a space, and as
        /// H2_CATALOG_NUMBER further down.
        /// </summary>
        public const string OGG_LABELNO = "LABELNO";
        public const string OGG_DBPOWERAMP_CATALOG_NUMBER = "CATALOG NUMBER";
        public const string OGG_H2_MULTIPLE_ARTISTS = "H2_MULTIPLE_ARTISTS";
        /// <summary>
        /// TRACKNUMBER and TRACKTOTAL are separate names for the number and the total.
        /// </summary>
        public const string OGG_TRACKNUMBER_ID = "TRACKNUMBER";
        public const string OGG_TRACKNUMBER_TOTAL = "TRACKTOTAL";
        /// <summary>
        /// Disc number has three names here (DISCNUMBER, DISC, CDNUMBER), and the disc total has
        /// three more (DISCTOTAL, CDCOUNT, TOTALDISCS).
        /// </summary>
        public const string OGG_DISCNUMBER = "DISCNUMBER";
        public const string OGG_DISC = "DISC";
        /// <summary>
        /// H2_RATING sits beside the plain RATING name declared below.
        /// </summary>
        public const string OGG_H2_RATING = "H2_RATING";
        public const string OGG_H2_OBSCURE = "OBSCURE";
        public const string OGG_H2_OBSCURE_OLD = "H2_OBSCURE";
        public const string OGG_H2_RELEASETYPE = "RELEASE_TYPE";
        public const string OGG_H2_RELEASETYPE_OLD = "H2_RELEASE_TYPE";
        public const string OGG_RELEASEYEAR = "RELEASEYEAR";
        public const string OGG_H2_RELEASEYEAR = "H2_RELEASE_YEAR";
        public const string OGG_H2_TAGGING_TIME = "TAGGING_TIME";
        public const string OGG_H2_TAGGING_TIME_OLD = "H2_TAGGING_TIME";
        /// <summary>
        /// Date fields: DATE for the main date, and ORIGYEAR and H2_ORIGINAL_DATE for an original
        /// date, with RELEASEYEAR and H2_RELEASE_YEAR above.
        /// </summary>
        public const string OGG_DATE_ID = "DATE";
        public const string OGG_ORIGYEAR = "ORIGYEAR";
        public const string OGG_H2_ORIGINAL_DATE_ID = "H2_ORIGINAL_DATE";
        public const string OGG_H2_QUALITY = "QUALITY";
        public const string OGG_H2_QUALITY_OLD = "H2_QUALITY";
        /// <summary>
        /// Identifier fields from external services; their values are plain uppercase names, and
        /// the recording constant's value uses TRACKID.
        /// </summary>
        public const string OGG_MUSICBRAINZ_RECORDINGID = "MUSICBRAINZ_TRACKID";
        public const string OGG_MUSICBRAINZ_ARTISTID = "MUSICBRAINZ_ARTISTID";
        public const string OGG_MUSICBRAINZ_ALBUMID = "MUSICBRAINZ_ALBUMID";
        public const string OGG_ACOUST_ID_ID = "ACOUSTID_ID";
        public const string OGG_ACOUST_ID_FINGERPRINT = "ACOUSTID_FINGERPRINT";
        public const string OGG_ACCURATE_RIP_ID = "ACCURATERIPDISCID";
        public const string OGG_DISCOGS_RELEASE_ID = "DISCOGS_RELEASEID";
        public const string OGG_DISCOGS_ARTIST_ID = "DISCOGS_ARTISTID";
        public const string OGG_CDNUMBER = "CDNUMBER";
        public const string OGG_DISCTOTAL = "DISCTOTAL";
        public const string OGG_CDCOUNT = "CDCOUNT";
        public const string OGG_TOTALDISCS = "TOTALDISCS";

        /// <summary>
        /// Duplicates the text of OGG_ORGANIZATION.
        /// </summary>
        public const string OGG_ORGANIZATION_ID = "ORGANIZATION";

        public const string OGG_RATING = "RATING";

        /// <summary>
        /// Further H2_ variants; several pair with plain names above, such as H2_SUBTITLE with
        /// SUBTITLE and H2_MOOD with MOOD.
        /// </summary>
        public const string OGG_H2_SUBTITLE = "H2_SUBTITLE";
        public const string OGG_H2_BANDORCH = "H2_BAND_ORCH";
        public const string OGG_H2_MOOD = "H2_MOOD";
        public const string OGG_H2_FEAT_ARTIST = "H2_FEAT_ARTIST";
        public const string OGG_H2_CONDUCTOR = "H2_CONDUCTOR";
        public const string OGG_H2_COMPOSER = "H2_COMP";
        public const string OGG_H2_ENCODED_BY = "H2_ENCODEDBY";
        public const string OGG_H2_LYRICIST_ID = "H2_LYRICIST";
        public const string OGG_H2_LYRICS_ID = "H2_LYRICS";
        public const string OGG_H2_ARTIST_URL = "H2_ARTIST_URL";
        public const string OGG_H2_AUDIO_FILE_URL = "H2_AUDIO_FILE_URL";
        public const string OGG_H2_MEDIA = "H2_MEDIA";
        public const string OGG_H2_RADIO_STATION_URL = "H2_RADIOSTATIONURL";
        public const string OGG_H2_SOFTWARE_SETTINGS = "H2_SOFTWARE_SETTINGS";
        public const string OGG_H2_CATALOG_NUMBER = "H2_CATALOG_NUMBER";
        public const string OGG_H2_ISRC = "H2_ISRC";

        /// <summary>
        /// Built from CHR_3 and "vorbis", giving a seven-character string; it is a static field
        /// rather than a const.
        /// </summary>
        public static string VORBIS_TAG_ID = CHR_3 + "vorbis";
    }
}
