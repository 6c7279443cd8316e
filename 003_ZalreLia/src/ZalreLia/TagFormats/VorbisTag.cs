/*
 * Holds one Vorbis comment block in memory as an ordered list of key/content fields, with separate
 * lists for pictures and for rating frames. LoadFromStream reads the vendor string, the field
 * count and each field, joining repeated keys with ';'. It then calls ConvertRatings, which
 * rebuilds the rating frames from the H2_RATING and RATING fields. Getters look up keys through
 * VorbisFrameMapper lists, and setters go through SetString, which updates a field or appends a
 * new one. SaveToStream writes the vendor and the fields, and SavePicturesToStream writes the
 * pictures as a separate step. The rating frames are rebuilt only on load, so SetRating changes
 * the stored text but not Rating or Ratings until the next load.
 */
using ZalreLia.Abstractions.Interfaces;
using ZalreLia.Abstractions.Models;
using ZalreLia.Abstractions.Structs;
using ZalreLia.Abstractions.Types;
using ZalreLia.Interfaces;
using ZalreLia.TagFormats.ID3v2;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using TagLib;
using File = System.IO.File;

namespace ZalreLia.TagFormats
{
    /// <summary>
    ///     A tag of other props than the ones Taglib itself handles. Therefore this must go
    ///     into a different tag of its own
    ///     https://wiki.xiph.org/VorbisComment
    /// </summary>
    public class VorbisTag : IBaseTag, ITagPropertyGetter, ITagPropertySetter, ITagDictionary
    {
        /// <summary>
        /// Set by LoadFromStream when the block fails its sanity checks: a vendor length outside
        /// the remaining stream, a NUL in the vendor name, or more than 10000 fields.
        /// </summary>
        private bool _invalidFile;
        /// <summary>
        /// Stores the offset argument as given to LoadFromStream, so with SeekOrigin.Current it is
        /// relative to the caller's position and not an absolute file position.
        /// </summary>
        private long _offsetInStream;

        /// <summary>
        /// Order follows the file on load, and keys added later go to the end. After a load each
        /// exact key appears once, but lookups below mix case-sensitive and case-insensitive
        /// matching, so differently cased duplicates can coexist.
        /// </summary>
        private readonly List<VorbisCommentField> _commentFields = new List<VorbisCommentField>();
        /// <summary>
        /// Pictures live apart from the comment fields; Size and SaveToStream ignore them, and
        /// PictureSize and SavePicturesToStream cover them instead.
        /// </summary>
        private readonly List<VorbisPicture> _pictureList = new List<VorbisPicture>();
        /// <summary>
        /// Filled only by ConvertRatings during LoadFromStream; Rating and Ratings read from here.
        /// </summary>
        private readonly List<Id3V2POPMFrame> _ratingsList = new List<Id3V2POPMFrame>();
        private readonly ICustomFieldMapper _customFieldMapper;
        private readonly IIMTagSettings _iimTagSettings;
        /// <summary>
        /// When false, SaveToStream writes the Vorbis header id first and replaces VendorName with
        /// a fixed vendor string.
        /// </summary>
        public bool IsFlac { get; set; }

        /// <summary>
        /// Stream position just after the last field read; it keeps its old value when
        /// LoadFromStream returns early on an invalid block.
        /// </summary>
        public long EndPosition { get; private set; }

        public List<VorbisPicture> PictureList => _pictureList;

        public bool HasPictures => _pictureList.Count > 0;

        /// <summary>
        /// Null until a load or a non-FLAC save sets it, and Size reads its length without a null
        /// check.
        /// </summary>
        public string VendorName { get; set; }

        /// <summary>
        /// The custom field mapper may be null; the custom tag getters and setters then fall back
        /// to the default mapper lists and the CUSTOM_n keys.
        /// </summary>
        public VorbisTag(IIMTagSettings iimTagSettings, ICustomFieldMapper customFieldMapper)
        {
            _customFieldMapper = customFieldMapper;
            _iimTagSettings = iimTagSettings;
        }

        /// <summary>
        /// Resets only the three lists; VendorName, EndPosition and the offset keep their values.
        /// </summary>
        public void Clear()
        {
            _commentFields.Clear();
            _pictureList.Clear();
            _ratingsList.Clear();
        }

        /// <summary>
        /// Adds each source field whose key is not already present here, compared
        /// case-insensitively, so existing values always win. For example, with ARTIST=A here and
        /// source fields artist=B and GENRE=Rock, only GENRE=Rock is added.
        /// </summary>
        public void MergeWithTag(VorbisTag source)
        {
            foreach (var frame in source.Frames)
            {
                // Picture blocks stored as comment fields are never merged; pictures go through
                // the picture list instead.
                if (frame.Key.Equals("METADATA_BLOCK_PICTURE",
                        StringComparison.InvariantCultureIgnoreCase))
                    continue;
                // Only append a new one if it's not yet existing
                if (_commentFields.FirstOrDefault(x =>
                        x.Key.Equals(frame.Key, StringComparison.InvariantCultureIgnoreCase)) != null)
                    continue;
                // Only the key and content of the source frame are carried over into the new
                // field.
                var au = new VorbisCommentField
                {
                    Key = frame.Key,
                    Content = frame.Value
                };
                _commentFields.Add(au);
            }
        }

        /// <summary>
        /// Case-insensitive lookup that returns an empty string when the key is absent.
        /// </summary>
        public string GetNamedTag(string key)
        {
            return GetTextContent(key);
        }

        /// <summary>
        /// Updates the first case-insensitive match in place, or appends a new field with this
        /// exact key.
        /// </summary>
        public void SetNamedTag(string key, string value)
        {
            SetString(key, value);
        }

        /// <summary>
        /// Maps a 0 to 99 scale onto the 0 to 255 byte scale in steps of ten. For example, 45 falls
        /// in the 40 to 49 band and becomes 102, and 5 becomes 0.
        /// </summary>
        private byte GetClosestRating(byte rating)
        {
            //Rating property scale from 0 to 255
            if (rating < 10)  //0 stars
                return 0;
            if (rating >= 10 && rating < 20) // 1 stars
                return 25;
            if (rating >= 20 && rating < 30) // 2 stars
                return 51;
            if (rating >= 30 && rating < 40) // 3 stars
                return 76;
            if (rating >= 40 && rating < 50) // 4 stars
                return 102;
            if (rating >= 50 && rating < 60) // 5 stars
                return 127;
            if (rating >= 60 && rating < 70) // 6 stars
                return 153;
            if (rating >= 70 && rating < 80) // 7 stars
                return 178;
            if (rating >= 80 && rating < 90) // 8 stars
                return 204;
            // Any input of 100 or more, up to 255, also lands on 255.
            return rating >= 90 && rating < 100 ? (byte)229 : // 9 stars
                // 10 stars
                (byte)255;
        }

        /// <summary>
        /// Rebuilds the rating frames from two sources: H2_RATING holds entries such as
        /// "a@x=200;150", which give one frame with EMail "a@x" and Rating 200 and one with an
        /// empty EMail and Rating 150. A RATING field adds one more frame after conversion through
        /// GetClosestRating.
        /// </summary>
        private void ConvertRatings()
        {
            _ratingsList.Clear();
            const string H2_RATING_TAG1 = "H2_RATING";
            var ratings = GetTextContent(H2_RATING_TAG1);
            if (!string.IsNullOrEmpty(ratings))
            {
                // A trailing or doubled ';' produces an empty entry, which still adds a frame with
                // an empty EMail and rating 0, because TryParse leaves 0 on failure.
                foreach (var entry in ratings.Split(';').ToList())
                {
                    // The first '=' splits the entry, so everything after it is parsed as the
                    // number and an EMail can never contain '='.
                    var separatorPosition = entry.IndexOf('=');
                    if (separatorPosition != -1)
                    {
                        var mail = entry.Substring(0, separatorPosition);
                        // The byte cast keeps only the low 8 bits in the default unchecked
                        // context, so a stored 300 becomes 44.
                        int.TryParse(entry.Substring(separatorPosition+1), out var rat);
                        var f = new Id3V2POPMFrame("POPM") {EMail = mail, Rating = (byte)rat};
                        _ratingsList.Add(f);
                    }
                    else
                    {
                        int.TryParse(entry, out var rat);
                        var f = new Id3V2POPMFrame("POPM") { EMail = string.Empty, Rating = (byte)rat};
                        _ratingsList.Add(f);
                    }
                }
            }

            //ADDITIONAL RATING TAG
            const string RATING_TAG2 = "RATING";
            // This lookup uses current-culture case-insensitive matching, unlike the
            // invariant-culture lookups elsewhere in the class.
            var item2 = _commentFields.FirstOrDefault(x => x.Key.Equals(RATING_TAG2, StringComparison.CurrentCultureIgnoreCase));
            if (item2 != null)
            {
                // A failed parse leaves 0, so a non-numeric RATING still passes the check below
                // and adds a frame with rating 0. Only a negative number is skipped, and values
                // above 255 wrap in the byte cast before conversion.
                int.TryParse(item2.Content, out var oldRating);
                if (oldRating >= 0)
                {
                    var f = new Id3V2POPMFrame("POPM") { EMail = string.Empty, Rating = GetClosestRating((byte)oldRating) };
                    _ratingsList.Add(f);
                }
            }
        }

        /// <summary>
        /// Replaces the picture list with one picture per offset, each parsed by VorbisPicture from
        /// the shared stream. Pictures that report no data bytes are dropped.
        /// </summary>
        public void LoadVorbisPictures(Stream stream, List<long> offsets)
        {
            _pictureList.Clear();
            foreach (var pictureOffset in offsets)
            {
                var f = new VorbisPicture();
                f.LoadFromStream(stream, pictureOffset);
                if (f.PictureDataSize > 0)
                    _pictureList.Add(f);
            }
        }

        /// <summary>
        /// Appends copies of every source field without checking for existing keys, so calling it
        /// on a non-empty tag can produce repeated keys. Only Key and Content are copied, and later
        /// edits to either tag do not affect the other's fields.
        /// </summary>
        public void CopyFrom(VorbisTag source)
        {
            foreach (var item in source._commentFields)
            {
                var a = new VorbisCommentField {Key = item.Key, Content = item.Content};
                _commentFields.Add(a);
            }
        }

        /// <summary>
        /// Same as CopyFrom but limited to source fields flagged IsCopyNeeded; it also appends
        /// without checking for existing keys.
        /// </summary>
        public void CopyNeededFields(VorbisTag source)
        {
            foreach (var item in source._commentFields)
            {
                if (!item.IsCopyNeeded) 
                    continue;

                var a = new VorbisCommentField { Key = item.Key, Content = item.Content };
                _commentFields.Add(a);
            }
        }

        /// <summary>
        ///     Remove all fields which we know
        /// </summary>
        public void ClearTag(bool preserveReplayGain)
        {
            // With preserveReplayGain false every known field is removed; with it true, known
            // fields that are replay gain fields stay. Unknown fields always survive.
            _commentFields.RemoveAll(f => f.IsKnownField
                                          && (!preserveReplayGain || !f.IsReplayGainField));
        }

        /// <summary>
        /// Sets each of these keys to an empty string rather than removing it, and creates the key
        /// if it is missing. Whether an empty field is later written depends on
        /// VorbisCommentField.Exists. DISCTOTAL becomes "-1", which TotalCds then returns.
        /// </summary>
        public void ClearOldFields()
        {
            SetString("H2_RELEASE_TYPE", string.Empty);
            SetString("H2_OBSCURE", string.Empty);
            SetString("H2_CUSTOM_1", string.Empty);
            SetString("H2_CUSTOM_2", string.Empty);
            SetString("H2_CUSTOM_3", string.Empty);
            SetString("H2_CUSTOM_4", string.Empty);
            SetString("H2_CUSTOM_5", string.Empty);
            SetString("H2_TAGGING_TIME", string.Empty);
            SetString("H2_QUALITY", string.Empty);
            SetString("H2_PART_OF_SERIES", string.Empty);
            SetInteger("DISCTOTAL", -1);
        }

        /// <summary>
        /// Expects the layout 32-bit vendor length, vendor bytes, 32-bit field count, then the
        /// fields. All previous fields are cleared first, even when the block turns out invalid.
        /// </summary>
        public void LoadFromStream(Stream stream, string filename, SeekOrigin seekOrigin = SeekOrigin.Current, int offset = 0)
        {
            _offsetInStream = offset;
            _commentFields.Clear();

            //Seek to the location ranging the parameters from the Audio->Meta class
            stream.Seek(offset, seekOrigin);
            // leaveOpen is true so disposing the reader leaves the caller's stream usable for the
            // position read below and for later parsing.
            using (var reader = new BinaryReader(stream, Encoding.ASCII, true))
            {
                // BinaryReader reads the length little-endian, matching the Vorbis comment layout.
                var vendorLength = reader.ReadInt32(); /* Read and set the framesize */
                // On this early return the fields stay empty, the rating frames are not rebuilt,
                // VendorName keeps its previous value and EndPosition is not updated.
                if (vendorLength < 0 || vendorLength > stream.Length - stream.Position)
                {
                    _invalidFile = true;
                    return; // THIS FILE IS NOT VALID
                }
                // With ASCII each char is one byte, so this consumes exactly vendorLength bytes;
                // bytes above 127 decode as '?'.
                VendorName = new string(reader.ReadChars(vendorLength));
                var fieldCount = reader.ReadInt32(); /* Read and set the framesize */
                // A negative count passes this check, but the loop below then runs zero times.
                _invalidFile = VendorName.IndexOf('\0') > -1 || fieldCount > 10000;
                if (_invalidFile)
                    return; // THIS FILE IS NOT VALID
                for (var i = 0; i < fieldCount; i++)
                {
                    var aField = new VorbisCommentField();
                    // The field reads itself from the same stream, advancing the position that the
                    // reader shares.
                    aField.LoadFromStream(stream, false);

                    // A field with an empty key is dropped, but its bytes have already been
                    // consumed, so parsing stays aligned.
                    if (string.IsNullOrEmpty(aField.Key))
                        continue;

                    // Repeated keys are matched case-sensitively and joined with ';'. For example,
                    // ARTIST=A followed by ARTIST=B becomes one field "A;B", while "Artist" would
                    // stay a separate field.
                    var frameFound = _commentFields.FirstOrDefault(v => v.Key == aField.Key);
                    if (frameFound == null) //Only append if not found
                        _commentFields.Add(aField);
                    else
                        frameFound.SetContent(frameFound.Content + ";" + aField.Content);
                }
            }

            // Must run after the fields are loaded because it reads H2_RATING and RATING from
            // them.
            ConvertRatings();
            EndPosition = stream.Position;
        }

        /// <summary>
        /// Fills in the four replay gain fields from TagLib's reading of the file, but only for
        /// keys that are not already present, matched case-sensitively. The numbers are turned into
        /// text with double.ToString(), which follows the current culture.
        /// </summary>
        public void ReadAdditionalTagsFromSegmentedOgg(string filename)
        {
            var taglibTags = TagLib.File.Create(filename);
            if (_commentFields.FirstOrDefault(x => x.Key == "REPLAYGAIN_ALBUM_GAIN") == null)
                _commentFields.Add(new VorbisCommentField("REPLAYGAIN_ALBUM_GAIN", true)
                {
                    Content = taglibTags.Tag.ReplayGainAlbumGain.ToString()
                });
            if (_commentFields.FirstOrDefault(x => x.Key == "REPLAYGAIN_ALBUM_PEAK") == null)
                _commentFields.Add(new VorbisCommentField("REPLAYGAIN_ALBUM_PEAK", true)
                {
                    Content = taglibTags.Tag.ReplayGainAlbumPeak.ToString()
                });
            if (_commentFields.FirstOrDefault(x => x.Key == "REPLAYGAIN_TRACK_GAIN") == null)
                _commentFields.Add(new VorbisCommentField("REPLAYGAIN_TRACK_GAIN", true)
                {
                    Content = taglibTags.Tag.ReplayGainTrackGain.ToString()
                });
            if (_commentFields.FirstOrDefault(x => x.Key == "REPLAYGAIN_TRACK_PEAK") == null)
                _commentFields.Add(new VorbisCommentField("REPLAYGAIN_TRACK_PEAK", true)
                {
                    Content = taglibTags.Tag.ReplayGainTrackPeak.ToString()
                });
        }

        /// <summary>
        /// Writes the optional Vorbis header id, then the 32-bit vendor length, vendor bytes,
        /// 32-bit count and each field that reports Exists. Pictures are not written here.
        /// </summary>
        public void SaveToStream(Stream stream)
        {
            // The count has to equal the number of fields written below; both use the same Exists
            // filter.
            var itemCount = _commentFields.Where(k => k.Exists).Count();

            if (!IsFlac)
            {
                var header = Encoding.ASCII.GetBytes(VorbisConstants.VORBIS_TAG_ID);
                stream.Write(header, 0, header.Length);
                // Replacing VendorName here also changes Name and Size after a non-FLAC save.
                VendorName = "Xiph.Org libVorbis I 20020717";
            }

            using (var writer = new BinaryWriter(stream, Encoding.ASCII, true))
            {
                // The char count is written as the byte length, which holds because ASCII encodes
                // one byte per char. A null or empty vendor writes 0 and no bytes.
                var taggerNameLength = string.IsNullOrEmpty(VendorName) ? 0 : VendorName.Length;
                writer.Write(taggerNameLength);
                if (!string.IsNullOrEmpty(VendorName))
                {
                    var taggerName = Encoding.ASCII.GetBytes(VendorName);
                    stream.Write(taggerName, 0, taggerName.Length);
                }

                writer.Write(itemCount);

                foreach (var item in _commentFields.Where(item => item.Exists))
                    item.SaveToStream(stream);
            }
        }

        /// <summary>
        /// Sum of each picture's TotalFrameSize; 0 when there are no pictures.
        /// </summary>
        public int PictureSize
        {
            get
            {
                var sTotalFrameSize = 0;
                foreach (var item in _pictureList)
                    sTotalFrameSize += item.TotalFrameSize;
                return sTotalFrameSize;
            }
        }

        /// <summary>
        /// Writes the pictures in list order, separately from the comment block.
        /// </summary>
        public void SavePicturesToStream(Stream stream)
        {
            foreach (var picture in _pictureList)
                picture.SaveToStream(stream, true);
        }

        /// <summary>
        /// The offset argument of the last LoadFromStream call.
        /// </summary>
        public long OffsetInStream => _offsetInStream;

        /// <summary>
        /// True as soon as any field is held, even if every field is empty or would be skipped on
        /// save; pictures do not count.
        /// </summary>
        public bool Exists =>
            _commentFields.Count > 0;

        public string Name => VendorName;

        public string Version => "N/A";

        /// <summary>
        /// Mirrors what SaveToStream writes for the block body: 4 bytes for the vendor length, the
        /// vendor chars, 4 bytes for the count and each saved field's FrameSize. For example, a
        /// 29-char vendor and two fields of 20 and 30 bytes give 4+29+4+50 = 87. The header id and
        /// pictures are not included.
        /// </summary>
        public long Size
        {
            get
            {
                var rc = 4 + VendorName.Length + 4;
                foreach (var item in _commentFields)
                    if (item.Exists)
                        rc += (int)item.FrameSize;
                return rc;
            }
        }

        /// <summary>
        /// Unlike SetString this matches keys case-sensitively, so setting "artist" adds a new
        /// field even when "ARTIST" exists.
        /// </summary>
        public void SetField(string key, string content)
        {
            var current = _commentFields.FirstOrDefault(k => k.Key == key);
            if (current != null)
            {
                current.Content = content;
                return;
            }

            current = new VorbisCommentField
            {
                Key = key,
                Content = content
            };
            _commentFields.Add(current);
        }

        /// <summary>
        /// First field whose key matches case-insensitively, or an empty string when none does.
        /// </summary>
        private string GetTextContent(string key)
        {
            var item = _commentFields.FirstOrDefault(i => i.Key.Equals(key, StringComparison.InvariantCultureIgnoreCase));
            return item != null
                ? item.Content
                : string.Empty;
        }

        /// <summary>
        /// Tries the keys in list order with exact case-sensitive matching and stops at the first
        /// field found. A present but empty field for an earlier key therefore hides a later key
        /// that has content.
        /// </summary>
        private string GetContent(IEnumerable<string> list)
        {
            foreach (var tag in list)
            {
                var item = _commentFields.FirstOrDefault(i => i.Key == tag);
                if (item != null)
                    return item.Content;
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns Current and Total as -1 when no listed key has content; otherwise
        /// IMTrackNumber.Populate fills them from the text.
        /// </summary>
        private IMTrackNumber GetTrackContent(IEnumerable<string> list)
        {
            var tp = new IMTrackNumber { Current = -1, Total = -1 };
            var content = GetContent(list);
            if (string.IsNullOrEmpty(content))
                return tp;

            tp.Populate(content);
            return tp;
        }

        /// <summary>
        /// Returns -1 when no listed key has content, and 0 when the content is not an integer; for
        /// example, missing gives -1 and "abc" gives 0.
        /// </summary>
        private int GetValue(IEnumerable<string> list)
        {
            var content = GetContent(list);
            if (string.IsNullOrEmpty(content))
                return -1;

            int.TryParse(content, out var val);
            return val;
        }

        /// <summary>
        /// An absent or empty value yields a default IMDate instead of null.
        /// </summary>
        private IMDate GetImDate(IEnumerable<string> list)
        {
            var content = GetContent(list);
            if (string.IsNullOrEmpty(content))
                return new IMDate();
            var dt = new IMDate();
            dt.Populate(content);
            return dt;
        }

        // Perform additional check if custom field mapping is activated
        // https://picard.musicbrainz.org/docs/mappings/
        private string GetCustomFrame(IEnumerable<string> list, string custKey)
        {
            // The mapped key is checked first, case-insensitively; if it is absent, empty or null,
            // the mapper's default key list is used.
            var individualtag = GetTextContent(custKey);
            if (string.IsNullOrEmpty(individualtag))
                individualtag = GetContent(list);

            return individualtag;
        }

        /// <summary>
        /// Each text getter returns the content of the first listed key that is present, or an
        /// empty string.
        /// </summary>
        public string Artist => GetContent(VorbisFrameMapper.FrameConverter.ArtistList);

        public string Title => GetContent(VorbisFrameMapper.FrameConverter.TitleList);

        public string Album => GetContent(VorbisFrameMapper.FrameConverter.AlbumList);

        public string Comment => GetContent(VorbisFrameMapper.FrameConverter.CommentList);

        public string Genre => GetContent(VorbisFrameMapper.FrameConverter.GenreList);

        public string ISRC => GetContent(VorbisFrameMapper.FrameConverter.IsrcList);

        public string Lyrics => GetContent(VorbisFrameMapper.FrameConverter.LyricsList);

        public string Subtitle => GetContent(VorbisFrameMapper.FrameConverter.SubtitleList);

        public string AlbumArtist => GetContent(VorbisFrameMapper.FrameConverter.AlbumArtistList);

        public string Remix => GetContent(VorbisFrameMapper.FrameConverter.RemixList);

        public string ArtistSortOrder => GetContent(VorbisFrameMapper.FrameConverter.ArtistSortOrderList);

        public string AlbumSortOrder => GetContent(VorbisFrameMapper.FrameConverter.AlbumSortOrderList);

        public string TitleSortOrder => GetContent(VorbisFrameMapper.FrameConverter.TitleSortOrderList);

        public string BandOrchestra => GetContent(VorbisFrameMapper.FrameConverter.BandOrchestraList);

        public string Biography => GetContent(VorbisFrameMapper.FrameConverter.BiographyList);

        public string Bpm => GetContent(VorbisFrameMapper.FrameConverter.BpmList);

        public string Composer => GetContent(VorbisFrameMapper.FrameConverter.ComposerList);

        public string Conductor => GetContent(VorbisFrameMapper.FrameConverter.ConductorList);

        public string Copyright => GetContent(VorbisFrameMapper.FrameConverter.CopyrightList);

        public string EncodedBy => GetContent(VorbisFrameMapper.FrameConverter.EncodedByList);

        public string Lyricist => GetContent(VorbisFrameMapper.FrameConverter.LyricistList);

        public string Mood => GetContent(VorbisFrameMapper.FrameConverter.MoodList);

        public string OriginalFilename => GetContent(VorbisFrameMapper.FrameConverter.OriginalFilenameList);

        public string Preference => GetContent(VorbisFrameMapper.FrameConverter.PreferenceList);

        public string Publisher => GetContent(VorbisFrameMapper.FrameConverter.PublisherList);

        public string Situation => GetContent(VorbisFrameMapper.FrameConverter.SituationList);

        public string Studio => GetContent(VorbisFrameMapper.FrameConverter.StudioList);

        public string Tempo => GetContent(VorbisFrameMapper.FrameConverter.TempoList);

        public string OriginalTitle => GetContent(VorbisFrameMapper.FrameConverter.OriginalTitleList);

        public string OriginalArtist => GetContent(VorbisFrameMapper.FrameConverter.OriginalArtistList);

        public string ArtistUrl => GetContent(VorbisFrameMapper.FrameConverter.ArtistUrlList);

        public string AudioFileUrl => GetContent(VorbisFrameMapper.FrameConverter.AudioFileUrlList);

        public string OriginalLyricist => GetContent(VorbisFrameMapper.FrameConverter.OriginalLyricistList);

        public string Language => GetContent(VorbisFrameMapper.FrameConverter.LanguageList);

        public string PartOfSeries => GetContent(VorbisFrameMapper.FrameConverter.PartOfSeriesList);

        public string Subtracks => GetContent(VorbisFrameMapper.FrameConverter.SubtracksList);

        /// <summary>
        /// Uses the mapped track list first; only a non-positive Current falls back to TRACKNUMBER
        /// parsed as a plain integer. A value such as "3/12" fails that parse and gives -1.
        /// </summary>
        public int CurrentTrack
        {
            get
            {
                var track = GetTrackContent(VorbisFrameMapper.FrameConverter.TrackNumberList).Current;
                if (track > 0)
                    return track;
                return int.TryParse(GetTextContent("TRACKNUMBER"), out track)
                    ? track
                    : -1;
            }
        }

        /// <summary>
        /// Same fallback scheme as CurrentTrack, using the Total part and the TRACKTOTAL key.
        /// </summary>
        public int TotalTracks
        {
            get
            {
                var track = GetTrackContent(VorbisFrameMapper.FrameConverter.TrackNumberList).Total;
                if (track > 0)
                    return track;
                return int.TryParse(GetTextContent("TRACKTOTAL"), out track)
                    ? track
                    : -1;
            }
        }

        /// <summary>
        /// Same fallback scheme as CurrentTrack, using the CD list and the CDNUMBER key.
        /// </summary>
        public int CurrentCd
        {
            get
            {
                var cd = GetTrackContent(VorbisFrameMapper.FrameConverter.CdList).Current;
                if (cd > 0)
                    return cd;
                return int.TryParse(GetTextContent("CDNUMBER"), out cd)
                    ? cd
                    : -1;
            }
        }

        /// <summary>
        /// After the mapped CD list, the three alternative keys are tried in order, and the first
        /// one that parses wins whatever its value. A DISCTOTAL of "-1", as written by
        /// ClearOldFields, returns -1 without checking CDCOUNT or TOTALDISCS.
        /// </summary>
        public int TotalCds
        {
            get
            {
                var cd = GetTrackContent(VorbisFrameMapper.FrameConverter.CdList).Total;
                if (cd > 0)
                    return cd;

                //alternative fields
                var disc = "DISCTOTAL";
                if (int.TryParse(GetTextContent(disc), out cd))
                    return cd;

                disc = "CDCOUNT"; //Win7
                if (int.TryParse(GetTextContent(disc), out cd))
                    return cd;

                disc = "TOTALDISCS"; //Win10
                if (int.TryParse(GetTextContent(disc), out cd))
                    return cd;

                return -1;
            }
        }

        /// <summary>
        /// Combines the rating frames built at load through CommonHelpers and the tag settings;
        /// SetRating does not affect it until the next load.
        /// </summary>
        public int Rating
        {
            get
            {
                return CommonHelpers.GetRatingFromList(_iimTagSettings, _ratingsList);
            }
        }

        /// <summary>
        /// Exposes the live rating list built by ConvertRatings.
        /// </summary>
        public IEnumerable<IId3V2POPMFrame> Ratings => _ratingsList;

        /// <summary>
        /// -1 when absent, 0 when the stored text is not an integer.
        /// </summary>
        public int Obscure => GetValue(VorbisFrameMapper.FrameConverter.ObscureList);

        //Qt
        public string AlbumSubtitle => GetContent(VorbisFrameMapper.FrameConverter.AlbumSubtitleList);

        public string Media => GetContent(VorbisFrameMapper.FrameConverter.MediaList);

        public string SoftwareSettings => GetContent(VorbisFrameMapper.FrameConverter.SoftwareSettingsList);

        public string AlbumArtistSortOrder => GetContent(VorbisFrameMapper.FrameConverter.AlbumArtistSortOrderList);

        // Perform additional check if custom field mapping is activated
        // https://picard.musicbrainz.org/docs/mappings/
        public string CustomTagField1 =>
            _customFieldMapper != null ? GetCustomFrame(VorbisFrameMapper.FrameConverter.Custom1List, _customFieldMapper.CustomFieldMap1) : GetContent(VorbisFrameMapper.FrameConverter.Custom1List);
        public string CustomTagField2 =>
            _customFieldMapper != null ? GetCustomFrame(VorbisFrameMapper.FrameConverter.Custom2List, _customFieldMapper.CustomFieldMap2) : GetContent(VorbisFrameMapper.FrameConverter.Custom2List);
        public string CustomTagField3 =>
            _customFieldMapper != null ? GetCustomFrame(VorbisFrameMapper.FrameConverter.Custom3List, _customFieldMapper.CustomFieldMap3) : GetContent(VorbisFrameMapper.FrameConverter.Custom3List);
        public string CustomTagField4 =>
            _customFieldMapper != null ? GetCustomFrame(VorbisFrameMapper.FrameConverter.Custom4List, _customFieldMapper.CustomFieldMap4) : GetContent(VorbisFrameMapper.FrameConverter.Custom4List);
        public string CustomTagField5 =>
            _customFieldMapper != null ? GetCustomFrame(VorbisFrameMapper.FrameConverter.Custom5List, _customFieldMapper.CustomFieldMap5) : GetContent(VorbisFrameMapper.FrameConverter.Custom5List);
        public string CustomTagField6 =>
            _customFieldMapper != null ? GetCustomFrame(VorbisFrameMapper.FrameConverter.Custom6List, _customFieldMapper.CustomFieldMap6) : GetContent(VorbisFrameMapper.FrameConverter.Custom6List);
        public string CustomTagField7 =>
            _customFieldMapper != null ? GetCustomFrame(VorbisFrameMapper.FrameConverter.Custom7List, _customFieldMapper.CustomFieldMap7) : GetContent(VorbisFrameMapper.FrameConverter.Custom7List);
        public string CustomTagField8 =>
            _customFieldMapper != null ? GetCustomFrame(VorbisFrameMapper.FrameConverter.Custom8List, _customFieldMapper.CustomFieldMap8) : GetContent(VorbisFrameMapper.FrameConverter.Custom8List);
        public string CustomTagField9 =>
            _customFieldMapper != null ? GetCustomFrame(VorbisFrameMapper.FrameConverter.Custom9List, _customFieldMapper.CustomFieldMap9) : GetContent(VorbisFrameMapper.FrameConverter.Custom9List);
        public string CustomTagField10 =>
            _customFieldMapper != null ? GetCustomFrame(VorbisFrameMapper.FrameConverter.Custom10List, _customFieldMapper.CustomFieldMap10) : GetContent(VorbisFrameMapper.FrameConverter.Custom10List);

        public string InitialKey => GetContent(VorbisFrameMapper.FrameConverter.InitialKeyList);

        public string Albumversion => GetContent(VorbisFrameMapper.FrameConverter.AlbumVersionList);

        public string ContentGroupDescription => GetContent(VorbisFrameMapper.FrameConverter.ContentGroupDescriptionList);

        public string CommercialUrl => GetContent(VorbisFrameMapper.FrameConverter.CommercialUrlList);

        public string RadioStationUrl => GetContent(VorbisFrameMapper.FrameConverter.RadioStationUrlList);

        public string PublisherUrl => GetContent(VorbisFrameMapper.FrameConverter.PublisherUrlList);

        public string InvolvedPeoples => GetContent(VorbisFrameMapper.FrameConverter.InvolvedPeoplesList);

        public string MusicianCreditsList => GetContent(VorbisFrameMapper.FrameConverter.MusicianCreditsList);

        public string Owner => GetContent(VorbisFrameMapper.FrameConverter.OwnerList);

        public string ProducedNotice => GetContent(VorbisFrameMapper.FrameConverter.ProducedNoticeList);

        public string CatalogNumber => GetContent(VorbisFrameMapper.FrameConverter.CatalogNumberList);

        public string MultipleArtists => GetContent(VorbisFrameMapper.FrameConverter.MultipleArtistList);

        public string Puid => GetContent(VorbisFrameMapper.FrameConverter.PuidList);

        public string MusicBrainzArtistId => GetContent(VorbisFrameMapper.FrameConverter.MbArtistIdList);

        public string MusicBrainzAlbumId => GetContent(VorbisFrameMapper.FrameConverter.MbAlbumIdList);

        public string MusicBrainzRecordingId => GetContent(VorbisFrameMapper.FrameConverter.MbRecordingIdList);

        public string DiscogsReleaseId => GetContent(VorbisFrameMapper.FrameConverter.DiscogsReleaseIdList);

        public string DiscogsArtistId => GetContent(VorbisFrameMapper.FrameConverter.DiscogsArtistIdList);

        public string AcoustIdFingerprint => GetContent(VorbisFrameMapper.FrameConverter.AcoustIdFingerprintList);
        public string AcoustId => GetContent(VorbisFrameMapper.FrameConverter.AcoustIdList);
        public string AccurateRipId => GetContent(VorbisFrameMapper.FrameConverter.AccurateRipIdList);

        /// <summary>
        /// A missing value casts -1 to the enum, and an unparseable one casts 0; neither has to be
        /// a defined member.
        /// </summary>
        public ReleaseTypes ReleaseType => (ReleaseTypes)GetValue(VorbisFrameMapper.FrameConverter.ReleaseTypeList);

        /// <summary>
        /// Same casting as ReleaseType: -1 when absent, 0 when not an integer.
        /// </summary>
        public TrackQuality Quality => (TrackQuality)GetValue(VorbisFrameMapper.FrameConverter.QualityList);

        /// <summary>
        /// Builds a new list of mapped frames on every call, so changes to it do not reach the
        /// stored pictures.
        /// </summary>
        public List<IMPictureFrame> Pictures
        {
            get
            {
                var pictureFrames = new List<IMPictureFrame>();
                foreach (var p in _pictureList)
                {
                    var pf = p.MapToImPictureFrame();
                    pictureFrames.Add(pf);
                }

                return pictureFrames;
            }
        }

        public IMDate OriginalRecordingDate => GetImDate(VorbisFrameMapper.FrameConverter.OriginalRecordingDateList);

        public IMDate RecordingDate => GetImDate(VorbisFrameMapper.FrameConverter.RecordingDateList);

        public IMDate TaggingTime => GetImDate(VorbisFrameMapper.FrameConverter.TaggingTimeList);

        public IMDate ReleaseDate => GetImDate(VorbisFrameMapper.FrameConverter.ReleaseDateList);

        #region Setting commentfields

        /// <summary>
        /// An existing field keeps its stored key spelling and only its content changes. An empty
        /// value is stored as an empty field rather than removing the key, and a new key is
        /// appended at the end.
        /// </summary>
        private void SetString(string key, string content)
        {
            //Only change the value not the keys
            var item = _commentFields.FirstOrDefault(k => k.Key.Equals(key, StringComparison.InvariantCultureIgnoreCase));
            if (item != null)
                item.Content = content;
            else
            {
                item = new VorbisCommentField
                {
                    Key = key,
                    Content = content
                };
                _commentFields.Add(item);
            }
        }

        /// <summary>
        /// Stores the number as text through SetString; for example, -1 becomes "-1".
        /// </summary>
        private void SetInteger(string key, int content)
        {   
            // Set value, no date stamp!
            SetString(key, content.ToString());
        }

        /// <summary>
        /// The date is turned into text by CommonHelpers before being stored under the given key.
        /// </summary>
        private void SetDate(string key, IMDate date)
        {   
            // Set value, no date stamp!
            SetString(key, CommonHelpers.GetDateTimeStringForSave(date, false));
        }

        public void SetArtist(string artist)
        {
            SetString("ARTIST", artist);
        }

        public void SetTitle(string title)
        {
            SetString("TITLE", title);
        }

        public void SetAlbum(string album)
        {
            SetString("ALBUM", album);
        }

        public void SetComment(string comment)
        {
            SetString("COMMENT", comment);
        }

        public void SetGenre(string genre)
        {
            SetString("GENRE", genre);
        }

        public void SetISRC(string isrc)
        {
            SetString("ISRC", isrc);
        }

        public void SetLyrics(string lyrics)
        {
            SetString("LYRICS", lyrics);
        }

        public void SetSubtitle(string subtitle)
        {
            SetString("SUBTITLE", subtitle);
        }

        /// <summary>
        /// The same value is written under two separate keys.
        /// </summary>
        public void SetAlbumArtist(string albumArtist)
        {
            SetString("ALBUM ARTIST", albumArtist);
            // Picard compatibility
            SetString("ALBUMARTIST", albumArtist);
        }

        /// <summary>
        /// The same value is written under two separate keys.
        /// </summary>
        public void SetRemix(string remix)
        {
            SetString("REMIXEDBY", remix);
            // Picard compatibility
            SetString("INTERPRETED, REMIXED, OR OTHERWISE MODIFIED BY", remix);
        }

        public void SetArtistSortOrder(string artistSortOrder)
        {
            SetString("ARTISTSORT", artistSortOrder);
        }

        public void SetAlbumSortOrder(string albumSortOrder)
        {
            SetString("ALBUMSORTORDER", albumSortOrder);
        }

        public void SetTitleSortOrder(string titleSortOrder)
        {
            SetString("TITLESORTORDER", titleSortOrder);
        }

        public void SetBandOrchestra(string bandOrchestra)
        {
            SetString("ENSEMBLE", bandOrchestra);
        }

        public void SetBiography(string biography)
        {
            SetString("BIOGRAPHY", biography);
        }

        public void SetBpm(string bpm)
        {
            SetString("BPM", bpm);
        }

        public void SetComposer(string composer)
        {
            SetString("COMPOSER", composer);
        }

        public void SetConductor(string conductor)
        {
            SetString("CONDUCTOR", conductor);
        }

        public void SetCopyright(string copyright)
        {
            SetString("COPYRIGHT", copyright);
        }

        public void SetEncodedBy(string encodedBy)
        {
            SetString("ENCODED-BY", encodedBy);
        }

        public void SetLyricist(string lyricist)
        {
            SetString("LYRICIST", lyricist);
        }

        public void SetMood(string mood)
        {
            SetString("MOOD", mood);
        }

        public void SetOriginalFilename(string originalFilename)
        {
            SetString("ORIGINALFILENAME", originalFilename);
        }

        public void SetPreference(string preference)
        {
            SetString("PREFERENCE", preference);
        }

        public void SetPublisher(string publisher)
        {
            SetString("PUBLISHER", publisher);
        }

        public void SetSituation(string situation)
        {
            SetString("SITUATION", situation);
        }

        public void SetStudio(string studio)
        {
            SetString("LOCATION", studio);
        }

        public void SetTempo(string tempo)
        {
            SetString("TEMPO", tempo);
        }

        public void SetOriginalTitle(string originalTitle)
        {
            SetString("ORIGINALTITLE", originalTitle);
        }

        public void SetOriginalArtist(string originalArtist)
        {
            SetString("ORIGINALARTIST", originalArtist);
        }

        public void SetArtistUrl(string artistUrl)
        {
            SetString("AUTHORURL", artistUrl);
        }

        public void SetAudioFileUrl(string audioFileUrl)
        {
            SetString("AUDIOFILEURL", audioFileUrl);
        }

        public void SetOriginalLyricist(string originalLyricist)
        {
            SetString("ORIGINALLYRICIST", originalLyricist);
        }

        public void SetLanguage(string language)
        {
            SetString("LANGUAGE", language);
        }

        public void SetPartOfSeries(string partOfSeries)
        {
            SetString("PART_OF_SERIES", partOfSeries);
        }

        public void SetSubtracks(string subtracks)
        {
            SetString("H2_SUBTRACKS", subtracks);
        }

        /// <summary>
        /// Only TRACKNUMBER is written; its text comes from IMTrackNumber.ContentAsString with the
        /// tag settings, and TRACKTOTAL is not touched.
        /// </summary>
        public void SetTrack(IMTrackNumber track)
        {
            SetString("TRACKNUMBER", track.ContentAsString(_iimTagSettings));
        }

        /// <summary>
        /// A non-negative Total is written to both DISCTOTAL and TOTALDISCS; for example, Total 2
        /// stores "2" in each. A negative Total removes the first case-insensitive match of each
        /// key. CDCOUNT, which TotalCds also reads, is left unchanged.
        /// </summary>
        public void SetCD(IMTrackNumber cd)
        {
            SetString("DISCNUMBER", cd.ContentAsString(_iimTagSettings));
            if (cd.Total >= 0)
            {
                SetInteger("DISCTOTAL", cd.Total);
                SetInteger("TOTALDISCS", cd.Total);
            }
            else
            {
                var item = _commentFields.FirstOrDefault(k => k.Key.Equals("DISCTOTAL", StringComparison.InvariantCultureIgnoreCase));
                if (item != null)
                    _commentFields.Remove(item);
                item = _commentFields.FirstOrDefault(k => k.Key.Equals("TOTALDISCS", StringComparison.InvariantCultureIgnoreCase));
                if (item != null)
                    _commentFields.Remove(item);
            }
        }

        /// <summary>
        /// Writes the same "email=rating" format that ConvertRatings reads. For example, frames (a,
        /// 200) and (empty, 150) give "a=200;=150", and no frames gives an empty string. The
        /// in-memory rating list is not refreshed.
        /// </summary>
        public void SetRating(IEnumerable<IId3V2POPMFrame> ratings)
        {
            // Materializes the sequence once so it is not enumerated twice by the loop and the Any
            // check.
            var id3v2POPMFrames = ratings as IId3V2POPMFrame[] ?? ratings.ToArray();
            var ratingText = string.Empty;
            foreach (var i in id3v2POPMFrames)
            {
                ratingText += $"{i.EMail}={i.Rating}";
                ratingText += ";";
            }

            // Drops the trailing ';' left by the loop, which only exists when at least one frame
            // was written.
            if (id3v2POPMFrames.Any())
                ratingText = ratingText.Substring(0, ratingText.Length - 1);

            SetString("H2_RATING", ratingText);
        }

        /// <summary>
        /// Written under OBSCURE, while ClearOldFields clears H2_OBSCURE.
        /// </summary>
        public void SetObscure(int obscure)
        {
            SetInteger("OBSCURE", obscure);
        }
        
        /// <summary>
        /// Stores the enum's integer value as text under RELEASE_TYPE, while ClearOldFields clears
        /// H2_RELEASE_TYPE.
        /// </summary>
        public void SetReleaseType(ReleaseTypes releaseType)
        {
            SetInteger("RELEASE_TYPE", (int)releaseType);
        }

        /// <summary>
        /// Stores the enum's integer value as text under QUALITY, while ClearOldFields clears
        /// H2_QUALITY.
        /// </summary>
        public void SetQuality(TrackQuality quality)
        {
            SetInteger("QUALITY", (int)quality);
        }

        public void SetAlbumSubtitle(string albumSubtitle)
        {
            SetString("ALBUMSUBTITLE", albumSubtitle);
        }

        public void SetMedia(string media)
        {
            SetString("SOURCEMEDIA", media);
        }

        public void SetSoftwareSettings(string softwareSettings)
        {
            SetString("ENCODING", softwareSettings);
        }

        public void SetAlbumArtistSortOrder(string albumArtistSortOrder)
        {
            SetString("ALBUMARTISTSORT", albumArtistSortOrder);
        }

        // Perform additional check if custom field mapping is activated
        // https://picard.musicbrainz.org/docs/mappings/
        public void SetCustomTagField1(string customTagField1)
        {
            var mappedField = string.Empty;
            if (_customFieldMapper != null)
                mappedField = _customFieldMapper.CustomFieldMap1;

            if (string.IsNullOrEmpty(mappedField))
                mappedField = "CUSTOM_1";

            SetString(mappedField, customTagField1);
        }

        public void SetCustomTagField2(string customTagField2)
        {
            var mappedField = string.Empty;
            if (_customFieldMapper != null)
                mappedField = _customFieldMapper.CustomFieldMap2;

            if (string.IsNullOrEmpty(mappedField))
                mappedField = "CUSTOM_2";

            SetString(mappedField, customTagField2);
        }

        public void SetCustomTagField3(string customTagField3)
        {
            var mappedField = string.Empty;
            if (_customFieldMapper != null)
                mappedField = _customFieldMapper.CustomFieldMap3;

            if (string.IsNullOrEmpty(mappedField))
                mappedField = "CUSTOM_3";

            SetString(mappedField, customTagField3);
        }

        public void SetCustomTagField4(string customTagField4)
        {
            var mappedField = string.Empty;
            if (_customFieldMapper != null)
                mappedField = _customFieldMapper.CustomFieldMap4;

            if (string.IsNullOrEmpty(mappedField))
                mappedField = "CUSTOM_4";

            SetString(mappedField, customTagField4);
        }

        public void SetCustomTagField5(string customTagField5)
        {
            var mappedField = string.Empty;
            if (_customFieldMapper != null)
                mappedField = _customFieldMapper.CustomFieldMap5;

            if (string.IsNullOrEmpty(mappedField))
                mappedField = "CUSTOM_5";

            SetString(mappedField, customTagField5);
        }

        public void SetCustomTagField6(string customTagField6)
        {
            var mappedField = string.Empty;
            if (_customFieldMapper != null)
                mappedField = _customFieldMapper.CustomFieldMap6;

            if (string.IsNullOrEmpty(mappedField))
                mappedField = "CUSTOM_6";

            SetString(mappedField, customTagField6);
        }

        public void SetCustomTagField7(string customTagField7)
        {
            var mappedField = string.Empty;
            if (_customFieldMapper != null)
                mappedField = _customFieldMapper.CustomFieldMap7;

            if (string.IsNullOrEmpty(mappedField))
                mappedField = "CUSTOM_7";

            SetString(mappedField, customTagField7);
        }

        public void SetCustomTagField8(string customTagField8)
        {
            var mappedField = string.Empty;
            if (_customFieldMapper != null)
                mappedField = _customFieldMapper.CustomFieldMap8;

            if (string.IsNullOrEmpty(mappedField))
                mappedField = "CUSTOM_8";

            SetString(mappedField, customTagField8);
        }

        public void SetCustomTagField9(string customTagField9)
        {
            var mappedField = string.Empty;
            if (_customFieldMapper != null)
                mappedField = _customFieldMapper.CustomFieldMap9;

            if (string.IsNullOrEmpty(mappedField))
                mappedField = "CUSTOM_9";

            SetString(mappedField, customTagField9);
        }

        public void SetCustomTagField10(string customTagField10)
        {
            var mappedField = string.Empty;
            if (_customFieldMapper != null)
                mappedField = _customFieldMapper.CustomFieldMap10;
            if (string.IsNullOrEmpty(mappedField))
                mappedField = "CUSTOM_10";

            SetString(mappedField, customTagField10);
        }

        public void SetInitialKey(string initialKey)
        {
            SetString("INITIALKEY", initialKey);
        }

        public void SetAlbumversion(string albumversion)
        {
            SetString("ALBUMVERSION", albumversion);
        }

        public void SetContentGroupDescription(string contentGroupDescription)
        {
            SetString("CONTENTGROUPDESCRIPTION", contentGroupDescription);
        }

        public void SetCommercialUrl(string commercialUrl)
        {
            SetString("COMMERCIALURL", commercialUrl);
        }

        public void SetRadioStationUrl(string radioStationUrl)
        {
            SetString("RADIOSTATIONURL", radioStationUrl);
        }

        public void SetPublisherUrl(string publisherUrl)
        {
            SetString("PUBLISHERURL", publisherUrl);
        }

        public void SetInvolvedPeoples(string involvedPeoples)
        {
            SetString("INVOLVEDPEOPLES", involvedPeoples);
        }

        public void SetMusicianCreditsList(string musicianCreditsList)
        {
            SetString("MUSICIANCREDITS", musicianCreditsList);
        }

        public void SetOwner(string owner)
        {
            SetString("FILEOWNER", owner);
        }

        public void SetProducedNotice(string producedNotice)
        {
            SetString("PRODUCEDNOTICE", producedNotice);
        }

        public void SetCatalogNumber(string catalogNumber)
        {
            SetString("LABELNO", catalogNumber);
        }

        public void SetMultipleArtists(string multipleArtists)
        {
            SetString("H2_MULTIPLE_ARTISTS", multipleArtists);
        }

        public void SetOriginalRecordingDate(IMDate originalRecordingDate)
        {
            SetDate("ORIGYEAR", originalRecordingDate);
        }

        public void SetRecordingDate(IMDate recordingDate)
        {
            SetDate("DATE", recordingDate);
        }

        /// <summary>
        /// The date is stored only when settings exist and SaveTaggingTime is on; otherwise
        /// TAGGING_TIME is set to an empty string, not removed. With null settings it is always
        /// emptied.
        /// </summary>
        public void SetTaggingTime(IMDate taggingTime)
        {
            if (_iimTagSettings != null && _iimTagSettings.SaveTaggingTime)
            {
                SetDate("TAGGING_TIME", taggingTime);
                return;
            }
            SetString("TAGGING_TIME", string.Empty);
        }

        public void SetReleaseDate(IMDate releaseDate)
        {
            SetDate("RELEASEYEAR", releaseDate);
        }

        public void SetPuid(string puid)
        {
            SetString("MUSICIP_PUID", puid);
        }

        public void SetMusicBrainzArtistId(string musicBrainzArtistId)
        {
            SetString("MUSICBRAINZ_ARTISTID", musicBrainzArtistId);
        }

        public void SetMusicBrainzAlbumId(string musicBrainzAlbumId)
        {
            SetString("MUSICBRAINZ_ALBUMID", musicBrainzAlbumId);
        }

        public void SetMusicBrainzRecordingId(string musicBrainzRecordingId) 
        {
            SetString("MUSICBRAINZ_TRACKID", musicBrainzRecordingId);
        }

        public void SetDiscogsReleaseId(string id)
        {
            SetString("DISCOGS_RELEASEID", id);
        }

        public void SetDiscogsArtistId(string id)
        {
            SetString("DISCOGS_ARTISTID", id);
        }

        public void SetAcoustIdFingerprint(string acoustIdFingerprint)
        {
            SetString("ACOUSTID_FINGERPRINT", acoustIdFingerprint);
        }

        public void SetAcoustId(string acoustId)
        {
            SetString("ACOUSTID_ID", acoustId);
        }

        public void SetAccurateRipId(string accurateRipId)
        {
            SetString("ACCURATERIPDISCID", accurateRipId);
        }

        /// <summary>
        /// Replaces every picture. In-memory data takes precedence over LocalFile, and a frame with
        /// neither is skipped without notice.
        /// </summary>
        public void SetPictures(List<IMPictureFrame> pictures)
        {
            // Remove all Pictures that exist
            _pictureList.Clear();
            // And add the new ones
            foreach (var iPictureFrame in pictures)
            {
                try
                {
                    // A frame with both data and a local file uses the data, and the file is never
                    // read.
                    if (iPictureFrame.Data != null && iPictureFrame.Data.Length > 0)
                    {
                        var p1 = new VorbisPicture();
                        p1.MapFromIMPictureFrame(iPictureFrame);
                        _pictureList.Add(p1);
                    }
                    else if (File.Exists(iPictureFrame.LocalFile))
                    {
                        var p = new VorbisPicture();
                        p.LoadPictureFromFile(iPictureFrame.LocalFile, iPictureFrame);
                        _pictureList.Add(p);
                    }
                }
                catch (Exception)
                {
                    // Do not crash or fail as we can continue with other pictures
                }
            }   
        }

        #endregion

        /// <summary>
        /// Builds a fresh key/content snapshot in field order on each call, which MergeWithTag
        /// iterates on the source tag.
        /// </summary>
        public List<PlainTagFrame> Frames
        {
            get
            {
                // Used by merge
                var frames = new List<PlainTagFrame>();
                foreach (var item in _commentFields)
                    frames.Add(new PlainTagFrame(item.Key, item.Content, false));
                return frames;
            }
        }
    }
}
