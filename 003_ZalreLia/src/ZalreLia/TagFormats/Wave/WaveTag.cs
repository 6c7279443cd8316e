/*
 * Holds the fields of a wave file's LIST chunk as an ordered list of WaveCommentField entries,
 * each keyed by a four-character id, and maps the library's tag properties onto those keys.
 * LoadFromStream fills the list. It stops at the LISTSize bound, on a field error, at a "cue " or
 * "LIST" key, or after a key containing "smp". SaveToStream writes the existing fields back in
 * list order, and Size predicts their byte count. Getters find the first field with a key and turn
 * its text into a string, number, track pair or date. Setters all go through setStringContent,
 * which updates, appends or removes that first field.
 */
namespace ZalreLia.TagFormats.Wave
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Collections.Generic;
    using Abstractions.Interfaces;
    using Abstractions.Models;
    using Abstractions.Structs;
    using Abstractions.Types;
    using Interfaces;

    /// <summary>
    /// Exposes the tag contained in the LIST-chunk of a wave file
    /// </summary>
    public class WaveTag : IBaseTag, ITagPropertyGetter, ITagPropertySetter, ITagDictionary
    {
        #region private members
        /// <summary>
        /// Used to format track and disc text and to decide whether SetTaggingTime stores a value;
        /// only SetTaggingTime checks it for null.
        /// </summary>
        private IIMTagSettings iimTagSettings;
        /// <summary>
        /// Optional; when null, custom fields 1 to 10 use only their fixed HCF keys and have no
        /// fallback key when read.
        /// </summary>
        private ICustomFieldMapper customFieldMapper = null;
        /// <summary>
        /// Order is load order followed by appended fields, and it is the order SaveToStream writes
        /// and Frames returns. Every lookup takes the first field whose key matches exactly.
        /// </summary>
        private List<WaveCommentField> fields = new List<WaveCommentField>();
        /// <summary>
        /// Stream position where the last LoadFromStream stopped.
        /// </summary>
        private int endPosition = 0;
        /// <summary>
        /// The offset argument of the last LoadFromStream as passed, so it is relative to the
        /// seekOrigin used in that call.
        /// </summary>
        private int offsetInStream;
        #endregion

        #region public properties
        /// <summary>
        /// Set true by LoadFromStream when a field fails to load, and reset to false at the start
        /// of each load.
        /// </summary>
        public bool Error { get; set; }
        /// <summary>
        /// Together with the load offset, this bounds the read loop, so it must be set before
        /// LoadFromStream. With SeekOrigin.Begin and the default of 0, no field is read.
        /// </summary>
        public long LISTSize { get; set; }
        /// <summary>
        /// Private accessor through which CopyFrom and CopyNeededFields read another instance's
        /// list.
        /// </summary>
        private List<WaveCommentField> Fields { get { return this.fields; } }
        #endregion

        /// <summary>
        /// Creates a new instance of a <see cref="WaveTag"/>
        /// </summary>
        /// <param name="iimTagSettings">settings to decide how certain things will be handled</param>
        /// <param name="customFieldMapper">information on how the custom fields are mapped to the different formats</param>
        public WaveTag(IIMTagSettings iimTagSettings, ICustomFieldMapper customFieldMapper)
        {
            this.iimTagSettings = iimTagSettings;
            // Neither argument is checked here; every custom-field member tests the mapper for
            // null before using it.
            this.customFieldMapper = customFieldMapper;
        }

        #region public methods
        /// <summary>
        /// Loads the tag information from the given stream. This method
        /// will search within the List chunk for id3-like fields.
        /// </summary>
        /// <param name="stream">The stream where the information is to be loaded from</param>
        /// <param name="filename">The name of the file</param>
        /// <param name="seekOrigin">The position within the stream where to look for the tag</param>
        /// <param name="offset">The offset at which to look into the stream</param>
        public void LoadFromStream(Stream stream, string filename, SeekOrigin seekOrigin = SeekOrigin.Current, int offset = 0)
        {
            #region initialize
            // Clearing first makes a reload replace the list rather than extend it.
            this.fields.Clear();
            offsetInStream = offset;
            // A position is never -1, so the progress check cannot stop the loop on its first
            // pass.
            int prevPosition = -1;
            #endregion

            // The loop bound adds offset to LISTSize. For example, with SeekOrigin.Begin, offset
            // 12 and LISTSize 100, fields are read while Position is below 111.
            stream.Seek(offset, seekOrigin);
            // Error is cleared only after the seek, so a seek that throws leaves the previous
            // value.
            this.Error = false;

            // The loop has three exits: one byte before the end of the stream, a pass that did not
            // move the stream (which guards against a field read that consumes nothing), and the
            // end of the LIST data.
            while (stream.Position < stream.Length - 1 && 
                    prevPosition != stream.Position &&
                    stream.Position < offset + this.LISTSize - 1)
            {
                prevPosition = (int)stream.Position;
                WaveCommentField wf = new WaveCommentField();
                wf.LoadFromStream(stream, false);
                // On a failed field, the fields already read are kept, and loading stops with
                // Error set.
                if (wf.Error == true)
                {
                    this.Error = true;
                    break;
                }
                // A "cue " or "LIST" key marks another chunk. The stream is moved back by the
                // field's FrameSize plus 7 bytes, and loading stops without adding that field.
                if (wf.Key == "cue " || wf.Key == "LIST")
                {
                    stream.Position = stream.Position - wf.FrameSize - 7;
                    break;
                }
                // Lower-casing makes the test below match "smpl", "SMPL" and any other key that
                // contains "smp" in any case.
                string frameid = wf.Key.ToLower();
                // The matching field is still added below. Jumping to offset + LISTSize puts the
                // position past the loop bound, so this is the last pass.
                if (frameid.IndexOf("smp") > -1 || frameid == "smpl")
                {
                    //End of useful data, seek to end
                    stream.Position = offset + this.LISTSize;
                }
                // A field that loaded without a key is dropped, but the stream stays past its
                // bytes.
                if (!string.IsNullOrEmpty(wf.Key))
                {
                    this.fields.Add(wf);
                }
                //skip the zero byte that is in the frame header of wav id3 fields
                if (stream.ReadByte() != 0)
                {
                    //when there is no zero it's probably the last frame in the header, we don't want to lose that first byte
                    stream.Position = stream.Position - 1;
                }
            }
            // Records where reading stopped, after any rewind for cue/LIST and after the pad-byte
            // check.
            this.endPosition = (int)stream.Position;
        }
        
        /// <summary>
        /// Saves the baseTag information to the given stream, the stream is expected to be seeked to the proper position.
        /// </summary>
        /// <param name="stream">The stream to save the information to</param>
        public void SaveToStream(Stream stream)
        {
            // Only the field bodies are written, with no LIST id or chunk size, so the stream must
            // already be positioned after any header the caller writes.
            foreach (WaveCommentField wf in this.fields)
            {
                // Fields whose Exists is false are skipped here, and Size leaves them out too, so
                // the two stay in step.
                if (wf.Exists)
                {
                    wf.SaveToStream(stream);
                }
            }
        }

        #endregion

        /// <summary>
        /// The offset at which the tag was loaded from the stream.
        /// </summary>
        public long OffsetInStream { get { return this.offsetInStream; } }

        /// <summary>
        /// Determines if the tag already exists in the stream.
        /// </summary>
        /// <value>True if a frame could be located within the List-chunk</value>
        public bool Exists { get { return (this.fields.Count > 0); } }

        /// <summary>
        /// Returns the name of the format WAVE
        /// </summary>
        public string Name { get { return "WAVE"; } }

        /// <summary>
        /// Versions do not exist for WAVE tags
        /// </summary>
        public string Version { get { return "N/A"; } }

        /// <summary>
        /// Calculates the size of the header (in bytes).
        /// </summary>
        /// <value>The size of all the list fields</value>
        public long Size
        {
            get
            {
                // For example, two existing fields with FrameSize 10 and 14 give 4 + 10 + 14 = 28.
                // Fields whose Exists is false add nothing.
                int retVal = 4;//LIST
                foreach (WaveCommentField wavField in this.fields)
                {
                    if (wavField.Exists)
                    {
                        retVal += (int)wavField.FrameSize;
                    }
                }
                return retVal;
            }
        }

        #region Methods to Manage Tags
        /// <summary>
        /// Copies the fields of a Wave-tag into this one
        /// </summary>
        /// <param name="source">the source for the copy</param>
        public void CopyFrom(WaveTag source)
        {
            // Appends copies that hold only Key and Content, without clearing this tag first. A
            // key present in both tags then appears twice, and lookups find this tag's earlier
            // field.
            foreach (WaveCommentField wavField in source.Fields)
            {
                var field = new WaveCommentField();
                field.Key = wavField.Key;
                field.Content = wavField.Content;
                // The new field carries no flags or sizes from the source; anything else
                // WaveCommentField derives comes from its own defaults.
                this.fields.Add(field);
            }
        }

        /// <summary>
        /// Copies the needed fields from a WaveTag to this tag
        /// </summary>
        /// <param name="source">The WaveTag to copy from</param>
        public void CopyNeededFields(WaveTag source)
        {
            // Same append behaviour as CopyFrom, but limited to source fields whose IsCopyNeeded
            // is true.
            foreach (WaveCommentField field in source.Fields)
            {
                if (field.IsCopyNeeded)
                {
                    WaveCommentField newField = new WaveCommentField()
                    {
                        Key = field.Key,
                        Content = field.Content
                    };
                    this.fields.Add(newField);
                }
            }
        }

        /// <summary>
        /// Clears the tag
        /// </summary>
        public void Clear()
        {
            // Only the field list is emptied; LISTSize, Error and the recorded offsets keep their
            // values.
            this.fields.Clear();
        }
        
        /// <summary>
        /// Deletes an individual field with the given key
        /// </summary>
        /// <param name="key">the name of the field</param>
        private void deleteField(string key)
        {
            // Exact, case-sensitive match. Only the first field with the key is removed, so
            // duplicates survive one call.
            WaveCommentField field = this.fields.FirstOrDefault(k => k.Key == key);
            if (field != null)
            {
                this.fields.Remove(field);
            }
        }

        /// <summary>
        /// Clears values that are in an undefined format
        /// </summary>
        public void ClearWaveIntegerTags()
        {
            // Removes the first field under each key that the integer setters write through
            // setIntContent, plus the track (TRKN) and disc (DISC) keys.
            deleteField("ICRD");
            deleteField("IRTD");
            deleteField("RELT");
            deleteField("QUAL");
            deleteField("RECY");
            deleteField("TRKN");
            deleteField("DISC");
            deleteField("OBSC");
        }
        #endregion

        #region getters
        /// <summary>
        /// Converts the content to a string
        /// </summary>
        /// <param name="key">the key to find</param>
        /// <returns>The content of the field or string.Empty if not existing</returns>
        private string getString(string key)
        {
            // With duplicate keys the earliest field wins. A missing key gives an empty string,
            // the same as a field with empty content.
            WaveCommentField field = this.fields.FirstOrDefault(k => k.Key == key);
            if (field != null)
            {
                return field.Content;
            }
            return string.Empty;
        }
        
        /// <summary>
        /// Converts the content to an int
        /// </summary>
        /// <param name="key">the key to find</param>
        /// <returns>The integer value of the field or -1 if not existing</returns>
        private int getInt(string key)
        {
            WaveCommentField field = this.fields.FirstOrDefault(k => k.Key == key);
            if (field != null)
            {
                int retVal = -1;
                // TryParse sets retVal to 0 when parsing fails, so a present but non-numeric field
                // gives 0 while a missing one gives -1. For example, "0042" gives 42, "4a" gives
                // 0, and an absent field gives -1.
                int.TryParse(field.Content, out retVal);
                return retVal;
            }
            return -1;
        }
        
        /// <summary>
        /// Tries to read the key, falling back to a second key if nothing was found.
        /// </summary>
        /// <param name="key">The key under which reading should be attempted first</param>
        /// <param name="key2">If no match is found at {key} attempt to read from {key2} instead</param>
        /// <returns>The field-value or string.Empty if does not exists</returns>
        private string getCustom(string key, string key2 = "")
        {
            WaveCommentField field = this.fields.FirstOrDefault(k => k.Key == key);
            string retVal = string.Empty;
            if (field != null)
            {
				retVal = field.Content;
            }
            // The fallback runs when the first key is missing or its content is empty, and only if
            // key2 is non-empty. For example, with HCF1 absent and key2 "ABCD", the ABCD field's
            // content is returned, or empty if there is none.
            if (string.IsNullOrEmpty(retVal) && !string.IsNullOrEmpty(key2))
            {
                field = this.fields.FirstOrDefault(k => k.Key == key2);
                retVal = (field == null) ? string.Empty : field.Content;
            }
            return retVal;
        }
        
        /// <summary>
        /// Gets a track number for the given key
        /// </summary>
        /// <param name="key">the key to find</param>
        /// <returns>The requested track number</returns>
        private IMTrackNumber getTrack(string key)
        {
            // Only the first TRKN, ITRK or DISC field is considered.
            WaveCommentField field = this.fields.FirstOrDefault(k => k.Key == key);
            if (field != null)
            {
                var retVal = new IMTrackNumber();
                // How the text is split into Current and Total is left to IMTrackNumber.Populate.
                retVal.Populate(field.Content);
                return retVal;
            }
            // -1 for both parts marks a missing field. CurrentTrack and TotalTracks treat any
            // value of 0 or less as missing.
            return new IMTrackNumber() { Current = -1, Total = -1 };
        }
        
        /// <summary>
        /// Gets a date for the given key
        /// </summary>
        /// <param name="key">the key to find</param>
        /// <returns>The requested date</returns>
        private IMDate getDate(string key)
        {
            WaveCommentField field = this.fields.FirstOrDefault(k => k.Key == key);
            if (field != null)
            {
                var retVal = new IMDate();
                retVal.Populate(field.Content);
                return retVal;
            }
            // A missing field gives a default IMDate instead of null.
            return new IMDate();
        }
        #endregion
        #region publicMembers

        /// <summary>
        /// Each of these string properties returns the content of the first field with its
        /// four-character key, or an empty string when there is none.
        /// </summary>
        public string Artist { get { return this.getString("IART"); } }

        public string Title { get { return this.getString("INAM"); } }

        public string Album { get { return this.getString("IPRD"); } }

        public string Comment { get { return this.getString("ICMT"); } }

        public string Genre { get { return this.getString("IGNR"); } }

        public string ISRC { get { return this.getString("ISRC"); } }

        public string Lyrics { get { return this.getString("LYRI"); } }

        public string Subtitle { get { return this.getString("SUBT"); } }

        public string AlbumArtist { get { return this.getString("IAAR"); } }

        public string Remix { get { return this.getString("REMX"); } }

        public string ArtistSortOrder { get { return this.getString("ARTS"); } }

        public string AlbumSortOrder { get { return this.getString("ALBS"); } }

        public string TitleSortOrder { get { return this.getString("TITS"); } }

        public string BandOrchestra { get { return this.getString("BAOR"); } }

        public string Biography { get { return this.getString("BIOG"); } }

        public string Bpm { get { return this.getString("IBPM"); } }

        public string Composer { get { return this.getString("IMUS"); } }

        public string Conductor { get { return this.getString("COND"); } }

        public string Copyright { get { return this.getString("ICOP"); } }

        public string EncodedBy { get { return this.getString("ITCH"); } }

        public string Lyricist { get { return this.getString("IWRI"); } }

        public string Mood { get { return this.getString("MOOD"); } }

        public string OriginalFilename { get { return this.getString("ORFN"); } }

        public string Preference { get { return this.getString("PREF"); } }

        public string Publisher { get { return this.getString("ICMS"); } }

        public string Situation { get { return this.getString("SITU"); } }

        public string Studio { get { return this.getString("ISTD"); } }

        public string Tempo { get { return this.getString("TMPO"); } }

        public string OriginalTitle { get { return this.getString("ORTI"); } }

        public string OriginalArtist { get { return this.getString("ORAR"); } }

        public string ArtistUrl { get { return this.getString("WART"); } }

        public string AudioFileUrl { get { return this.getString("WAFL"); } }

        public string OriginalLyricist { get { return this.getString("OLYR"); } }

        public string Language { get { return this.getString("ILNG"); } }

        public string PartOfSeries { get { return this.getString("PAOS"); } }

        public string Subtracks { get { return this.getString("SBTR"); } }

        #region Tag setters
        /// <summary>
        /// All setters end here. Null or empty content removes the first field with the key.
        /// Otherwise the first match is updated in place, or a new field is appended at the end, so
        /// it is written after the loaded fields. Only the first of duplicate keys is touched.
        /// </summary>
        private void setStringContent(string key, string content)
        {
            var existing = this.fields.FirstOrDefault(k => k.Key == key);
            if (string.IsNullOrEmpty(content))
            {
                if (existing != null)
                {
                    this.fields.Remove(existing);
                }
            }
            else
            {
                if (existing != null)
                {
                    existing.Content = content;
                }
                else
                {
                    var field = new WaveCommentField() { Key = key, Content = content };
                    this.fields.Add(field);
                }
            }
        }

        private void setIntContent(string key, int content)
        {
            // The "0000" format pads to at least four digits: 5 becomes "0005", 2023 stays "2023",
            // 12345 stays "12345", and -3 becomes "-0003". The result is never empty, so integer
            // setters never remove a field.
            setStringContent(key, string.Format("{0:0000}", content));
        }

        /// <summary>
        /// Each string setter stores its value under a fixed four-character key; passing null or an
        /// empty string deletes that field.
        /// </summary>
        public void SetArtist(string artist) { this.setStringContent("IART", artist); }

        public void SetTitle(string title) { this.setStringContent("INAM", title); }

        public void SetAlbum(string album) { this.setStringContent("IPRD", album); }

        public void SetComment(string comment) { this.setStringContent("ICMT", comment); }

        public void SetGenre(string genre) { this.setStringContent("IGNR", genre); }

        public void SetISRC(string isrc) { this.setStringContent("ISRC", isrc); }

        public void SetLyrics(string lyrics) { this.setStringContent("LYRI", lyrics); }

        public void SetSubtitle(string subtitle) { this.setStringContent("SUBT", subtitle); }

        public void SetAlbumArtist(string albumArtist) { this.setStringContent("IAAR", albumArtist); }

        public void SetRemix(string remix) { this.setStringContent("REMX", remix); }

        public void SetArtistSortOrder(string artistSortOrder) { this.setStringContent("ARTS", artistSortOrder); }

        public void SetAlbumSortOrder(string albumSortOrder) { this.setStringContent("ALBS", albumSortOrder); }

        public void SetTitleSortOrder(string titleSortOrder) { this.setStringContent("TITS", titleSortOrder); }

        public void SetBandOrchestra(string bandOrchestra) { this.setStringContent("BAOR", bandOrchestra); }

        public void SetBiography(string biography) { this.setStringContent("BIOG", biography); }

        public void SetBpm(string bpm) { this.setStringContent("IBPM", bpm); }

        public void SetComposer(string composer) { this.setStringContent("IMUS", composer); }

        public void SetConductor(string conductor) { this.setStringContent("COND", conductor); }

        public void SetCopyright(string copyright) { this.setStringContent("ICOP", copyright); }

        public void SetEncodedBy(string encodedBy) { this.setStringContent("ITCH", encodedBy); }

        public void SetLyricist(string lyricist) { this.setStringContent("IWRI", lyricist); }

        public void SetMood(string mood) { this.setStringContent("MOOD", mood); }

        public void SetOriginalFilename(string originalFilename) { this.setStringContent("ORFN", originalFilename); }

        public void SetPreference(string preference) { this.setStringContent("PREF", preference); }

        public void SetPublisher(string publisher) { this.setStringContent("ICMS", publisher); }

        public void SetSituation(string situation) { this.setStringContent("SITU", situation); }

        public void SetStudio(string studio) { this.setStringContent("ISTD", studio); }

        public void SetTempo(string tempo) { this.setStringContent("TMPO", tempo); }

        public void SetOriginalTitle(string originalTitle) { this.setStringContent("ORTI", originalTitle); }

        public void SetOriginalArtist(string originalArtist) { this.setStringContent("ORAR", originalArtist); }

        public void SetArtistUrl(string artistUrl) { this.setStringContent("WART", artistUrl); }

        public void SetAudioFileUrl(string audioFileUrl) { this.setStringContent("WAFL", audioFileUrl); }

        public void SetOriginalLyricist(string originalLyricist) { this.setStringContent("OLYR", originalLyricist); }

        public void SetLanguage(string language) { this.setStringContent("ILNG", language); }

        public void SetPartOfSeries(string partOfSeries) { this.setStringContent("PAOS", partOfSeries); }

        public void SetSubtracks(string subtracks) { this.setStringContent("SBTR", subtracks); }

        /// <summary>
        /// Track and disc text comes from IMTrackNumber.ContentAsString with the tag settings, and
        /// is read back through getTrack.
        /// </summary>
        public void SetTrack(IMTrackNumber track) { this.setStringContent("TRKN", track.ContentAsString(this.iimTagSettings)); }

        public void SetCD(IMTrackNumber cd) { this.setStringContent("DISC", cd.ContentAsString(this.iimTagSettings)); }
        
        public void SetRating(IEnumerable<IId3V2POPMFrame> ratings)
        {
            // Only the first frame's Rating is stored, as four digits. An empty sequence removes
            // IRTD. A null sequence throws in Any.
            if (ratings.Any())
            {
                this.setIntContent("IRTD", ratings.First().Rating);
            }
            else
            {
                this.setStringContent("IRTD", string.Empty);
            }
        }
        
        /// <summary>
        /// Enum and number setters store the integer through setIntContent; for example, a value of
        /// 3 becomes "0003".
        /// </summary>
        public void SetObscure(int obscure) { this.setIntContent("OBSC", obscure); }
        
        public void SetReleaseType(ReleaseTypes releaseType) { this.setIntContent("RELT", (int)releaseType); }

        public void SetQuality(TrackQuality quality) { this.setIntContent("QUAL", (int)quality); }

        /// <summary>
        /// These keys have matching getters further down that read the same four-character ids.
        /// </summary>
        public void SetAlbumSubtitle(string albumSubtitle) { this.setStringContent("ALSU", albumSubtitle); }

        public void SetMedia(string media) { this.setStringContent("IMED", media); }

        public void SetSoftwareSettings(string softwareSettings) { this.setStringContent("ISFT", softwareSettings); }

        public void SetAlbumArtistSortOrder(string albumArtistSortOrder) { this.setStringContent("AARS", albumArtistSortOrder); }

        public void SetCustomTagField1(string customTagField1)
        {
            // The key is HCF1 unless a mapper is present and gives a non-empty name, in which case
            // only the mapped key is written. Fields 2 to 10 follow the same pattern, with HCFX
            // for field 10.
            var tagName = "HCF1";
            if (this.customFieldMapper != null && !string.IsNullOrEmpty(this.customFieldMapper.CustomFieldMap1))
            {
                tagName = this.customFieldMapper.CustomFieldMap1;
            }
            this.setStringContent(tagName, customTagField1);
        }

        public void SetCustomTagField2(string customTagField2)
        {
            var tagName = "HCF2";
            if (this.customFieldMapper != null && !string.IsNullOrEmpty(this.customFieldMapper.CustomFieldMap2))
            {
                tagName = this.customFieldMapper.CustomFieldMap2;
            }
            this.setStringContent(tagName, customTagField2);
        }

        public void SetCustomTagField3(string customTagField3)
        {
            var tagName = "HCF3";
            if (this.customFieldMapper != null && !string.IsNullOrEmpty(this.customFieldMapper.CustomFieldMap3))
            {
                tagName = this.customFieldMapper.CustomFieldMap3;
            }
            this.setStringContent(tagName, customTagField3);
        }

        public void SetCustomTagField4(string customTagField4)
        {
            var tagName = "HCF4";
            if (this.customFieldMapper != null && !string.IsNullOrEmpty(this.customFieldMapper.CustomFieldMap4))
            {
                tagName = this.customFieldMapper.CustomFieldMap4;
            }
            this.setStringContent(tagName, customTagField4);
        }

        public void SetCustomTagField5(string customTagField5)
        {
            var tagName = "HCF5";
            if (this.customFieldMapper != null && !string.IsNullOrEmpty(this.customFieldMapper.CustomFieldMap5))
            {
                tagName = this.customFieldMapper.CustomFieldMap5;
            }
            this.setStringContent(tagName, customTagField5);
        }

        public void SetCustomTagField6(string customTagField6)
        {
            var tagName = "HCF6";
            if (this.customFieldMapper != null && !string.IsNullOrEmpty(this.customFieldMapper.CustomFieldMap6))
            {
                tagName = this.customFieldMapper.CustomFieldMap6;
            }
            this.setStringContent(tagName, customTagField6);
        }

        public void SetCustomTagField7(string customTagField7)
        {
            var tagName = "HCF7";
            if (this.customFieldMapper != null && !string.IsNullOrEmpty(this.customFieldMapper.CustomFieldMap7))
            {
                tagName = this.customFieldMapper.CustomFieldMap7;
            }
            this.setStringContent(tagName, customTagField7);
        }

        public void SetCustomTagField8(string customTagField8)
        {
            var tagName = "HCF8";
            if (this.customFieldMapper != null && !string.IsNullOrEmpty(this.customFieldMapper.CustomFieldMap8))
            {
                tagName = this.customFieldMapper.CustomFieldMap8;
            }
            this.setStringContent(tagName, customTagField8);
        }

        public void SetCustomTagField9(string customTagField9)
        {
            var tagName = "HCF9";
            if (this.customFieldMapper != null && !string.IsNullOrEmpty(this.customFieldMapper.CustomFieldMap9))
            {
                tagName = this.customFieldMapper.CustomFieldMap9;
            }
            this.setStringContent(tagName, customTagField9);
        }

        public void SetCustomTagField10(string customTagField10)
        {
            // Field 10 uses HCFX rather than a five-character key, so every default custom key
            // stays four characters long.
            var tagName = "HCFX";
            if (this.customFieldMapper != null && !string.IsNullOrEmpty(this.customFieldMapper.CustomFieldMap10))
            {
                tagName = this.customFieldMapper.CustomFieldMap10;
            }
            this.setStringContent(tagName, customTagField10);
        }

        public void SetInitialKey(string initialKey) { this.setStringContent("TKEY", initialKey); }

        public void SetAlbumversion(string albumversion) { this.setStringContent("ALVE", albumversion); }

        public void SetContentGroupDescription(string contentGroupDescription) { this.setStringContent("CGDE", contentGroupDescription); }

        public void SetCommercialUrl(string commercialUrl) { this.setStringContent("WCOM", commercialUrl); }
       
        public void SetRadioStationUrl(string radioStationUrl) { this.setStringContent("WRST", radioStationUrl); }

        public void SetPublisherUrl(string publisherUrl) { this.setStringContent("WPUB", publisherUrl); }

        public void SetInvolvedPeoples(string involvedPeoples) { this.setStringContent("TIPL", involvedPeoples); }

        public void SetMusicianCreditsList(string musicianCreditsList) { this.setStringContent("TMCL", musicianCreditsList); }

        public void SetOwner(string owner) { this.setStringContent("OWNE", owner); }

        public void SetProducedNotice(string producedNotice) { this.setStringContent("IPRO", producedNotice); }

        public void SetCatalogNumber(string catalogNumber) { this.setStringContent("CATN", catalogNumber); }

        public void SetMultipleArtists(string multipleArtists) { this.setStringContent("MART", multipleArtists); }

        /// <summary>
        /// Only the year is stored, as four digits, so month and day are lost. Reading back through
        /// getDate gives whatever IMDate.Populate makes of that text.
        /// </summary>
        public void SetOriginalRecordingDate(IMDate originalRecordingDate) { this.setIntContent("ORGY", originalRecordingDate.Year); }

        public void SetRecordingDate(IMDate recordingDate) { this.setIntContent("RECY", recordingDate.Year); }

        /// <summary>
        /// Sets the audio tagging time.
        /// </summary>
        public void SetTaggingTime(IMDate taggingTime)
        {
            // Without settings, or with SaveTaggingTime off, any existing TDTG field is removed
            // rather than left alone.
            if (this.iimTagSettings != null && this.iimTagSettings.SaveTaggingTime)
                this.setStringContent("TDTG", CommonHelpers.GetDateTimeStringForSave(taggingTime, false));
            else
                this.setStringContent("TDTG", string.Empty);
        }

        /// <summary>
        /// Stored as the year under ICRD, which is one of the keys ClearWaveIntegerTags removes.
        /// </summary>
        public void SetReleaseDate(IMDate releaseDate) { this.setIntContent("ICRD", releaseDate.Year); }

        /// <summary>
        /// These setters change nothing. Apart from Puid, the matching getters below return empty
        /// values whatever was loaded.
        /// </summary>
        public void SetPuid(string puid) {  }

        public void SetMusicBrainzArtistId(string musicBrainzArtistId) {  }

        public void SetMusicBrainzAlbumId(string musicBrainzAlbumId) {  }

        public void SetMusicBrainzRecordingId(string musicBrainzRecordingId) {}

        public void SetDiscogsReleaseId(string id) { }

        public void SetDiscogsArtistId(string id) { }

        public void SetAcoustIdFingerprint(string acoustIdFingerprint) { }

        public void SetAcoustId(string acoustId) { }

        public void SetAccurateRipId(string accurateRipId) { }

        /// <summary>
        /// Pictures are not stored; the Pictures getter returns a new empty list.
        /// </summary>
        public void SetPictures(List<IMPictureFrame> pictures) { }
            #endregion

        #region Tag properties
        /// <summary>
        /// Reads HCF1 first and falls back to the mapped key only when HCF1 is missing or empty.
        /// When both fields exist, a non-empty HCF1 wins over the mapped key that
        /// SetCustomTagField1 writes to. Fields 2 to 10 work the same way.
        /// </summary>
        public string CustomTagField1
        {
            get
            {
                if (this.customFieldMapper != null)
                    return this.getCustom("HCF1", this.customFieldMapper.CustomFieldMap1);
                // Without a mapper, only the fixed key is read.
                return this.getCustom("HCF1", "");
            }
        }

        public string CustomTagField2
        {
            get
            {
                if (this.customFieldMapper != null)
                    return this.getCustom("HCF2", this.customFieldMapper.CustomFieldMap2);
                return this.getCustom("HCF2", "");
            }
        }

        public string CustomTagField3
        {
            get
            {
                if (this.customFieldMapper != null)
                    return this.getCustom("HCF3", this.customFieldMapper.CustomFieldMap3);
                return this.getCustom("HCF3", "");
            }
        }

        public string CustomTagField4
        {
            get
            {
                if (this.customFieldMapper != null)
                    return this.getCustom("HCF4", this.customFieldMapper.CustomFieldMap4);
                return this.getCustom("HCF4", "");
            }
        }

        public string CustomTagField5
        {
            get
            {
                if (this.customFieldMapper != null)
                    return this.getCustom("HCF5", this.customFieldMapper.CustomFieldMap5);
                return this.getCustom("HCF5", "");
            }
        }

        public string CustomTagField6
        {
            get
            {
                if (this.customFieldMapper != null)
                    return this.getCustom("HCF6", this.customFieldMapper.CustomFieldMap6);
                return this.getCustom("HCF6", "");
            }
        }

        public string CustomTagField7
        {
            get
            {
                if (this.customFieldMapper != null)
                    return this.getCustom("HCF7", this.customFieldMapper.CustomFieldMap7);
                return this.getCustom("HCF7", "");
            }
        }

        public string CustomTagField8
        {
            get
            {
                if (this.customFieldMapper != null)
                    return this.getCustom("HCF8", this.customFieldMapper.CustomFieldMap8);
                return this.getCustom("HCF8", "");
            }
        }

        public string CustomTagField9
        {
            get
            {
                if (this.customFieldMapper != null)
                    return this.getCustom("HCF9", this.customFieldMapper.CustomFieldMap9);
                return this.getCustom("HCF9", "");
            }
        }

        public string CustomTagField10
        {
            get
            {
                if (this.customFieldMapper != null)
                    return this.getCustom("HCFX", this.customFieldMapper.CustomFieldMap10);
                return this.getCustom("HCFX", "");
            }
        }

        public string InitialKey { get { return this.getString("TKEY"); } }

        public string Albumversion { get { return this.getString("ALVE"); } }

        public string ContentGroupDescription { get { return this.getString("CGDE"); } }

        public string CommercialUrl { get { return this.getString("WCOM"); } }

        public string RadioStationUrl { get { return this.getString("WRST"); } }

        public string PublisherUrl { get { return this.getString("WPUB"); } }

        public string InvolvedPeoples { get { return this.getString("TIPL"); } }

        public string MusicianCreditsList { get { return this.getString("TMCL"); } }

        public string Owner { get { return this.getString("OWNE"); } }

        public string ProducedNotice { get { return this.getString("IPRO"); } }

        public string CatalogNumber { get { return this.getString("CATN"); } }

        public string MultipleArtists { get { return this.getString("MART"); } }

        /// <summary>
        /// Date getters parse whatever text is stored, while the date setters above store only a
        /// four-digit year.
        /// </summary>
        public IMDate OriginalRecordingDate { get { return this.getDate("ORGY"); } }

        public IMDate RecordingDate { get { return this.getDate("RECY"); } }

        public IMDate TaggingTime { get { return this.getDate("TDTG"); } }

        public IMDate ReleaseDate { get { return this.getDate("ICRD"); } }
        
        /// <summary>
        /// Reads a PUID field that came from the stream; SetPuid does not write one.
        /// </summary>
        public string Puid { get { return this.getString("PUID"); } }

        public string MusicBrainzArtistId { get { return string.Empty; } }

        public string MusicBrainzAlbumId { get { return string.Empty; } }

        public string MusicBrainzRecordingId { get { return string.Empty; } }

        public string DiscogsReleaseId { get { return string.Empty; } }

        public string DiscogsArtistId { get { return string.Empty; } }

        public string AcoustIdFingerprint { get { return string.Empty; } }

        public string AcoustId { get { return string.Empty; } }

        public string AccurateRipId { get { return string.Empty; } }

        /// <summary>
        /// A new empty list on each call, so changes made to it never reach the tag.
        /// </summary>
        public List<IMPictureFrame> Pictures { get { return new List<IMPictureFrame>(); } }

        public int CurrentTrack
        {
            get
            {
                // Prefers TRKN and falls back to ITRK when TRKN's current number is 0 or less.
                // With neither field present, the result is -1.
                var current = this.getTrack("TRKN").Current;
                if (current <= 0)
                    current = this.getTrack("ITRK").Current;
                return current;
            }
        }

        public int TotalTracks
        {
            get
            {
                // Same fallback for the total number of tracks.
                var total = this.getTrack("TRKN").Total;
                if (total <= 0)
                    total = this.getTrack("ITRK").Total;
                return total;
            }
        }
        
        /// <summary>
        /// -1 when there is no DISC field.
        /// </summary>
        public int CurrentCd { get { return this.getTrack("DISC").Current; } }
        
        public int TotalCds { get { return this.getTrack("DISC").Total; } }
        
        /// <summary>
        /// -1 when IRTD is missing, 0 when its text is not a number.
        /// </summary>
        public int Rating { get { return this.getInt("IRTD"); } }
        
        /// <summary>
        /// Returns null rather than an empty sequence, so callers must check before enumerating.
        /// </summary>
        public IEnumerable<IId3V2POPMFrame> Ratings { get { return null; } }
        
        public int Obscure { get { return this.getInt("OBSC"); } }
        
        /// <summary>
        /// The int is narrowed to byte before the enum cast. A missing field (-1) becomes 255 in
        /// the default unchecked context, and non-numeric text becomes 0.
        /// </summary>
        public ReleaseTypes ReleaseType { get { return (ReleaseTypes)(byte)this.getInt("RELT"); } }
        
        /// <summary>
        /// Same narrowing as ReleaseType: a missing QUAL gives 255, unparsable text gives 0.
        /// </summary>
        public TrackQuality Quality { get { return (TrackQuality)(byte)this.getInt("QUAL"); } }
        
        public string AlbumSubtitle { get { return this.getString("ALSU"); } }
        
        public string Media { get { return this.getString("IMED"); } }
        
        public string SoftwareSettings { get { return this.getString("ISFT"); } }
        
        public string AlbumArtistSortOrder { get { return this.getString("AARS"); } }

        #endregion

        /// <summary>
        /// Delivers the fields of the tag as PlainTagFrame-models
        /// </summary>
        public List<PlainTagFrame> Frames
        {
            get
            {
                var retVal = new List<PlainTagFrame>();
                // A fresh list on each call that includes every field in list order, whatever its
                // Exists flag, so it can differ from what SaveToStream writes.
                foreach (var field in this.Fields)
                {
                    retVal.Add(new PlainTagFrame(field.Key, field.Content, false));
                }
                return retVal;
            }
        }
        #endregion
    }
}
