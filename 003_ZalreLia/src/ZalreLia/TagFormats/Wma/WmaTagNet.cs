using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ZalreLia.Abstractions.Interfaces;
using ZalreLia.Abstractions.Models;
using ZalreLia.Abstractions.Structs;
using ZalreLia.Abstractions.Types;
using ZalreLia.AudioFormats.Wma;
using ZalreLia.Interfaces;
using TagLib;
using TagLib.Asf;

namespace ZalreLia.TagFormats.Wma
{
    /// <summary>
    /// Reading (getters) and writing (setters) share one descriptor list, so a value set through a
    /// Set method is visible to the getters at once; the file itself changes only in SaveTag.
    /// </summary>
    public class WmaTagNet : IBaseTag, IAudioFile, ITagPropertyGetter, ITagPropertySetter, ITagDictionary
    {

        /// <summary>
        /// May be null: SaveTag checks it before reading OverrideReadOnlyAttributeOnSave, and the
        /// track and CD setters pass it on to ContentAsString as is.
        /// </summary>
        private readonly IIMTagSettings _iimTagSettings;
        private ICustomFieldMapper _customFieldMapper;

        /// <summary>
        /// Holds the picture frames read from the file or assigned by SetPictures; the Pictures
        /// getter hands out this same list instance.
        /// </summary>
        private List<IMPictureFrame> _pictures { get; set; }
        /// <summary>
        /// Holds every tag value, keyed by ASF descriptor name; lookups through GetTextFrame and
        /// GetIntFrame take the first entry whose name matches, ignoring case under the current
        /// culture.
        /// </summary>
        private List<ContentDescriptor> _descriptors { get; set; }

        /// <summary>
        /// Both lists are created here so Clear, the getters and Frames work on an instance that
        /// has never loaded a file.
        /// </summary>
        public WmaTagNet(IIMTagSettings iimTagSettings, ICustomFieldMapper customFieldMapper)
        {
            _iimTagSettings = iimTagSettings;
            _customFieldMapper = customFieldMapper;

            _descriptors = new List<ContentDescriptor>();
            _pictures = new List<IMPictureFrame>();
        }

        /// <summary>This methods reads the relevant informations from the file
        /// to the internal variable and the interfaces</summary>
        /// <param name="filename">The file to extract the information from</param>
        public void LoadFromStream(Stream stream, string filename, SeekOrigin seekOrigin = SeekOrigin.Current, int offset = 0)
        {
            // Reset everything
            _descriptors.Clear();
            _pictures.Clear();
            // Exists goes false up front and turns true only as the last step, so if
            // TagLib.File.Create or any later read throws, the object is left with empty lists and
            // Exists false.
            Exists = false;

            // The last write time becomes a Windows file time (100-nanosecond intervals since
            // 1601, UTC) for Filetime; FileSize is the whole file's length in bytes, not only the
            // tag's.
            Filetime = System.IO.File.GetLastWriteTime(filename).ToFileTime();
            FileSize = new FileInfo(filename).Length;


            // The file is opened by name through TagLib# and disposed at the end of the block, so
            // no handle stays open after loading.
            using (var tagFile = TagLib.File.Create(filename))
            {
                // The cast expects TagLib# to have produced an ASF tag; enumerating it yields its
                // content descriptors, and null entries are skipped so later name lookups never
                // dereference null.
                var tag = (TagLib.Asf.Tag) tagFile.Tag;
                foreach (var descriptor in tag)
                {
                    if (descriptor != null)
                    {
                        _descriptors.Add(descriptor);
                    }
                }

                // Add these manually
                _descriptors.Add(new ContentDescriptor("Title", tag.Title));
                if (tag.Performers.Any())
                {
                    _descriptors.Add(new ContentDescriptor("Author", string.Join(",", tag.Performers)));
                }
                if (!string.IsNullOrEmpty(tag.Comment))
                {
                    _descriptors.Add(new ContentDescriptor("Description", tag.Comment));
                }
                _descriptors.Add(new ContentDescriptor("Copyright", tag.Copyright));

                // Each TagLib picture is copied into an IMPictureFrame; the picture type travels
                // as its numeric value through a byte cast, so the mapping relies on the two enums
                // sharing numbers.
                foreach (var picture in tag.Pictures)
                {
                    var pic = new IMPictureFrame
                    {
                        Data = picture.Data.Data,
                        Description = picture.Description,
                        MIMEType = picture.MimeType,
                        PictureType = (IMPictureTypes) ((byte) picture.Type)
                    };
                    _pictures.Add(pic);
                }

                var encoding = tagFile.Properties;
                // Version is every codec's string form joined by commas, or "Unknown codec" when
                // TagLib reports none.
                Version = encoding.Codecs.Any()
                    ? string.Join(",", encoding.Codecs)
                    : "Unknown codec";
                // IsVBR and WMFSDKVersion are found with an exact, case-sensitive name match,
                // unlike GetTextFrame; a missing IsVBR leaves IsVbr false.
                var vbr = _descriptors.FirstOrDefault(x => x.Name.Equals("IsVBR"));
                IsVbr = vbr != null && vbr.ToBool();
                Channels = (byte) encoding.AudioChannels;
                BitsPerSample = encoding.BitsPerSample;
                Bitrate = encoding.AudioBitrate;
                // The cast truncates toward zero, so a 215.9-second track reports 215.
                Duration = (long) encoding.Duration.TotalSeconds;
                SampleRate = encoding.AudioSampleRate;
                var profileVer = _descriptors.FirstOrDefault(x => x.Name.Equals("WMFSDKVersion"));
                // The descriptor is concatenated through its string form, giving "WMA " followed
                // by the SDK version text; without that descriptor the name is just "WMA".
                ProfileName = profileVer != null ? "WMA " + profileVer : "WMA";
                Filetype = "WMA";

                Filename = filename;
                // IsValid reflects only TagLib's PossiblyCorrupt flag.
                IsValid = !tagFile.PossiblyCorrupt;
                Exists = true;
            }

        }


        /// <summary>
        /// Empties the descriptor and picture lists and clears Exists, but the audio properties and
        /// Filename keep their last loaded values.
        /// </summary>
        public void Clear()
        {
            Exists = false;
            _descriptors.Clear();
            _pictures.Clear();
        }

        /// <summary>
        /// Order matters: the read-only check runs first, then the file is reloaded so _descriptors
        /// mirrors what is on disk, and only then is the tag opened for writing and rebuilt.
        /// </summary>
        public void SaveTag(string filename, ITagPropertyGetter getter)
        {
            var readOnly = CommonHelpers.FileIsReadOnly(filename);
            var readOnlyWasRemoved = false;
            // A read-only file is written only when settings allow overriding the attribute and
            // RemoveReadOnlyAttribute reports success; null settings, a disabled option or a
            // failed removal all end in an IOException before anything is read or written.
            if (readOnly)
            {
                if (_iimTagSettings != null && _iimTagSettings.OverrideReadOnlyAttributeOnSave)
                {
                    readOnlyWasRemoved = CommonHelpers.RemoveReadOnlyAttribute(filename);
                }

                if (!readOnlyWasRemoved)
                {
                    throw new IOException("File is read only");
                }
            }

            // Reloading replaces both lists and the audio properties with the file's current
            // content, so descriptors already in the file are carried into the rewrite.
            LoadFromStream(null, filename, SeekOrigin.Current, 0);

            using (var tagFile = TagLib.File.Create(filename))
            {
                var tag = (TagLib.Asf.Tag) tagFile.Tag;
                // The tag is cleared first, so nothing from the old ASF tag survives except what
                // the following steps write back.
                tag.Clear();
                // This instance is passed as the target, so whatever the helper sets through the
                // setter methods lands in the freshly reloaded lists that the loop and picture
                // step below write out.
                CommonHelpers.SetTagFieldsFromGetter(getter, this);

                // These aren't going to be overwritten:
                var savedDescriptors = new List<string>()
                {
                    "Title",
                    "Copyright",
                    "Description",
                    "Author"
                };

                // These four fields go through TagLib's typed properties, which is why their names
                // are skipped in the descriptor loop below; Artist becomes a single performer, so
                // a loaded "A,B" is saved as one performer named "A,B".
                tag.Title = getter.Title;
                tag.Copyright = getter.Copyright;
                tag.Comment = getter.Comment;
                tag.Performers = new string[] {getter.Artist};

                // Write all our saved descriptors back to the tag
                foreach (var frame in _descriptors)
                {
                    // The remaining descriptors are written as string values, whatever type they
                    // had in the file, and only for names that pass ValidWriteFrame; with
                    // duplicates under one name, each SetDescriptorString call replaces the
                    // previous one, so the last in list order is what gets saved.
                    if (frame.Name.ValidWriteFrame() && !savedDescriptors.Contains(frame.Name))
                    {
                        tag.SetDescriptorString(frame.ToString(), frame.Name);
                    }
                }

                // Now save in the pictures
                if (_pictures.Any())
                {
                    var newPictures = new List<AsfPictureMapper>();
                    foreach (var picture in _pictures)
                    {
                        // When a frame has no in-memory Data, the image bytes are read from its
                        // LocalFile if that file exists.
                        var pic = new AsfPictureMapper
                        {
                            Data = new ByteVector(picture.Data ?? (System.IO.File.Exists(picture.LocalFile) ? System.IO.File.ReadAllBytes(picture.LocalFile) : null)),
                            Description = picture.Description,
                            MimeType = picture.MIMEType,
                            Type = (TagLib.PictureType)picture.PictureType
                        };
                        newPictures.Add(pic);
                    }
                    // The built array replaces the tag's pictures wholesale rather than adding to
                    // them.
                    tag.Pictures = newPictures.ToArray();
                }
                else
                {
                    // With no pictures in memory an empty array is written, which removes every
                    // picture from the file.
                    tag.Pictures = new List<AsfPictureMapper>().ToArray();
                }

                // Nothing reaches disk until this Save; an exception before it leaves the file's
                // content unchanged, though a read-only attribute may already have been removed.
                tagFile.Save();
            }
        }


        /// <summary>
        /// Only file-path saving through SaveTag is available; stream saving throws
        /// NotSupportedException.
        /// </summary>
        public void SaveToStream(Stream stream)
        {
            throw new NotSupportedException();
        }


        #region IBaseTag Implmentation

        #region Audio Properties

        public long OffsetInStream { get; }

        public byte Channels { get; private set; }

        /// <summary>
        /// Unlike the other properties this has a public setter; LoadFromStream and Clear also
        /// change it.
        /// </summary>
        public bool Exists { get; set; }
        public int BitsPerSample { get; private set; }


        public long FileSize { get; private set; }

        public int Bitrate { get; private set; }
        public long Duration { get; private set; }
        public int SampleRate { get; private set; }
        public string ProfileName { get; private set; }
        public long Filetime { get; private set; }
        public string Filetype { get; private set; }
        public string Filename { get; private set; }
        public bool IsValid { get; private set; }

        /// <summary>
        /// The IAudioFile overloads are explicit and throw, so callers holding an IAudioFile
        /// reference must go through the class's public four-argument LoadFromStream instead.
        /// </summary>
        void IAudioFile.LoadFromStream(Stream stream, string filename, int offset)
        {
            throw new NotSupportedException();
        }

        void IAudioFile.RecalculateBitrate(int id3V2Size, int apeSize, int id3V1Size)
        {
            throw new NotSupportedException();
        }

        public string Name
        {
            get { return "WMA"; }
        }

        public string Version { get; private set; }

        public bool IsVbr { get; private set; }

        /// <summary> Gets the total size in bytes of all technologies on this file </summary>
        public long Size { get { return -1; } }

        #endregion

        ///<returns>The content of the frame else an empty string if the frame name supplied was not in the file.</returns>
        private string GetTextFrame(string name)
        {
            // Returns the first descriptor whose name matches ignoring case, as its string form,
            // e.g. "author" finds an "Author" entry; with no match it returns an empty string.
            var matching = _descriptors.Where(x => x.Name.Equals(name, StringComparison.CurrentCultureIgnoreCase));
            if (matching.FirstOrDefault() != null)
            {
                return matching.FirstOrDefault().ToString();
            }
            return string.Empty;
        }

        ///<returns>The content of the frame else -1 if the frame name supplied was not in the file.</returns>
        private int GetIntFrame(string name)
        {
            // Uses the same lookup as GetTextFrame but converts through ToWord, with -1 standing
            // for a missing descriptor.
            var matching = _descriptors.Where(x => x.Name.Equals(name, StringComparison.CurrentCultureIgnoreCase));
            if (matching.FirstOrDefault() != null)
            {
                return matching.FirstOrDefault().ToWord();
            }
            return -1;
        }

        private IMTrackNumber GetTrackField(string key)
        {
            // An empty or missing value yields -1 for both parts, so callers can tell "no track
            // number" from a parsed one; anything else is parsed by IMTrackNumber.Populate.
            var value = GetTextFrame(key);
            if (string.IsNullOrEmpty(value))
            {
                return new IMTrackNumber { Current = -1, Total = -1 };
            }

            var t = new IMTrackNumber();
            t.Populate(value);
            return t;
        }

        private IMDate GetImDate(string key)
        {
            // Unlike GetTrackField there is no empty check: the raw text, empty when the
            // descriptor is missing, goes straight to IMDate.Populate.
            var value = GetTextFrame(key);
            var t = new IMDate();
            t.Populate(value);
            return t;
        }

        private void AddTextField(string key, string data)
        {
            // Remove if its in there
            var matching = _descriptors.Where(x => x.Name.Equals(key, StringComparison.CurrentCultureIgnoreCase));
            // Only the first case-insensitive match is removed and the new entry is appended, so
            // an updated key moves to the end of the list and takes the casing of key as passed.
            if (matching.FirstOrDefault() == null)
            {
                _descriptors.Add(new ContentDescriptor(key, data));
            }
            else
            {
                _descriptors.Remove(matching.First());
                _descriptors.Add(new ContentDescriptor(key, data));
            }
        }

        private void AddIntegerField(string key, int data)
        {
            // Integers are stored as their decimal text, e.g. 3 becomes "3", formatted with the
            // current culture.
            AddTextField(key, data.ToString());
        }

        /// <summary>
        /// Each property reads a fixed ASF descriptor name: plain names for core fields and WM/- or
        /// H2/-prefixed names for the rest. Every call rescans the list and yields an empty string
        /// when the name is absent. Artist reads "Author", which LoadFromStream builds from the
        /// performers.
        /// </summary>
        public string Artist { get { return GetTextFrame("Author"); } }
        public string Title { get { return GetTextFrame("Title"); } }
        public string Album { get { return GetTextFrame("WM/AlbumTitle"); } }
        public string Comment { get { return GetTextFrame("Description"); } }
        public string Genre { get { return GetTextFrame("WM/Genre"); } }
        public string ISRC { get { return GetTextFrame("WM/ISRC"); } }
        public string Lyrics { get { return GetTextFrame("WM/Lyrics"); } }        
        public string Subtitle { get { return GetTextFrame("WM/SubTitle"); } }
        public string AlbumArtist { get { return GetTextFrame("WM/AlbumArtist"); } } 
        public string Remix { get { return GetTextFrame("WM/ModifiedBy"); } }
        public string ArtistSortOrder { get { return GetTextFrame("WM/ArtistSortOrder"); } } 
        public string AlbumSortOrder { get { return GetTextFrame("WM/AlbumSortOrder"); } }
        public string TitleSortOrder { get { return GetTextFrame("WM/TitleSortOrder"); } } 
        public string BandOrchestra { get { return GetTextFrame("H2/BandOrchestra"); } } 
        public string Biography { get { return GetTextFrame("H2/Biography"); } } 
        public string Bpm { get { return GetTextFrame("WM/BeatsPerMinute"); } }         
        public string Composer { get { return GetTextFrame("WM/Composer"); } } 
        public string Conductor { get { return GetTextFrame("WM/Conductor"); } } 
        public string Copyright { get { return GetTextFrame("Copyright"); } } 
        public string EncodedBy { get { return GetTextFrame("WM/EncodedBy"); } } 
        public string Lyricist { get { return GetTextFrame("WM/Writer"); } } 
        public string Mood { get { return GetTextFrame("WM/Mood"); } }      
        public string OriginalFilename { get { return GetTextFrame("WM/OriginalFilename"); } } 
        public string Preference { get { return GetTextFrame("H2/Preference"); } } 
        public string Publisher { get { return GetTextFrame("WM/Publisher"); } }     
        public string Situation { get { return GetTextFrame("H2/Situation"); } } 
        public string Studio { get { return GetTextFrame("H2/Studio"); } }   
        public string Tempo { get { return GetTextFrame("H2/Tempo"); } }    
        public string OriginalTitle { get { return GetTextFrame("WM/OriginalAlbumTitle"); } }
        public string OriginalArtist { get { return GetTextFrame("WM/OriginalArtist"); } }
        public string ArtistUrl { get { return GetTextFrame("WM/AuthorURL"); } } 
        public string AudioFileUrl { get { return GetTextFrame("WM/AudioFileURL"); } } 
        public string OriginalLyricist { get { return GetTextFrame("WM/OriginalLyricist"); } }    
        public string Language { get { return GetTextFrame("WM/Language"); } } 
        public string PartOfSeries { get { return GetTextFrame("H2/PartOfSeries"); } } 
        public string Subtracks { get { return GetTextFrame("H2/Subtracks"); } } 
        /// <summary>
        /// Track and CD numbers each share one descriptor that is parsed again on every access;
        /// both parts are -1 when it is missing or empty.
        /// </summary>
        public int CurrentTrack { get { return GetTrackField("WM/TrackNumber").Current; } }
        public int TotalTracks { get { return GetTrackField("WM/TrackNumber").Total; } } 
        public int CurrentCd { get { return GetTrackField("WM/PartOfSet").Current; } }
        public int TotalCds { get { return GetTrackField("WM/PartOfSet").Total; } }
        public int Rating { 
            get {
                // H2/Rating wins when it parses to a positive integer; otherwise
                // WM/SharedUserRating is mapped onto 0 to 255 in steps of 51. E.g. a missing
                // H2/Rating gives 0 from the failed parse, and a SharedUserRating of 50 then
                // returns 153; a missing one (-1) or any value not in the table, such as 30,
                // returns 0.
                var imRating = GetTextFrame("H2/Rating");
                int iRating;

                int.TryParse(imRating, out iRating);
                if (iRating > 0)
                {
                    return iRating;
                }

                // We're a windows media file
                iRating = GetIntFrame("WM/SharedUserRating");
                switch (iRating)
                {
                    case 1:
                        return 51; // 1* 
                    case 25:
                        return 102; // 2*
                    case 50:
                        return 153; // 3*
                    case 75:
                        return 204; // 4*
                    case 99:
                        return 255; // 5*
                }

                return 0; // no stars       
            } 
        }
        public IEnumerable<IId3V2POPMFrame> Ratings { get { return null; } }
        /// <summary>
        /// Returns -1 when H2/Obscure is missing.
        /// </summary>
        public Int32 Obscure { get { return GetIntFrame("H2/Obscure"); } } 
        /// <summary>
        /// A missing descriptor gives -1 from GetIntFrame, which the byte cast turns into 255 in
        /// the default unchecked context before the enum conversion; present values keep only their
        /// low eight bits.
        /// </summary>
        public ReleaseTypes ReleaseType { get { return ((ReleaseTypes)((byte)GetIntFrame("H2/ReleaseType"))); } } 
        public TrackQuality Quality { get { return ((TrackQuality)((byte)GetIntFrame("H2/Quality"))); } }
        public string AlbumSubtitle { get { return GetTextFrame("WM/SetSubTitle"); } } 
        public string Media { get { return GetTextFrame("WM/Media"); } } 
        public string SoftwareSettings { get { return GetTextFrame("WM/EncodingSettings"); } } 
        public string AlbumArtistSortOrder { get { return GetTextFrame("H2/AlbumArtistSo"); } } 
        public string CustomTagField1 { get { return GetTextFrame("H2/Custom1"); } } 
        public string CustomTagField2 { get { return GetTextFrame("H2/Custom2"); } } 
        public string CustomTagField3 { get { return GetTextFrame("H2/Custom3"); } } 
        public string CustomTagField4 { get { return GetTextFrame("H2/Custom4"); } } 
        public string CustomTagField5 { get { return GetTextFrame("H2/Custom5"); } } 
        public string CustomTagField6 { get { return GetTextFrame("H2/Custom6"); } } 
        public string CustomTagField7 { get { return GetTextFrame("H2/Custom7"); } } 
        public string CustomTagField8 { get { return GetTextFrame("H2/Custom8"); } } 
        public string CustomTagField9 { get { return GetTextFrame("H2/Custom9"); } } 
        public string CustomTagField10 { get { return GetTextFrame("H2/Custom10"); } } 
        public string InitialKey { get { return GetTextFrame("WM/InitialKey"); } } 
        public string Albumversion { get { return GetTextFrame("H2/AlbumVersion"); } } 
        public string ContentGroupDescription { get { return GetTextFrame("WM/ContentGroupDescription"); } } 
        public string CommercialUrl { get { return GetTextFrame("CopyrightURL"); } } 
        public string RadioStationUrl { get { return GetTextFrame("H2/RadioStationURL"); } } 
        public string PublisherUrl { get { return GetTextFrame("H2/PublisherURL"); } } 
        public string InvolvedPeoples { get { return GetTextFrame("H2/IPL"); } } 
        public string MusicianCreditsList { get { return GetTextFrame("H2/MCL"); } } 
        public string Owner { get { return GetTextFrame("H2/FileOwner"); } } 
        public string ProducedNotice { get { return GetTextFrame("H2/ProducedNotice"); } } 
        public string CatalogNumber { get { return GetTextFrame("H2/Catalog"); } } 
        public string MultipleArtists { get { return GetTextFrame("H2/MultipleArtists"); } } 
        /// <summary>
        /// These date getters pass the raw descriptor text to IMDate.Populate, including an empty
        /// string when the name is missing.
        /// </summary>
        public IMDate OriginalRecordingDate { get { return GetImDate("WM/OriginalReleaseYear"); } } 
        public IMDate RecordingDate { get { return GetImDate("H2/RecordingYear"); } } 
        public IMDate TaggingTime { get { return GetImDate("H2/TaggingTime"); } } 
        public IMDate ReleaseDate { get { return GetImDate("H2/ReleaseYear"); } }    
        public string Puid { get { return GetTextFrame("MusicIP/PUID"); } } 
        public string MusicBrainzArtistId { get { return GetTextFrame("MusicBrainz/Artist Id"); } } 
        public string MusicBrainzAlbumId { get { return GetTextFrame("MusicBrainz/Album Id"); } } 
        public string MusicBrainzRecordingId { get { return GetTextFrame("MusicBrainz/Track Id"); } } 
        public string AcoustIdFingerprint { get { return GetTextFrame("Acoustid/Fingerprint"); } } 
        public string AcoustId { get { return GetTextFrame("Acoustid/Id"); } }
        public string AccurateRipId { get { return GetTextFrame("AccurateRipDiscID"); } }

        /// <summary>
        /// Returns the live list, so changes made by the caller alter what SaveTag writes.
        /// </summary>
        public List<IMPictureFrame> Pictures { get { return _pictures; } } 
        public string DiscogsReleaseId { get { return GetTextFrame("Discogs/Release Id"); } } 
        public string DiscogsArtistId { get { return GetTextFrame("Discogs/Artist Id"); } }

        /// <summary>
        /// Setters store values through AddTextField under the same names the getters read, so a
        /// set value can be read back straight away.
        /// </summary>
        public void SetArtist(string artist) { AddTextField("Author", artist); }
        public void SetTitle(string title) { AddTextField("Title", title); }
        public void SetAlbum(string album) { AddTextField("WM/AlbumTitle", album); }
        public void SetComment(string comment) { AddTextField("Description", comment); }
        public void SetGenre(string genre) { AddTextField("WM/Genre", genre); }
        public void SetISRC(string isrc) { AddTextField("WM/ISRC", isrc); }
        public void SetLyrics(string lyrics) { AddTextField("WM/Lyrics", lyrics); }        
        public void SetSubtitle(string subtitle) { AddTextField("WM/SubTitle", subtitle); }
        public void SetAlbumArtist(string albumArtist) { AddTextField("WM/AlbumArtist", albumArtist); }
        public void SetRemix(string remix) { AddTextField("WM/ModifiedBy", remix); } 
        public void SetArtistSortOrder(string artistSortOrder) { AddTextField("WM/ArtistSortOrder", artistSortOrder); }
        public void SetAlbumSortOrder(string albumSortOrder) { AddTextField("WM/AlbumSortOrder", albumSortOrder); }
        public void SetTitleSortOrder(string titleSortOrder) { AddTextField("WM/TitleSortOrder", titleSortOrder); }
        public void SetBandOrchestra(string bandOrchestra) { AddTextField("H2/BandOrchestra", bandOrchestra); }
        public void SetBiography(string biography) { AddTextField("H2/Biography", biography); }
        public void SetBpm(string bpm) { AddTextField("WM/BeatsPerMinute", bpm); }
        public void SetComposer(string composer) { AddTextField("WM/Composer", composer); }
        public void SetConductor(string conductor) { AddTextField("WM/Conductor", conductor); }
        public void SetCopyright(string copyright) { AddTextField("Copyright", copyright); }
        public void SetEncodedBy(string encodedBy) { AddTextField("WM/EncodedBy", encodedBy); }
        public void SetLyricist(string lyricist) { AddTextField("WM/Writer", lyricist); }
        public void SetMood(string mood) { AddTextField("WM/Mood", mood); }
        public void SetOriginalFilename(string originalFilename) { AddTextField("WM/OriginalFilename", originalFilename); }
        public void SetPreference(string preference) { AddTextField("H2/Preference", preference); }
        public void SetPublisher(string publisher) { AddTextField("WM/Publisher", publisher); }
        public void SetSituation(string situation) { AddTextField("H2/Situation", situation); }
        public void SetStudio(string studio) { AddTextField("H2/Studio", studio); }
        public void SetTempo(string tempo) { AddTextField("H2/Tempo", tempo); }
        public void SetOriginalTitle(string originalTitle) { AddTextField("WM/OriginalAlbumTitle", originalTitle); }
        public void SetOriginalArtist(string originalArtist) { AddTextField("WM/OriginalArtist", originalArtist); }
        public void SetArtistUrl(string artistUrl) { AddTextField("WM/AuthorURL", artistUrl); }
        public void SetAudioFileUrl(string audioFileUrl) { AddTextField("WM/AudioFileURL", audioFileUrl); }
        public void SetOriginalLyricist(string originalLyricist) { AddTextField("WM/OriginalLyricist", originalLyricist); }
        public void SetLanguage(string language) { AddTextField("WM/Language", language); }
        public void SetPartOfSeries(string partOfSeries) { AddTextField("H2/PartOfSeries", partOfSeries); }
        public void SetSubtracks(string subtracks) { AddTextField("H2/Subtracks", subtracks); }
        /// <summary>
        /// The track and CD text comes from IMTrackNumber.ContentAsString given the settings
        /// object, which may be null here.
        /// </summary>
        public void SetTrack(IMTrackNumber track) { AddTextField("WM/TrackNumber", track.ContentAsString(_iimTagSettings)); }
        public void SetCD(IMTrackNumber cd) { AddTextField("WM/PartOfSet", cd.ContentAsString(_iimTagSettings)); }
        /// <summary>
        /// Only the first rating frame's Rating is kept, or 0 for an empty sequence; a stored 0
        /// makes the Rating getter fall back to WM/SharedUserRating.
        /// </summary>
        public void SetRating(IEnumerable<IId3V2POPMFrame> ratings) { AddIntegerField("H2/Rating", ratings.Any() ? ratings.First().Rating : 0); }
        public void SetObscure(Int32 obscure) { AddIntegerField("H2/Obscure", obscure); } 
        public void SetReleaseType(ReleaseTypes releaseType) { AddIntegerField("H2/ReleaseType", (int)releaseType); } 
        public void SetQuality(TrackQuality quality) { AddIntegerField("H2/Quality", (int) quality); }
        public void SetAlbumSubtitle(string albumSubtitle) { AddTextField("WM/SetSubTitle", albumSubtitle); }
        public void SetMedia(string media) { AddTextField("WM/Media", media); }
        public void SetSoftwareSettings(string softwareSettings) { AddTextField("WM/EncodingSettings", softwareSettings); } 
        public void SetAlbumArtistSortOrder(string albumArtistSortOrder) { AddTextField("H2/AlbumArtistSo", albumArtistSortOrder); }
        public void SetCustomTagField1(string customTagField1) { AddTextField("H2/Custom1", customTagField1); }
        public void SetCustomTagField2(string customTagField2) { AddTextField("H2/Custom2", customTagField2); }
        public void SetCustomTagField3(string customTagField3) { AddTextField("H2/Custom3", customTagField3); }
        public void SetCustomTagField4(string customTagField4) { AddTextField("H2/Custom4", customTagField4); }
        public void SetCustomTagField5(string customTagField5) { AddTextField("H2/Custom5", customTagField5); }
        public void SetCustomTagField6(string customTagField6) { AddTextField("H2/Custom6", customTagField6); }
        public void SetCustomTagField7(string customTagField7) { AddTextField("H2/Custom7", customTagField7); }
        public void SetCustomTagField8(string customTagField8) { AddTextField("H2/Custom8", customTagField8); }
        public void SetCustomTagField9(string customTagField9) { AddTextField("H2/Custom9", customTagField9); }
        public void SetCustomTagField10(string customTagField10) { AddTextField("H2/Custom10", customTagField10); }
        public void SetInitialKey(string initialKey) { AddTextField("WM/InitialKey", initialKey); } 
        public void SetAlbumversion(string albumversion) { AddTextField("H2/AlbumVersion", albumversion); } 
        public void SetContentGroupDescription(string contentGroupDescription) { AddTextField("WM/ContentGroupDescription", contentGroupDescription); } 
        public void SetCommercialUrl(string commercialUrl) { AddTextField("CopyrightURL", commercialUrl); } 
        public void SetRadioStationUrl(string radioStationUrl) { AddTextField("H2/RadioStationURL", radioStationUrl); } 
        public void SetPublisherUrl(string publisherUrl) { AddTextField("H2/PublisherURL", publisherUrl); } 
        public void SetInvolvedPeoples(string involvedPeoples) { AddTextField("H2/IPL", involvedPeoples); } 
        public void SetMusicianCreditsList(string musicianCreditsList) { AddTextField("H2/MCL", musicianCreditsList); } 
        public void SetOwner(string owner) { AddTextField("H2/FileOwner", owner); } 
        public void SetProducedNotice(string producedNotice) { AddTextField("H2/ProducedNotice", producedNotice); } 
        public void SetCatalogNumber(string catalogNumber) { AddTextField("H2/Catalog", catalogNumber); } 
        public void SetMultipleArtists(string multipleArtists) { AddTextField("H2/MultipleArtists", multipleArtists); } 
        /// <summary>
        /// Dates are turned into text by CommonHelpers.GetDateTimeStringForSave, with false as the
        /// second argument, and then stored like any text field.
        /// </summary>
        public void SetOriginalRecordingDate(IMDate originalRecordingDate) { AddTextField("WM/OriginalReleaseYear", CommonHelpers.GetDateTimeStringForSave(originalRecordingDate, false)); } 
        public void SetRecordingDate(IMDate recordingDate) { AddTextField("H2/RecordingYear", CommonHelpers.GetDateTimeStringForSave(recordingDate, false)); } 
        public void SetTaggingTime(IMDate taggingTime) { AddTextField("H2/TaggingTime", CommonHelpers.GetDateTimeStringForSave(taggingTime, false)); } 
        public void SetReleaseDate(IMDate releaseDate) { AddTextField("H2/ReleaseYear", CommonHelpers.GetDateTimeStringForSave(releaseDate, false)); }    
        public void SetPuid(string puid) { AddTextField("MusicIP/PUID", puid); } 
        public void SetMusicBrainzArtistId(string musicBrainzArtistId) { AddTextField("MusicBrainz/Artist Id", musicBrainzArtistId); } 
        public void SetMusicBrainzAlbumId(string musicBrainzAlbumId) { AddTextField("MusicBrainz/Album Id", musicBrainzAlbumId); } 
        public void SetMusicBrainzRecordingId(string musicBrainzRecordingId) { AddTextField("MusicBrainz/Track Id", musicBrainzRecordingId); } 
        public void SetAcoustIdFingerprint(string acoustIdFingerprint) { AddTextField("Acoustid/Fingerprint", acoustIdFingerprint); } 
        public void SetAcoustId(string acoustId) { AddTextField("Acoustid/Id", acoustId); }
        public void SetAccurateRipId(string accurateRipId) { AddTextField("AccurateRipDiscID", accurateRipId); }

        /// <summary>
        /// Assigns the caller's list itself rather than a copy, so later Clear or LoadFromStream
        /// calls empty that same list.
        /// </summary>
        public void SetPictures(List<IMPictureFrame> pictures) { _pictures = pictures; } 
        public void SetDiscogsReleaseId(string id) { AddTextField("Discogs/Release Id", id); } 
        public void SetDiscogsArtistId(string id) { AddTextField("Discogs/Artist Id", id); }
        

        #endregion

        #region ITagDictionary Implmentation

        /// <summary>
        /// Builds a fresh snapshot on each access: one PlainTagFrame per descriptor, in list order
        /// with duplicates kept and the descriptor's string form as the value. Editing the returned
        /// list does not change the tag.
        /// </summary>
        public List<PlainTagFrame> Frames
        {
            get
            {
                var plist = new List<PlainTagFrame>();
                foreach (var frame in _descriptors)
                {
                    plist.Add(new PlainTagFrame(frame.Name, frame.ToString(), false));
                }
                return plist;
            }
        }

        #endregion
    }
}
