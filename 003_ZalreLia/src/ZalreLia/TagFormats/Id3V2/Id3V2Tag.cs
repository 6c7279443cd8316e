/*
 * Keeps an ID3v2 tag as an ordered list of frame objects: it decodes the tag from a stream,
 * exposes named metadata properties over those frames, and writes the tag back. LoadFromStream
 * reads the header, then either scans v2.3/v2.4 frames itself through InternalDecode or, for any
 * other major version, reopens the file by name through TagLib; both paths fill _frameList.
 * Getters and setters find frames by four-character key or by TXXX/COMM description, and setters
 * create a frame the first time a value is set. SaveToStream runs a fixed series of normalising
 * passes over _frameList, writes a provisional header and the frames, then rewrites the header
 * with the measured length.
 */
using ZalreLia.Abstractions.Models;
using ZalreLia.Abstractions.Structs;
using ZalreLia.Abstractions.Types;
using ZalreLia.Interfaces;
using ZalreLia.TagFormats.ID3v2;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using TagLib;
using TagLib.Id3v2;
using File = TagLib.File;
using Tag = TagLib.Id3v2.Tag;

namespace ZalreLia.TagFormats
{
    /// <summary>
    /// One instance carries state from LoadFromStream, through property edits, to SaveToStream. All
    /// the interface members read or change the same _frameList, so a value set here is only
    /// persisted when SaveToStream runs afterwards.
    /// </summary>
    public class Id3V2Tag : IBaseTag, Abstractions.Interfaces.ITagPropertyGetter, Abstractions.Interfaces.ITagPropertySetter, Abstractions.Interfaces.ITagDictionary
    {
        #region Private Members

        /// <summary>
        /// Reused across loads and saves. Its TagSize bounds the decode loop and feeds PaddingSize,
        /// the v2.2 size and the early exits in InternalDecode. SaveToStream overwrites it twice
        /// through Update, and ConvertNormTag can shrink it through AdjustTagSize.
        /// </summary>
        private readonly Id3V2InternalHeader _id3V2InternalHeader = new Id3V2InternalHeader();
        /// <summary>
        /// Insertion order is write order in SaveToStream. Every lookup helper returns the first
        /// match, so when two frames share a key or description, the earliest one answers reads and
        /// receives writes. Later duplicates stay in the list and are still saved.
        /// </summary>
        private readonly List<Id3V2BaseTagFrame> _frameList = new List<Id3V2BaseTagFrame>();
        /// <summary>
        /// Set only when InternalDecodeId3V22 finishes. It makes Size report _id3V22Size instead of
        /// the header's on-disc size; Clear resets it.
        /// </summary>
        private bool _isId3V22;
        private int _id3V22Size;
        /// <summary>
        /// Stream position at the moment LoadFromStream was entered, captured before any seek, so
        /// it reflects where the caller's stream stood rather than where the header was finally
        /// read from.
        /// </summary>
        private int _offsetInStream;
        /// <summary>
        /// Mirrors the header's ValidTag after a load, is forced true by the v2.2 path and
        /// ForceSetExists, and is cleared by Clear. Size returns 0 while it is false and no v2.2
        /// load has happened.
        /// </summary>
        private bool _exists;
        private int _majorVersion;
        private int _minorVersion;
        /// <summary>
        /// When true, InternalDecode seeks over APIC frames and over every key FastloadId3V2Frames
        /// reports, instead of building frame objects. After such a load Pictures is empty and a
        /// later save writes those frames out only if something re-adds them.
        /// </summary>
        public bool FastDecoding;
        /// <summary>
        /// Read during decode, save and rating updates. Some methods test it for null before use
        /// and fall back to fixed defaults such as the "Default" rating e-mail.
        /// </summary>
        private Abstractions.Interfaces.IIMTagSettings _iimTagSettings;
        /// <summary>
        /// Decides, through IsNative, which TXXX frames TxxxFrames returns and SetTxxxFrames
        /// replaces, and supplies the extra descriptions used by the custom tag fields.
        /// </summary>
        private Abstractions.Interfaces.ICustomFieldMapper _customFieldMapper;
        /// <summary>
        /// Set only when InternalDecode stops on a padding header; it keeps its previous value
        /// otherwise, including across Clear.
        /// </summary>
        public int PaddingSize { get; set; }
        /// <summary>
        /// True after a save in which no frame bytes followed the 10-byte header. When true, the
        /// provisional header written first is left in place.
        /// </summary>
        public bool EmptyTagWritten { get; private set; }
        /// <summary>
        /// Added to TagSize to form the end position of the decode loop. When it is zero,
        /// LoadFromStream first seeks to the given offset from the start of the stream; otherwise
        /// the header is read from the current position.
        /// </summary>
        public long GlobalTagOffset { get; set; }

        /// <summary>
        /// Option flags read throughout load and save: which version to save, compatible
        /// album-artist handling, sort-order trimming and rating export. LoadFromStream sets
        /// TrueId3V24 from the header it reads.
        /// </summary>
        public Id3V2TagModes TagModes;
        /// <summary>
        /// Set by LoadFromStream. SaveToStream derives the file extension from it, and the v2.2
        /// path reopens the file through it, so that path needs a real file name.
        /// </summary>
        private string _activeFilename;

        /// <summary>
        /// Resets existence and empties the frame list, but leaves the header, versions,
        /// PaddingSize and _id3V22Size as they were. Size becomes 0 because both flags it checks
        /// are false.
        /// </summary>
        public void Clear()
        {
            _exists = false;
            _isId3V22 = false;
            _frameList.Clear();
        }

        #endregion

        #region Ctor

        /// <summary>
        /// Only stores the collaborators; nothing is read until LoadFromStream is called. Either
        /// argument may be null for members that check before use.
        /// </summary>
        public Id3V2Tag(Abstractions.Interfaces.IIMTagSettings iimTagSettings, Abstractions.Interfaces.ICustomFieldMapper customFieldMapper)
        {
            _iimTagSettings = iimTagSettings;
            _customFieldMapper = customFieldMapper;
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Removes the four replay-gain TXXX frames by description. FindTxxxFrame ignores case and
        /// returns the first match only, so one call removes at most one frame per description; a
        /// duplicate stays in the list.
        /// </summary>
        public void DeleteGainId3V2Tags()
        {
            Id3V2TXXXWXXXFrame txxxFrame = FindTxxxFrame("REPLAYGAIN_TRACK_GAIN");
            if (txxxFrame != null)
            {
                _frameList.Remove(txxxFrame);
            }

            txxxFrame = FindTxxxFrame("REPLAYGAIN_TRACK_PEAK");
            if (txxxFrame != null)
            {
                _frameList.Remove(txxxFrame);
            }

            txxxFrame = FindTxxxFrame("REPLAYGAIN_ALBUM_GAIN");
            if (txxxFrame != null)
            {
                _frameList.Remove(txxxFrame);
            }

            txxxFrame = FindTxxxFrame("REPLAYGAIN_ALBUM_PEAK");
            if (txxxFrame != null)
            {
                _frameList.Remove(txxxFrame);
            }
        }

        /// <summary>
        /// Marks the tag as present without touching the frame list, so Size then reports the
        /// header's SizeOnDisc even if nothing was decoded.
        /// </summary>
        public void ForceSetExists()
        {
            _exists = true;
        }

        /// <summary>
        /// Reads the 10-byte ID3v2 header, records version and existence, skips any extended
        /// header, then dispatches to a frame decoder by major version. The frame list is rebuilt
        /// only when the header is valid.
        /// </summary>
        public void LoadFromStream(Stream stream, string filename, SeekOrigin seekOrigin = SeekOrigin.Current, int offset = 0)
        {
            // Captured before the optional seek below, so OffsetInStream reports the caller's
            // position, not the header position.
            _offsetInStream = (int)stream.Position;
            _activeFilename = filename;

            // With no global offset the tag is taken to start at the absolute offset argument;
            // with one, reading simply continues from where the stream already is.
            if (GlobalTagOffset == 0)
            {
                stream.Seek(offset, SeekOrigin.Begin);
            }

            // The leaveOpen argument is true so that disposing the reader at the end of this block
            // does not close the caller's stream.
            using (BinaryReader reader = new BinaryReader(stream, Encoding.ASCII, true))
            {
                _id3V2InternalHeader.LoadFromStream(stream, true);

                _majorVersion = _id3V2InternalHeader.MajorVersion;
                _minorVersion = _id3V2InternalHeader.MinorVersion;

                _exists = _id3V2InternalHeader.ValidTag;

                // Everything below runs only for a valid header. On an invalid one, _exists is
                // false and the frame list is left as it was.
                if (_exists)
                {
                    // TrueId3V24 is recomputed on every valid load, so a v2.3 file loaded after a
                    // v2.4 one clears it again.
                    TagModes.TrueId3V24 = _majorVersion == 4;

                    if (_id3V2InternalHeader.ExtendedHeader)
                    {
                        reader.BaseStream.Seek(Id3V2ExtendedHeader.Decode(stream) - (_majorVersion == 3 ? 16 : 20), SeekOrigin.Current); // Decode has read 10 bytes; the size counts itself in v2.4, not in v2.3
                    }

                    // Major versions 3 and 4 go through the hand-written scanner over the reader.
                    // Any other version, 2 included, goes through TagLib, which opens the file by
                    // _activeFilename rather than reading the stream passed in.
                    if (_majorVersion == 3 || _majorVersion == 4)
                    {
                        InternalDecode(reader);
                    }
                    else
                    {
                        InternalDecodeId3V22(stream);
                    }
                }
            }
        }

        /// <summary>
        /// Derived from the header version alone, so it is true as soon as a v2.2 header has been
        /// read. The private _isId3V22 flag, by contrast, becomes true only once the TagLib path
        /// has finished.
        /// </summary>
        public bool IsId3V22 => _majorVersion == 2;

        /// <summary>
        /// Writes the tag at the current stream position, but later seeks back to position 0 to
        /// rewrite the header, so the tag must begin at the start of the stream. The five
        /// normalising passes run first because they change which frames exist and what they
        /// contain.
        /// </summary>
        public void SaveToStream(Stream stream)
        {
            // Blanking the four COMM frames first lets the next call refill the preference COMM
            // from POPM; the order of these two calls matters.
            ClearMmjbFields();
            ApplyHeliumRatingToMmjbFrame();
            // This runs before ConvertReleaseTypeToITunes, so an album-artist sort order that
            // matched the album artist is removed before it could be copied into TSO2.
            AdjustSortOrderFieldsForSave();
            ConvertReleaseTypeToITunes();
            CleanupOldFields();

            // Make sure we are in ID3v2.3 mode for certain file types
            string extension = String.Empty;
            // Without a file name the extension stays empty. The v2.3 conversion and the IsMp3File
            // flag then never apply.
            if (!string.IsNullOrEmpty(_activeFilename))
            {
                extension = Path.GetExtension(_activeFilename)?.ToLowerInvariant();
            }

            // Frames are converted to v2.3 keys only for ".mp3" files, and only when neither the
            // compatible mode nor the v2.4 save flag is set. For example, "song.MP3" lowercases to
            // ".mp3" and qualifies when both flags are false.
            if (extension == ".mp3" && !TagModes.CompatibleMode && !TagModes.SaveId3V24) // MP3 supports ID3v2.3 or ID3v2.4.
            {
                ConvertFramesToId3V23();
            }

            // Update the ID3v2 header.
            _id3V2InternalHeader.Update((int)CalculateTotalTagSize(), TagModes);
            // The provisional size is the sum of every frame's TotalFrameSize, counting frames
            // whose Exists is false. If Update leaves TagSize at zero or below, nothing at all is
            // written, not even a header.
            if (_id3V2InternalHeader.TagSize > 0)
            {
                // Save ID3v2 header.
                _id3V2InternalHeader.SaveToStream(stream);

                // Save frame list.
                SortAttachedPictures();
                // Only frames whose Exists is true are written, in list order. IsMp3File is set on
                // each frame just before it saves itself.
                foreach (Id3V2BaseTagFrame frame in _frameList)
                {
                    if (frame.Exists)
                    {
                        frame.IsMp3File = extension == ".mp3";
                        frame.SaveToStream(stream, TagModes, _iimTagSettings);
                    }
                }

                // Position 10 means only the header was written; this assumes the tag started at
                // position 0. The provisional header then stays, and no rewrite happens.
                EmptyTagWritten = stream.Position == 10;
                if (EmptyTagWritten == false)
                {
                    // The real size is the measured length minus the 10-byte header. For example,
                    // if the frames end at position 1034, the header is updated to 1024 and
                    // rewritten at position 0.
                    _id3V2InternalHeader.Update((int)stream.Position - 10, TagModes);

                    // Update the header with the final size of the tag.
                    stream.Position = 0;
                    _id3V2InternalHeader.SaveToStream(stream);
                }


                // Seek to end of stream after written tag.
                stream.Seek(0, SeekOrigin.End);
            }
        }

        /// <summary>
        /// Writes the first POPM rating into the preference COMM frame as text produced by
        /// Id3V2Helpers, creating that COMM with language "XXX" if needed. It does nothing unless
        /// SaveMMJBRating is set or when no POPM exists.
        /// </summary>
        private void ApplyHeliumRatingToMmjbFrame()
        {
            if (TagModes.SaveMMJBRating == false)
            {
                return;
            }

            // Only the first POPM frame is used, whichever user it belongs to. The cast relies on
            // every "POPM" frame being an Id3V2POPMFrame, which decoding and SetRating both
            // ensure.
            Id3V2BaseTagFrame frame = _frameList.FirstOrDefault(k => k.Key == "POPM");
            if (frame == null)
            {
                return;
            }

            // FindCommFrame compares descriptions with case, so a COMM whose description differs
            // only in case gets a second, new frame instead of being updated.
            Id3V2COMMFrame commFrame = FindCommFrame("MusicMatch_Preference");
            if (commFrame != null)
            {
                commFrame.Content = Id3V2Helpers.ConvertRatingToMmjbPreference(((Id3V2POPMFrame)frame).Rating);
            }
            else
            {
                commFrame = new Id3V2COMMFrame("COMM")
                {
                    Language = "XXX",
                    Description = "MusicMatch_Preference",
                    Content = Id3V2Helpers.ConvertRatingToMmjbPreference(((Id3V2POPMFrame)frame).Rating)
                };
                _frameList.Add(commFrame);
            }
        }

        /// <summary>
        /// With SaveOnlyDifferingSortOrder set, blanks each sort-order frame whose text equals its
        /// main field. For example, TSOA "Abbey Road" next to TALB "Abbey Road" becomes empty,
        /// while TSOA "abbey road" stays, because string.Equals compares ordinally.
        /// </summary>
        private void AdjustSortOrderFieldsForSave()
        {
            if (TagModes.SaveOnlyDifferingSortOrder == false)
            {
                return;
            }

            Id3V2BaseTagFrame frame = FindFrame("TSOA");
            if (frame != null && frame.Exists)
            {
                // Frames with these keys are assumed to be Id3V2TextFrame; the cast would throw
                // for any other type stored under the key.
                Id3V2TextFrame textFrame = (Id3V2TextFrame)frame;
                string albumFrameText = GetTextFrameContent("TALB");
                if (string.Equals(textFrame.Content, albumFrameText))
                {
                    textFrame.SetContent(string.Empty);
                }
            }

            frame = FindFrame("TSOP");
            if (frame != null && frame.Exists)
            {
                Id3V2TextFrame textFrame = (Id3V2TextFrame)frame;
                string artistFrameText = GetTextFrameContent("TPE1");
                if (string.Equals(textFrame.Content, artistFrameText))
                {
                    textFrame.SetContent(string.Empty);
                }
            }

            frame = FindFrame("TSOT");
            if (frame != null && frame.Exists)
            {
                Id3V2TextFrame textFrame = (Id3V2TextFrame)frame;
                string titleFrameText = GetTextFrameContent("TIT2");
                if (string.Equals(textFrame.Content, titleFrameText))
                {
                    textFrame.SetContent(string.Empty);
                }
            }

            // The album-artist sort-order TXXX is removed outright, not blanked, when its text
            // equals the "AlbumArtist" TXXX. If no "AlbumArtist" TXXX exists, it is kept.
            Id3V2TXXXWXXXFrame txxxFrame = FindTxxxFrame("#Helium Album Artist Sort Order");
            if (txxxFrame != null)
            {
                string albumArtistSortOrder = txxxFrame.Content;
                Id3V2TXXXWXXXFrame txxxFrameAlbumArtist = FindTxxxFrame("AlbumArtist");
                if (txxxFrameAlbumArtist != null)
                {
                    if (string.Equals(txxxFrameAlbumArtist.Content, albumArtistSortOrder))
                    {
                        _frameList.Remove(txxxFrame);
                    }
                }
            }
        }

        /// <summary>
        /// Runs two independent syncs. First the album-artist sort-order TXXX and TSO2 are
        /// reconciled in one direction or the other. Then, unless StoreITunesTags is false, the
        /// TCMP flag is set or removed from the numeric ReleaseType TXXX.
        /// </summary>
        private void ConvertReleaseTypeToITunes()
        {
            Id3V2TXXXWXXXFrame txxxFrame = FindTxxxFrame("#Helium Album Artist Sort Order");
            // A non-empty sort-order TXXX wins: its text is copied into TSO2, creating the frame
            // if absent.
            if (txxxFrame != null && !string.IsNullOrEmpty(txxxFrame.Content))
            {
                Id3V2BaseTagFrame frame = FindFrame("TSO2");
                if (frame == null)
                {
                    Id3V2TextFrame textFrame = new Id3V2TextFrame("TSO2")
                    {
                        Content = txxxFrame.Content
                    };
                    _frameList.Add(textFrame);
                }
                else
                {
                    Id3V2TextFrame textFrame = (Id3V2TextFrame)frame;
                    textFrame.Content = txxxFrame.Content;
                }
            }

            // A sort-order TXXX that exists but is empty is filled back from a non-empty TSO2.
            // When no such TXXX exists at all, TSO2 is left untouched.
            if (txxxFrame != null && string.IsNullOrEmpty(txxxFrame.Content))
            {
                Id3V2BaseTagFrame frameTso2 = FindFrame("TSO2");
                if (frameTso2 != null)
                {
                    Id3V2TextFrame textFrame = (Id3V2TextFrame)frameTso2;
                    if (!string.IsNullOrEmpty(textFrame.Content))
                    {
                        txxxFrame.Content = textFrame.Content;
                    }
                }
            }

            // Null settings do not stop the method; only settings with StoreITunesTags explicitly
            // false skip the TCMP handling.
            if (_iimTagSettings != null && _iimTagSettings.StoreITunesTags == false)
            {
                return;
            }

            bool deleteTcmpFrame = false;
            txxxFrame = FindTxxxFrame("ReleaseType");
            if (txxxFrame != null)
            {
                int parsed;
                ReleaseTypes releaseType = ReleaseTypes.Unknown;
                // Non-numeric content leaves Unknown. The cast to byte keeps only the low eight
                // bits, so "300" becomes 300 and then 44 before the enum cast.
                if (int.TryParse(txxxFrame.Content, out parsed))
                {
                    releaseType = (ReleaseTypes)(byte)parsed;
                }

                // Various Artists | Soundtrack | Audiobook
                if (releaseType == ReleaseTypes.Various_Artists ||
                    releaseType == ReleaseTypes.Soundtrack ||
                    releaseType == ReleaseTypes.Audiobook)
                {
                    // These three release types force TCMP to "1", creating the frame when it is
                    // missing.
                    Id3V2BaseTagFrame frame = FindFrame("TCMP");
                    if (frame == null)
                    {
                        Id3V2TextFrame textFrame = new Id3V2TextFrame("TCMP")
                        {
                            Content = "1"
                        };
                        _frameList.Add(textFrame);
                    }
                    else
                    {
                        Id3V2TextFrame textFrame = (Id3V2TextFrame)frame;
                        textFrame.Content = "1";
                    }
                }
                else
                {
                    // Any other release type, including Unknown from unparsable content, marks
                    // TCMP for removal.
                    deleteTcmpFrame = true;
                }
            }
            else
            {
                // Without a ReleaseType TXXX the flag is removed as well. FindTxxxFrame ignores
                // case, so "releasetype" counts as present.
                deleteTcmpFrame = true;
            }

            if (deleteTcmpFrame)
            {
                // Only the first TCMP frame is removed; a duplicate would survive.
                Id3V2BaseTagFrame frame = FindFrame("TCMP");
                if (frame != null)
                {
                    _frameList.Remove(frame);
                }
            }
        }

        /// <summary>
        /// Blanks, rather than removes, the first COMM frame for each of four fixed descriptions.
        /// Descriptions are matched with case, and the frames stay in the list with empty content.
        /// </summary>
        private void ClearMmjbFields()
        {
            List<string> mmjbDescription = new List<string>();
            mmjbDescription.Add("MusicMatch_Mood");
            mmjbDescription.Add("MusicMatch_Preference");
            mmjbDescription.Add("MusicMatch_Situation");
            mmjbDescription.Add("MusicMatch_Tempo");

            foreach (string description in mmjbDescription)
            {
                Id3V2COMMFrame commFrame = FindCommFrame(description);
                if (commFrame != null)
                {
                    commFrame.Content = string.Empty;
                }
            }
        }

        /// <summary>
        /// Blanks a set of older TXXX descriptions and one COMM description before writing. TXXX
        /// descriptions match case-insensitively, so "mood" is blanked along with "MOOD". After a
        /// save, the fallbacks that PartOfSeries, Obscure, ReleaseType and AlbumArtist read from
        /// these frames come back empty.
        /// </summary>
        private void CleanupOldFields()
        {
            List<string> commFieldsToDelete = new List<string>()
            {
                "MusicMatch_Mood"
            };

            List<string> txxxFieldsToDelete = new List<string>();
            txxxFieldsToDelete.Add("#Helium2 AlbumArtist");
            txxxFieldsToDelete.Add("#Helium Comment");
            txxxFieldsToDelete.Add("#Helium2 PartOfSeries");
            txxxFieldsToDelete.Add("#Helium Obscure");
            txxxFieldsToDelete.Add("#Helium2 ReleaseType");
            txxxFieldsToDelete.Add("MOOD");

            foreach (string description in txxxFieldsToDelete)
            {
                Id3V2TXXXWXXXFrame txxxFrame = FindTxxxFrame(description);
                if (txxxFrame != null)
                {
                    txxxFrame.Content = string.Empty;
                }
            }

            foreach (string description in commFieldsToDelete)
            {
                Id3V2COMMFrame commFrame = FindCommFrame(description);
                if (commFrame != null)
                {
                    commFrame.Content = string.Empty;
                }
            }
        }

        /// <summary>
        /// Rewrites v2.4-only frames for a v2.3 save. Ten keys have their content blanked and two
        /// date keys are renamed in place: TDRC to TYER and TDOR to TORY. Keys can be changed
        /// during the loop because the list itself is not modified.
        /// </summary>
        private void ConvertFramesToId3V23()
        {
            foreach (Id3V2BaseTagFrame frame in _frameList)
            {
                bool delete = false;
                switch (frame.Key)
                {
                    case "TMCL":
                    case "TIPL":
                    case "TDRL":
                    case "TDTG":
                    case "TMOO":
                    case "TPRO":
                    case "TSOA":
                    case "TSOP":
                    case "TSOT":
                    case "TSST":
                        // The blanked frames are cast to Id3V2TextFrame afterwards, so every key
                        // in this group must hold a text frame.
                        delete = true;
                        break;

                    case "TDRC":
                        frame.Key = "TYER";
                        break;

                    case "TDOR":
                        frame.Key = "TORY";
                        break;
                }

                if (delete)
                {
                    ((Id3V2TextFrame)frame).Content = string.Empty;
                }
            }
        }

        /// <summary>
        /// Counts all frames, including those that will not be written because Exists is false. The
        /// header therefore starts with a provisional size that SaveToStream corrects after
        /// writing.
        /// </summary>
        private long CalculateTotalTagSize()
        {
            long totalTagSize = 0;
            foreach (Id3V2BaseTagFrame childFrame in _frameList)
            {
                totalTagSize += childFrame.TotalFrameSize;
            }

            return totalTagSize;
        }

        private void SortAttachedPictures()
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Reads the first TSO2 frame, or returns empty when there is none. The cast assumes a text
        /// frame under that key.
        /// </summary>
        public string TunesTso2
        {
            get
            {
                Id3V2BaseTagFrame tso2Frame = FindFrame("TSO2");
                if (tso2Frame != null)
                {
                    return ((Id3V2TextFrame)tso2Frame).Content;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns a new list on each call, holding only COMM frames that report IsNative. Adding
        /// to or removing from the returned list does not change the tag, but editing a frame in it
        /// does, because the same frame objects are shared.
        /// </summary>
        public List<Id3V2COMMFrame> CommFrames
        {
            get
            {
                List<Id3V2COMMFrame> result = new List<Id3V2COMMFrame>();
                foreach (Id3V2BaseTagFrame frame in _frameList)
                {
                    Id3V2COMMFrame commFrame = frame as Id3V2COMMFrame;
                    if (commFrame?.IsNative == true)
                    {
                        result.Add(commFrame);
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Replaces every native COMM frame with the given ones, which are appended at the end of
        /// the list; non-native COMM frames stay. Each element must be an Id3V2COMMFrame, or the
        /// cast throws.
        /// </summary>
        public void SetCommFrames(IEnumerable<Abstractions.Interfaces.IId3V2CommFrame> commFrames)
        {
            List<Id3V2COMMFrame> toRemoveList = new List<Id3V2COMMFrame>();
            foreach (Id3V2BaseTagFrame frame in _frameList)
            {
                Id3V2COMMFrame commFrame = frame as Id3V2COMMFrame;
                if (commFrame?.IsNative == true)
                {
                    toRemoveList.Add(commFrame);
                }
            }

            foreach (Id3V2COMMFrame frame in toRemoveList)
            {
                _frameList.Remove(frame);
            }

            foreach (Abstractions.Interfaces.IId3V2CommFrame commFrame in commFrames)
            {
                _frameList.Add((Id3V2COMMFrame)commFrame);
            }
        }

        /// <summary>
        /// Filters by IsNative with the custom field mapper, so the result depends on which
        /// descriptions the mapper claims. TxxxFramesAll below skips that filter.
        /// </summary>
        public List<Id3V2TXXXWXXXFrame> TxxxFrames
        {
            get
            {
                List<Id3V2TXXXWXXXFrame> result = new List<Id3V2TXXXWXXXFrame>();
                foreach (Id3V2BaseTagFrame frame in _frameList)
                {
                    Id3V2TXXXWXXXFrame txxxFrame = frame as Id3V2TXXXWXXXFrame;
                    if (txxxFrame?.IsNative(_customFieldMapper) == true)
                    {
                        result.Add(txxxFrame);
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Every frame of the shared TXXX/WXXX type, native or not, in list order; WXXX frames are
        /// included because they use the same class.
        /// </summary>
        public List<Id3V2TXXXWXXXFrame> TxxxFramesAll
        {
            get
            {
                List<Id3V2TXXXWXXXFrame> result = new List<Id3V2TXXXWXXXFrame>();
                foreach (Id3V2BaseTagFrame frame in _frameList)
                {
                    Id3V2TXXXWXXXFrame txxxFrame = frame as Id3V2TXXXWXXXFrame;
                    if (txxxFrame != null)
                    {
                        result.Add(txxxFrame);
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// A null argument leaves the list untouched. Otherwise native TXXX frames are removed and
        /// the given list is appended as is, so duplicate descriptions in the input are kept and
        /// FindTxxxFrame then answers with the earliest one.
        /// </summary>
        public void SetTxxxFrames(List<Id3V2TXXXWXXXFrame> txxxFrames)
        {
            if (txxxFrames == null)
            {
                return;
            }

            List<Id3V2TXXXWXXXFrame> toRemoveList = new List<Id3V2TXXXWXXXFrame>();
            foreach (Id3V2BaseTagFrame frame in _frameList)
            {
                Id3V2TXXXWXXXFrame txxxFrame = frame as Id3V2TXXXWXXXFrame;
                if (txxxFrame?.IsNative(_customFieldMapper) == true)
                {
                    toRemoveList.Add(txxxFrame);
                }
            }

            foreach (Id3V2TXXXWXXXFrame frame in toRemoveList)
            {
                _frameList.Remove(frame);
            }

            foreach (Id3V2TXXXWXXXFrame txxxFrame in txxxFrames)
            {
                _frameList.Add(txxxFrame);
            }
        }

        /// <summary>
        /// Counts native COMM frames only; frames that report IsNative as false do not count toward
        /// the "more than one" result.
        /// </summary>
        public bool HasMultipleComments
        {
            get
            {
                int commentCount = 0;
                foreach (Id3V2BaseTagFrame frame in _frameList)
                {
                    Id3V2COMMFrame commFrame = frame as Id3V2COMMFrame;
                    if (commFrame?.IsNative == true)
                    {
                        commentCount++;
                    }
                }

                return commentCount > 1;
            }
        }

        /// <summary>
        /// Matches descriptions with invariant culture and ignoring case, and returns the first
        /// hit. WXXX frames share the class, so a WXXX whose description matches can be returned as
        /// well. Null when nothing matches.
        /// </summary>
        public Id3V2TXXXWXXXFrame FindTxxxFrame(string desc)
        {
            foreach (Id3V2BaseTagFrame frame in _frameList)
            {
                Id3V2TXXXWXXXFrame txxxFrame = frame as Id3V2TXXXWXXXFrame;
                Id3V2TXXXWXXXFrame frameToUse = txxxFrame;
                if (txxxFrame != null && string.Equals(frameToUse.Description, desc, StringComparison.InvariantCultureIgnoreCase))
                {
                    return frameToUse;
                }
            }

            return null;
        }

        /// <summary>
        /// Exact, case-sensitive key comparison; the first frame in list order wins.
        /// </summary>
        private Id3V2BaseTagFrame FindFrame(string key)
        {
            return _frameList.FirstOrDefault(k => k.Key == key);
        }

        /// <summary>
        /// Matches the POPM e-mail exactly. The foreach cast assumes every "POPM" frame is an
        /// Id3V2POPMFrame.
        /// </summary>
        private Id3V2POPMFrame FindPopmFrame(string name)
        {
            IEnumerable<Id3V2BaseTagFrame> controlList = _frameList.Where((Id3V2BaseTagFrame k) => k.Key == "POPM");
            foreach (Id3V2POPMFrame popFrame in controlList)
            {
                if (string.Equals(popFrame.EMail, name))
                {
                    return popFrame;
                }
            }

            return null;
        }

        /// <summary>
        /// Unlike FindTxxxFrame, the description match here is ordinal and case-sensitive, and the
        /// language is ignored, so the first COMM with that description in any language is
        /// returned.
        /// </summary>
        private Id3V2COMMFrame FindCommFrame(string desc)
        {
            foreach (Id3V2BaseTagFrame frame in _frameList)
            {
                Id3V2COMMFrame commFrame = frame as Id3V2COMMFrame;
                Id3V2COMMFrame frameToUse = commFrame;
                if (commFrame != null && string.Equals(frameToUse.Description, desc))
                {
                    return frameToUse;
                }
            }

            return null;
        }

        /// <summary>
        /// Used during decode to drop a COMM that repeats both the description and the content of
        /// one already kept. A COMM with the same description but different text is still added.
        /// </summary>
        private Id3V2COMMFrame FindCommFrameExact(string desc, string content)
        {
            foreach (Id3V2BaseTagFrame frame in _frameList)
            {
                Id3V2COMMFrame commFrame = frame as Id3V2COMMFrame;
                Id3V2COMMFrame frameToUse = commFrame;
                if (commFrame != null && string.Equals(frameToUse.Description, desc) && string.Equals(frameToUse.Content, content))
                {
                    return frameToUse;
                }
            }

            return null;
        }

        /// <summary>
        /// True as soon as one APIC frame reports IncorrectMime; pictures skipped by FastDecoding
        /// are never checked.
        /// </summary>
        public bool HasIncorrectApicMimeFrames
        {
            get
            {
                foreach (Id3V2BaseTagFrame frame in _frameList)
                {
                    Id3V2APICFrame apicFrame = frame as Id3V2APICFrame;
                    Id3V2APICFrame frameToUse = apicFrame;
                    if (apicFrame != null && frameToUse.IncorrectMime)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Scans frames from the current position until TagSize plus GlobalTagOffset, until
        /// padding, or until one of several break conditions. Each pass reads a header, repositions
        /// around damaged or odd data, then hands the body to the matching frame class. After the
        /// loop, multi-artist, subtitle, year and NORM fix-ups run over the collected list.
        /// </summary>
        private void InternalDecode(BinaryReader reader)
        {
            _frameList.Clear();
            Id3V2FrameHeader decodeMarker = new Id3V2FrameHeader();
            bool atPadding = false;
            long decodeMarkerChecker = 0;
            int decodeMarkerTimer = 0;
            bool webLinks = false;
            // For example, with TagSize 4000 and GlobalTagOffset 0, the loop stops once the
            // position reaches 4000.
            long maxDecodePos = _id3V2InternalHeader.TagSize + GlobalTagOffset;
            while ((reader.BaseStream.Position < maxDecodePos) && atPadding == false)
            {
                decodeMarker.LoadFromStream(reader, TagModes);
                // A stall guard: when a header read ends where the previous one ended, a counter
                // rises, and the eleventh such stall ends the loop. The counter is never reset, so
                // stalls spread across the whole tag add up.
                if (reader.BaseStream.Position == decodeMarkerChecker)
                {
                    decodeMarkerTimer++;
                    if (decodeMarkerTimer > 10)
                    {
                        break;
                    }
                }

                decodeMarkerChecker = reader.BaseStream.Position;

                // For some reason it reads two PIC frames in a row not fast enough and parsing fails for all remaining frames (Error in MKFastloadDecode)
                if (decodeMarker.Key == "PIC\0")
                {
                    // Backs up eleven bytes from the end of the header just read and reads the
                    // header again from there.
                    reader.BaseStream.Position = reader.BaseStream.Position - 11;
                    decodeMarker.LoadFromStream(reader, TagModes);
                }

                // A key that fails validation is either padding, which ends the scan, or garbage.
                // For garbage, the stream backs up nine bytes and the loop tries again from a
                // slightly later position than the failed header began.
                if (Id3V2Helpers.IsValidId3V2Key(decodeMarker.Key) == false)
                {
                    atPadding = decodeMarker.IsPadding;
                    if (atPadding == false)
                    {
                        reader.BaseStream.Position -= 9;
                    }
                    else
                    {
                        reader.BaseStream.Position -= 10;
                        // The bytes from the start of the padding header to the tag end. For
                        // example, with TagSize 2048 and padding starting at position 1800, the
                        // result is 2048 + 10 - 1800 = 258.
                        PaddingSize = (int)((_id3V2InternalHeader.TagSize + 10) - reader.BaseStream.Position);
                    }
                }
                else
                {
                    // The 4-byte data length indicator that precedes the body when this flag is
                    // set is skipped, not stored.
                    if (decodeMarker.DataLengthIndicator)
                    {
                        reader.BaseStream.Position += 4;
                    }

                    // NCON bodies are read into a frame that is thrown away. If the next four
                    // bytes are not a valid frame ID, decoding stops entirely; otherwise the same
                    // header is still dispatched below.
                    if (decodeMarker.Key == "NCON")
                    {
                        Id3V2UndefinedFrame tempUFID = new Id3V2UndefinedFrame(decodeMarker, "");
                        tempUFID.LoadFromStream(reader.BaseStream, false);

                        long nconPos = reader.BaseStream.Position;
                        string nconNext4 = CommonHelpers.GetFixedSizeString(reader.BaseStream, 4);
                        reader.BaseStream.Position = nconPos;

                        if (!ValidId3V2Frames.IsValid(nconNext4))
                        {
                            break;
                        }
                    }

                    // MJCF bodies are consumed and discarded, and the loop moves to the next
                    // header.
                    if (decodeMarker.Key == "MJCF")
                    {
                        Id3V2UndefinedFrame tempUFID = new Id3V2UndefinedFrame(decodeMarker, "");
                        tempUFID.LoadFromStream(reader.BaseStream, decodeMarker.Unsynchronization);
                        continue;
                    }

                    // A one-byte WOAR is stepped over and never stored.
                    if (decodeMarker.Key == "WOAR" && decodeMarker.Size == 1)
                    {
                        reader.BaseStream.Position += 1;
                        continue;
                    }

                    // Seeing NORM sets webLinks, so ConvertNormTag runs after the loop. The next
                    // 86 bytes are skipped and another header is read, with "COM " renamed to
                    // "COMM".
                    if (decodeMarker.Key == "NORM")
                    {
                        webLinks = true;
                        reader.BaseStream.Position += 86;
                        decodeMarker.LoadFromStream(reader, TagModes);
                        if (decodeMarker.Key == "COM ")
                        {
                            decodeMarker.Key = "COMM";
                        }
                    }

                    // The three markers here and below each end decoding after moving TagSize
                    // bytes forward from the current position.
                    if (decodeMarker.Key == "\0\0MP" && decodeMarker.FirstFourBytesAsString == "3ext")
                    {
                        reader.BaseStream.Position += _id3V2InternalHeader.TagSize;
                        break;
                    }

                    if (decodeMarker.Key == "\0MP3")
                    {
                        reader.BaseStream.Position += _id3V2InternalHeader.TagSize;
                        break;
                    }

                    if (decodeMarker.Key == "MP3e")
                    {
                        reader.BaseStream.Position += _id3V2InternalHeader.TagSize;
                        break;
                    }

                    // A two-byte COMM is probed: its body is skipped and a header is read behind
                    // it. If that header is not a valid extended key, backing up 12 bytes returns
                    // to just after the COMM header. Otherwise, backing up 10 bytes rereads the
                    // probed header as the current frame.
                    if (decodeMarker.Key == "COMM" && decodeMarker.Size == 2)
                    {
                        reader.BaseStream.Position += 2;
                        Id3V2FrameHeader checker = new Id3V2FrameHeader();
                        checker.LoadFromStream(reader, TagModes);
                        if (!ValidId3V2Frames.IsValidExtended(checker.Key))
                        {
                            reader.BaseStream.Position -= 12;
                        }
                        else
                        {
                            reader.BaseStream.Position -= 10;
                            decodeMarker.LoadFromStream(reader, TagModes);
                        }
                    }

                    // A key whose first character is NUL ends the scan, one byte further on.
                    if (decodeMarker.Key[0] == 0)
                    {
                        reader.BaseStream.Position += 1;
                        break;
                    }

                    // When the header's first four bytes read as a valid frame ID, the stream
                    // backs up six bytes and the header is read again.
                    if (ValidId3V2Frames.IsValid(decodeMarker.FirstFourBytesAsString))
                    {
                        reader.BaseStream.Position -= 6;
                        decodeMarker.LoadFromStream(reader, TagModes);
                    }

                    // A four-byte peek at the body, with no net move of the stream.
                    long tempPos = reader.BaseStream.Position;
                    string next4 = CommonHelpers.GetFixedSizeString(reader.BaseStream, 4);
                    reader.BaseStream.Position = tempPos;

                    // The body is dispatched only when it does not itself start with a valid frame
                    // ID. Otherwise nothing is consumed, so the next pass reads a header where
                    // this body begins.
                    if (!ValidId3V2Frames.IsValid(next4))
                    {
                        // A key that is neither experimental nor valid ends the scan at absolute
                        // position TagSize from the start of the stream.
                        if (!Id3V2Helpers.IsExperimentalFrame(decodeMarker.Key) && !ValidId3V2Frames.IsValid(decodeMarker.Key))
                        {
                            reader.BaseStream.Seek(_id3V2InternalHeader.TagSize, SeekOrigin.Begin);
                            break;
                        }

                        // The compression flags can be ignored. If they are set, the framesize will tell us to skip.
                        if (decodeMarker.Compression)
                        {
                            reader.BaseStream.Seek(decodeMarker.Size, SeekOrigin.Current);
                        }
                        else if (FastDecoding && FastloadId3V2Frames.IsFastloadFrame(decodeMarker.Key))
                        {
                            reader.BaseStream.Seek(decodeMarker.Size, SeekOrigin.Current);
                        }
                        else if (decodeMarker.Key == "APIC")
                        {
                            if (FastDecoding)
                            {
                                reader.BaseStream.Seek(decodeMarker.Size, SeekOrigin.Current);
                            }
                            else
                            {
                                // APIC bodies of 32 bytes or less are skipped, not stored. Larger
                                // ones get the settings through Session before loading.
                                if (decodeMarker.Size > 32)
                                {
                                    Id3V2APICFrame picTag = new Id3V2APICFrame(decodeMarker, "")
                                    {
                                        Session = _iimTagSettings
                                    };
                                    picTag.LoadFromStream(reader.BaseStream, decodeMarker.Unsynchronization);
                                    _frameList.Add(picTag);
                                }
                                else
                                {
                                    reader.BaseStream.Seek(decodeMarker.Size, SeekOrigin.Current);
                                }
                            }
                        }
                        else if (decodeMarker.Key == "COMM")
                        {
                            // The COMM frame receives the tag size before loading. Any exception
                            // while loading ends the whole scan; frames kept so far remain, and
                            // the post-loop fix-ups still run.
                            Id3V2COMMFrame commTag = new Id3V2COMMFrame(decodeMarker, "");
                            try
                            {
                                commTag.TagSize = _id3V2InternalHeader.TagSize;
                                commTag.LoadFromStream(reader.BaseStream, decodeMarker.Unsynchronization);
                                if (FindCommFrameExact(commTag.Description, commTag.Content) == null)
                                {
                                    _frameList.Add(commTag);
                                }
                            }
                            catch (Exception)
                            {
                                break;
                            }
                        }
                        else if (decodeMarker.Key == "TXXX")
                        {
                            // Some TXXX descriptions are rewritten or diverted; every other TXXX
                            // is added unless a frame with the same description, ignoring case, is
                            // already in the list.
                            bool addToList = true;
                            Id3V2TXXXWXXXFrame txxxTag = new Id3V2TXXXWXXXFrame(decodeMarker, "");
                            txxxTag.LoadFromStream(reader.BaseStream, decodeMarker.Unsynchronization);

                            // look for Helium2 tags
                            if (txxxTag.Description == "#Helium2 Rating")
                            {
                                // The older rating description is renamed and its value rescaled
                                // by UpsizeSmallRating before the duplicate check, so a later TXXX
                                // with the new name is then dropped as a duplicate.
                                txxxTag.Description = "#Helium Rating";
                                txxxTag.Content = CommonHelpers.UpsizeSmallRating(txxxTag.Content);
                            }
                            else if (txxxTag.Description == "MOOD")
                            {
                                // MOOD is turned into a TMOO text frame only if no TMOO exists
                                // yet. The TXXX itself is never kept, and a TMOO found later in
                                // the tag is then dropped by the text-frame duplicate check.
                                if (_frameList.FirstOrDefault((Id3V2BaseTagFrame k) => k.Key == "TMOO") == null)
                                {
                                    Id3V2TextFrame textFrame = new Id3V2TextFrame { Key = "TMOO" };
                                    textFrame.SetContent(txxxTag.Content);
                                    _frameList.Add(textFrame);
                                }

                                addToList = false;
                            }
                            else if (txxxTag.Description == "ALBUM ARTIST")
                            {
                                // Only the exact uppercase "ALBUM ARTIST" is dropped, because this
                                // comparison is ordinal; "Album Artist" passes through and is read
                                // by AlbumArtist.
                                addToList = false;
                            }

                            if (addToList && FindTxxxFrame(txxxTag.Description) == null)
                            {
                                _frameList.Add(txxxTag);
                            }
                        }
                        else if (decodeMarker.Key == "WXXX")
                        {
                            Id3V2TXXXWXXXFrame wxxxTag = new Id3V2TXXXWXXXFrame(decodeMarker, "");
                            wxxxTag.LoadFromStream(reader.BaseStream, decodeMarker.Unsynchronization);
                            // WXXX duplicates are checked with FindTxxxFrame, which also sees TXXX
                            // frames, so a WXXX whose description matches an earlier TXXX is
                            // dropped.
                            if (FindTxxxFrame(wxxxTag.Description) == null)
                            {
                                _frameList.Add(wxxxTag);
                            }
                        }
                        else if (decodeMarker.Key == "USLT")
                        {
                            // USLT frames are all kept, whatever their language; Lyrics returns
                            // the first one.
                            Id3V2USLTFrame lyricsTag = new Id3V2USLTFrame(decodeMarker, "");
                            lyricsTag.LoadFromStream(reader.BaseStream, decodeMarker.Unsynchronization);
                            _frameList.Add(lyricsTag);
                        }
                        else if (decodeMarker.Key == "POPM")
                        {
                            // A POPM whose e-mail repeats an earlier one is dropped, and kept
                            // ratings are clamped with CorrectRatingBounds. A load failure is
                            // swallowed, and the loop carries on from wherever the failed read
                            // left the stream.
                            try
                            {
                                Id3V2POPMFrame ratingTag = new Id3V2POPMFrame(decodeMarker, "");
                                ratingTag.LoadFromStream(reader.BaseStream, decodeMarker.Unsynchronization);
                                if (FindPopmFrame(ratingTag.EMail) == null)
                                {
                                    ratingTag.Rating = (byte)(CommonHelpers.CorrectRatingBounds(ratingTag.Rating));
                                    _frameList.Add(ratingTag);
                                }
                            }
                            catch
                            {
                            }
                        }
                        else if (decodeMarker.Key == "PCNT")
                        {
                            Id3V2PCNTFrame playCountTag = new Id3V2PCNTFrame(decodeMarker, "");
                            playCountTag.LoadFromStream(reader.BaseStream, decodeMarker.Unsynchronization);
                            _frameList.Add(playCountTag);
                        }
                        else if (Id3V2WebFrames.IsWebFrame(decodeMarker.Key))
                        {
                            // For web frames, only the first frame of each key is kept.
                            Id3V2WebFrame webFrameTag = new Id3V2WebFrame(decodeMarker, "");
                            webFrameTag.LoadFromStream(reader.BaseStream, decodeMarker.Unsynchronization);
                            if (_frameList.FirstOrDefault(x => x.Key == decodeMarker.Key) == null)
                            {
                                _frameList.Add(webFrameTag);
                            }
                        }
                        else if (Id3V2Helpers.IsExperimentalFrame(decodeMarker.Key))
                        {
                            // Experimental frames are stored only when their size is from 1 to
                            // 1048575 bytes. For other sizes, nothing is consumed here, so the
                            // next header is read from the start of the body.
                            if (decodeMarker.Size < 1048576 && decodeMarker.Size > 0)
                            {
                                Id3V2UndefinedFrame experimentalTag = new Id3V2UndefinedFrame(decodeMarker, "");
                                experimentalTag.LoadFromStream(reader.BaseStream, decodeMarker.Unsynchronization);
                                _frameList.Add(experimentalTag);
                            }
                        }
                        else if (Id3V2UnhandledFrames.IsUnhandledFrame(decodeMarker.Key))
                        {
                            Id3V2UndefinedFrame unhandledFrame = new Id3V2UndefinedFrame(decodeMarker, "");
                            unhandledFrame.LoadFromStream(reader.BaseStream, decodeMarker.Unsynchronization);
                            _frameList.Add(unhandledFrame);
                        }
                        else if (Id3V2TextFrames.IsTextFrame(decodeMarker.Key))
                        {
                            // Text frames are deduplicated by key: the first TPE1, TALB and so on
                            // wins, and later ones are read but discarded.
                            Id3V2TextFrame textTag = new Id3V2TextFrame(decodeMarker, "");
                            textTag.LoadFromStream(reader.BaseStream, decodeMarker.Unsynchronization);
                            if (_frameList.FirstOrDefault(x => x.Key == decodeMarker.Key) == null)
                            {
                                _frameList.Add(textTag);
                            }
                        }
                        else
                        {
                            // Keys no class above claims are converted through
                            // InternalFrameConversion, unless the header is padding, which ends
                            // the loop.
                            atPadding = decodeMarker.IsPadding;
                            if (atPadding == false)
                            {
                                InternalFrameConversion(decodeMarker, reader);
                            }
                        }
                    }
                }
            }

            // The fix-ups run in this order, after all frames are collected, so they see the
            // complete list.
            ConvertMultipleTpe1();
            ConvertMp3TagFields();

            // A lone TYER is renamed to TDRC. When both exist, TYER is blanked and stays in the
            // list with empty content.
            Id3V2BaseTagFrame frameTyer = FindFrame("TYER");
            Id3V2BaseTagFrame frameTdrc = FindFrame("TDRC");
            if (frameTdrc == null && frameTyer != null)
            {
                frameTyer.Key = "TDRC";
            }
            else if (frameTdrc != null && frameTyer != null)
            {
                (frameTyer as Id3V2TextFrame).SetContent(string.Empty);
            }

            // Runs after the other fix-ups, because ConvertNormTag uses the position of the last
            // frame in the list.
            if (webLinks)
            {
                ConvertNormTag(reader);
            }
        }

        /// <summary>
        /// Joins NUL-separated artist names in the first TPE1 with commas, and records a
        /// multiple-artists TXXX if none exists. For example, "A\0B\0" splits into A, B and an
        /// empty entry, giving TPE1 "A,B," and TXXX "A|,B|" once the final character is dropped.
        /// </summary>
        private void ConvertMultipleTpe1()
        {
            Id3V2BaseTagFrame artistFrame = _frameList.FirstOrDefault(k => k.Key == "TPE1");
            if (artistFrame != null)
            {
                Id3V2TextFrame frameOut = (Id3V2TextFrame)artistFrame;
                string original = frameOut.Content;
                if (original.IndexOf('\0') != -1)
                {
                    string[] entries = original.Split('\0');
                    string newSeparator = string.Join(",", entries);
                    frameOut.SetContent(newSeparator);

                    Id3V2TXXXWXXXFrame txxx = FindTxxxFrame("#Helium Multiple Artists");
                    if (txxx == null)
                    {
                        txxx = new Id3V2TXXXWXXXFrame("TXXX") { Description = "#Helium Multiple Artists" };

                        string upvalue = newSeparator.Replace(",", "|,");
                        upvalue = upvalue.Substring(0, upvalue.Length - 1);
                        txxx.Content = upvalue;
                        _frameList.Add(txxx);
                    }
                }
            }
        }

        /// <summary>
        /// Maps text-field TXXX frames onto standard frames. SETSUBTITLE fills TSST, and
        /// "AlbumArtist" fills TPE2 when StoreITunesTags is set; neither overwrites an existing
        /// frame. A textual release type is mapped to its numeric form.
        /// </summary>
        private void ConvertMp3TagFields()
        {
            Id3V2TXXXWXXXFrame setSubtitleFrame = FindTxxxFrame("SETSUBTITLE");
            if (setSubtitleFrame != null)
            {
                Id3V2BaseTagFrame tSST = _frameList.FirstOrDefault(k => k.Key == "TSST");
                if (tSST == null)
                {
                    Id3V2TextFrame textFrame = new Id3V2TextFrame("TSST");
                    textFrame.SetContent(setSubtitleFrame.Content);
                    _frameList.Add(textFrame);
                }
            }

            setSubtitleFrame = FindTxxxFrame("AlbumArtist");
            if (setSubtitleFrame != null)
            {
                Id3V2BaseTagFrame tpe2 = _frameList.FirstOrDefault(k => k.Key == "TPE2");
                if (tpe2 == null && _iimTagSettings.StoreITunesTags)
                {
                    Id3V2TextFrame textFrame = new Id3V2TextFrame("TPE2");
                    textFrame.SetContent(setSubtitleFrame.Content);
                    _frameList.Add(textFrame);
                }
            }

            // Only when ReleaseType is not a number. For example, a ReleaseType TXXX holding
            // "Soundtrack" parses to Unknown, is found again here because the lookup ignores case,
            // and, if the mapper's text for some type equals it, is blanked and then rewritten by
            // SetReleaseType as that type's number.
            if (ReleaseType == ReleaseTypes.Unknown)
            {
                setSubtitleFrame = FindTxxxFrame("releasetype");
                if (setSubtitleFrame != null)
                {
                    // map the release type
                    if (_iimTagSettings.ReleaseTypeMapper != null)
                    {
                        foreach (ReleaseTypes rt in _iimTagSettings.ReleaseTypeMapper.Keys)
                        {
                            // The mapper's text and the frame's text are compared with the current
                            // culture and ignoring case; the first matching entry wins.
                            if (_iimTagSettings.ReleaseTypeMapper[rt].Equals(setSubtitleFrame.Content, StringComparison.CurrentCultureIgnoreCase))
                            {
                                setSubtitleFrame.Content = string.Empty;
                                SetReleaseType(rt);
                                return;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Starting where the last frame in the list ends, reads headers until one reports padding,
        /// then shrinks the header's tag size from that position. For example, if the padding
        /// header read ends at 5017, AdjustTagSize receives 5017 - 6 - 10 - 1 = 5000.
        /// </summary>
        private void ConvertNormTag(BinaryReader reader)
        {
            Id3V2BaseTagFrame frame = _frameList[_frameList.Count - 1];
            long offset = frame.OffsetInStream + frame.FrameSize;

            reader.BaseStream.Seek(offset, SeekOrigin.Begin);

            Id3V2FrameHeader f = new Id3V2FrameHeader();
            while (f.IsPadding == false)
            {
                f.LoadFromStream(reader, TagModes);
            }

            offset = (reader.BaseStream.Position - 6) - 10 - 1;
            _id3V2InternalHeader.AdjustTagSize((int)offset);
        }

        /// <summary>
        /// These are converted to ID3v2.4 frames that are correctly understood by the iTunes application.
        /// </summary>
        /// <param name="id3V2FrameHeader"></param>
        /// <param name="reader"></param>
        private void InternalFrameConversion(Id3V2FrameHeader id3V2FrameHeader, BinaryReader reader)
        {
            // A TCMP of "1" becomes a Various_Artists ReleaseType TXXX, unless one already exists.
            // TCMP itself is never stored; SaveToStream recreates it from ReleaseType through
            // ConvertReleaseTypeToITunes.
            if (id3V2FrameHeader.Key == "TCMP")
            {
                // iTunes Compilation Flag - TCMP
                Id3V2TextFrame textTag = new Id3V2TextFrame(id3V2FrameHeader, "");
                textTag.LoadFromStream(reader.BaseStream, false);

                if (textTag.Content == "1")
                {
                    Id3V2TXXXWXXXFrame temp = FindTxxxFrame("ReleaseType");
                    if (temp == null)
                    {
                        temp = new Id3V2TXXXWXXXFrame(id3V2FrameHeader, "TXXX") { Description = "ReleaseType", Content = ((byte)ReleaseTypes.Various_Artists).ToString() };
                        _frameList.Add(temp);
                    }
                }

                return;
            }

            // TYER is loaded under the key TDRC unless a TDRC is already present; then the body is
            // skipped by its header size.
            if (id3V2FrameHeader.Key == "TYER")
            {
                // Year - TYER - YYYY
                if (_frameList.FirstOrDefault(k => k.Key == "TDRC") == null)
                {
                    Id3V2TextFrame textFrame = new Id3V2TextFrame(id3V2FrameHeader, "TDRC");
                    textFrame.LoadFromStream(reader.BaseStream, false);
                    _frameList.Add(textFrame);
                }
                else
                {
                    reader.BaseStream.Position += id3V2FrameHeader.Size;
                }

                return;
            }

            // TORY is handled the same way, loaded as TDOR or skipped when a TDOR already exists.
            if (id3V2FrameHeader.Key == "TORY")
            {
                // Original Year - TORY - YYYY
                if (_frameList.FirstOrDefault(k => k.Key == "TDOR") == null)
                {
                    Id3V2TextFrame textFrame = new Id3V2TextFrame(id3V2FrameHeader, "TDOR");
                    textFrame.LoadFromStream(reader.BaseStream, false);
                    _frameList.Add(textFrame);
                }
                else
                {
                    reader.BaseStream.Position += id3V2FrameHeader.Size;
                }

                return;
            }

            // IPLS is loaded as a TIPL text frame or skipped, as above.
            if (id3V2FrameHeader.Key == "IPLS")
            {
                // Involved People List - IPLS - Missing Key Value List
                if (_frameList.FirstOrDefault(k => k.Key == "TIPL") == null)
                {
                    Id3V2TextFrame textFrame = new Id3V2TextFrame(id3V2FrameHeader, "TIPL");
                    textFrame.LoadFromStream(reader.BaseStream, false);
                    _frameList.Add(textFrame);
                }
                else
                {
                    reader.BaseStream.Position += id3V2FrameHeader.Size;
                }

                return;
            }

            // Sizes above 131072 bytes (128 KiB) or negative are treated as not a frame: the
            // stream backs up nine bytes and the next pass re-reads from there.
            if (id3V2FrameHeader.Size > 131072 || id3V2FrameHeader.Size < 0)
            {
                reader.BaseStream.Position -= 9;
                return;
            }

            // Anything else within the size limit is kept as a raw frame, so unknown frames are
            // still written back on save.
            Id3V2UndefinedFrame undefinedTag = new Id3V2UndefinedFrame(id3V2FrameHeader, "");
            undefinedTag.LoadFromStream(reader.BaseStream, false);
            _frameList.Add(undefinedTag);
        }

        /// <summary>
        /// Looks up the upper-cased key in a small table and returns the mapped key; keys not in
        /// the table come back unchanged, with their original case. For example, "tst" maps to
        /// "TSOT" and "TCON" maps to itself.
        /// </summary>
        private string TransformID3v22Key(string key)
        {
            Dictionary<string, string> changes = new Dictionary<string, string>
            {
                { "TCON", "TCON" },
                { "TST", "TSOT" }, // Title
                { "TSA", "TSOA" }, // Album
                { "TSP", "TSOP" },  // Artist
                { "TS2", "TSO2" }, // Album Artist
            };

            String inKey = key.ToUpperInvariant();
            if (changes.ContainsKey(inKey))
            {
                return changes[inKey];
            }

            return key;
        }

        /// <summary>
        /// Reads a v2.2 tag through TagLib by reopening the file by name. Only text frames and
        /// comments with non-empty text are kept, so other frame kinds, pictures included, are
        /// absent from the list.
        /// </summary>
        private void InternalDecodeId3V22(Stream stream)
        {
            _frameList.Clear();

            var loop = File.Create(_activeFilename);
            if (loop.GetTag(TagTypes.Id3v2) is Tag tagLibTag)
            {
                foreach (Frame frame in tagLibTag.GetFrames())
                {
                    if (frame is TextInformationFrame textFrame)
                    {
                        // The frame ID bytes from TagLib are turned into ASCII text and then
                        // passed through TransformID3v22Key.
                        string frameKey = Encoding.ASCII.GetString(textFrame.FrameId.Data);
                        // Only the first string of a multi-valued text frame is kept.
                        string frameContent = textFrame.Text.FirstOrDefault();
                        if (!string.IsNullOrEmpty(frameContent))
                        {
                            Id3V2TextFrame textTag = new Id3V2TextFrame
                            {
                                Key = TransformID3v22Key(frameKey),
                                Content = frameContent
                            };
                            _frameList.Add(textTag);
                        }
                    }
                    else if (frame is CommentsFrame commentFrame)
                    {
                        string frameKey = Encoding.ASCII.GetString(commentFrame.FrameId.Data);
                        string frameDesc = commentFrame.Description;
                        string frameContent = commentFrame.Text;
                        if (!string.IsNullOrEmpty(frameContent))
                        {
                            Id3V2COMMFrame textTag = new Id3V2COMMFrame
                            {
                                Key = "COMM",
                                Description = frameDesc,
                                Content = frameContent
                            };
                            _frameList.Add(textTag);
                        }
                    }
                }
            }

            // Leaves the stream at absolute position TagSize + 10, just past the header and body
            // when the tag starts at 0, and records that same value as the size Size reports.
            stream.Position = _id3V2InternalHeader.TagSize + 10;
            _isId3V22 = true;
            _id3V22Size = _id3V2InternalHeader.TagSize + 10;
            _exists = true;
        }

        #endregion

        #region ITagInfo Members

        public long OffsetInStream => _offsetInStream;

        public bool Exists => _exists;

        public string Name => "ID3v2";

        /// <summary>
        /// Built from the header's two version bytes, for example "3.0" or "4.0"; it reads "0.0"
        /// before any load.
        /// </summary>
        public string Version => $"{_majorVersion}.{_minorVersion}";

        /// <summary>
        /// The v2.2 flag takes priority, then the header's on-disc size for an existing tag, and 0
        /// otherwise.
        /// </summary>
        public long Size
        {
            get
            {
                if (_isId3V22)
                {
                    return _id3V22Size;
                }

                if (_exists)
                {
                    return _id3V2InternalHeader.SizeOnDisc;
                }

                return 0;
            }
        }

        #endregion

        #region ITagPropertyGetter Members

        /// <summary>
        /// A missing frame yields an empty string, which is still passed to Populate rather than
        /// returning a default date.
        /// </summary>
        private IMDate GetDate(string key)
        {
            string date = GetTextFrameContent(key);
            IMDate result = new IMDate();
            result.Populate(date);
            return result;
        }

        /// <summary>
        /// Without a frame, both numbers are set to -1; otherwise the first frame's text is handed
        /// to Populate. Each track or CD getter below calls this again, so TRCK and TPOS are
        /// reparsed on every read.
        /// </summary>
        private IMTrackNumber GetTrackNumber(string key)
        {
            IMTrackNumber result = new IMTrackNumber();
            Id3V2BaseTagFrame tempFrame = _frameList.FirstOrDefault(k => k.Key == key);
            if (tempFrame != null)
            {
                result.Populate(((Id3V2TextFrame)tempFrame).Content);
            }
            else
            {
                result.Current = -1;
                result.Total = -1;
            }

            return result;
        }

        /// <summary>
        /// The first frame with the key is cast to Id3V2TextFrame, so a key that holds another
        /// frame type would throw. An empty string means either no frame or empty content.
        /// </summary>
        private string GetTextFrameContent(string key)
        {
            Id3V2BaseTagFrame frame = _frameList.FirstOrDefault(k => k.Key == key);
            if (frame != null)
            {
                return ((Id3V2TextFrame)frame).Content;
            }

            return string.Empty;
        }

        /// <summary>
        /// Uses the case-sensitive COMM lookup, so only an exact description match returns content.
        /// </summary>
        private string GetCommFrameContent(string key)
        {
            Id3V2COMMFrame commFrame = FindCommFrame(key);
            if (commFrame != null)
            {
                return commFrame.Content;
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns the first web frame's URL, or an empty string when there is none.
        /// </summary>
        private string GetWebFrameContent(string key)
        {
            Id3V2BaseTagFrame frame = _frameList.FirstOrDefault(k => k.Key == key);
            if (frame != null)
            {
                return ((Id3V2WebFrame)frame).URL;
            }

            return string.Empty;
        }

        /// <summary>
        /// Case-insensitive on the description, and it may return a WXXX frame's content when the
        /// descriptions collide.
        /// </summary>
        private string GetTxxxFrameContent(string description)
        {
            Id3V2TXXXWXXXFrame txxxFrame = FindTxxxFrame(description);
            if (txxxFrame != null)
            {
                return txxxFrame.Content;
            }

            return string.Empty;
        }

        public string Artist => GetTextFrameContent("TPE1");

        public string Title => GetTextFrameContent("TIT2");

        public string Album => GetTextFrameContent("TALB");

        /// <summary>
        /// The comment is read from a TXXX described as "Comment", not from COMM frames; CommFrames
        /// is the way to reach those.
        /// </summary>
        public string Comment => GetTxxxFrameContent("Comment");

        /// <summary>
        /// Empty text is returned before translation, so TranslateGenre only ever receives
        /// non-empty values.
        /// </summary>
        public string Genre
        {
            get
            {
                string result = GetTextFrameContent("TCON");
                if (string.IsNullOrEmpty(result))
                {
                    return string.Empty;
                }

                result = Id3V2Helpers.TranslateGenre(result);
                return result;
            }
        }

        public string ISRC => GetTextFrameContent("TSRC");

        /// <summary>
        /// The first USLT wins. The LYRICS TXXX is consulted only when no USLT exists, even if that
        /// USLT is empty.
        /// </summary>
        public string Lyrics
        {
            get
            {
                Id3V2BaseTagFrame frame = _frameList.FirstOrDefault(k => k.Key == "USLT");
                if (frame != null)
                {
                    return ((Id3V2USLTFrame)frame).Content;
                }

                Id3V2TXXXWXXXFrame txxxFrame = FindTxxxFrame("LYRICS");
                if (txxxFrame != null)
                {
                    return txxxFrame.Content;
                }

                return string.Empty;
            }
        }

        public string Subtitle => GetTextFrameContent("TIT3");

        /// <summary>
        /// Both branches try the same four sources and differ only in which of the first two leads.
        /// In compatible mode TPE2 comes before the "AlbumArtist" TXXX; otherwise the TXXX comes
        /// first. Empty values fall through to the next source, and "AlbumArtist" and "Album
        /// Artist" are different descriptions because of the space.
        /// </summary>
        public string AlbumArtist
        {
            get
            {
                string tpe2 = GetTextFrameContent("TPE2");
                if (TagModes.SaveInCompatibleID3v2Mode)
                {
                    Id3V2TXXXWXXXFrame txxxFrame = FindTxxxFrame("AlbumArtist");
                    if (!string.IsNullOrEmpty(tpe2))
                    {
                        return tpe2;
                    }

                    if (txxxFrame != null && !string.IsNullOrEmpty(txxxFrame.Content))
                    {
                        return txxxFrame.Content;
                    }

                    txxxFrame = FindTxxxFrame("Album Artist");
                    if (txxxFrame != null && !string.IsNullOrEmpty(txxxFrame.Content))
                    {
                        return txxxFrame.Content;
                    }

                    txxxFrame = FindTxxxFrame("#Helium2 AlbumArtist");
                    if (txxxFrame != null && !string.IsNullOrEmpty(txxxFrame.Content))
                    {
                        return txxxFrame.Content;
                    }
                }
                else
                {
                    Id3V2TXXXWXXXFrame txxxFrame = FindTxxxFrame("AlbumArtist");
                    if (txxxFrame != null && !string.IsNullOrEmpty(txxxFrame.Content))
                    {
                        return txxxFrame.Content;
                    }

                    if (!string.IsNullOrEmpty(tpe2))
                    {
                        return tpe2;
                    }

                    txxxFrame = FindTxxxFrame("Album Artist");
                    if (txxxFrame != null && !string.IsNullOrEmpty(txxxFrame.Content))
                    {
                        return txxxFrame.Content;
                    }

                    txxxFrame = FindTxxxFrame("#Helium2 AlbumArtist");
                    if (txxxFrame != null && !string.IsNullOrEmpty(txxxFrame.Content))
                    {
                        return txxxFrame.Content;
                    }
                }

                return string.Empty;
            }
        }

        public string Remix => GetTextFrameContent("TPE4");

        public string ArtistSortOrder => GetTextFrameContent("TSOP");

        public string AlbumSortOrder => GetTextFrameContent("TSOA");

        public string TitleSortOrder => GetTextFrameContent("TSOT");

        /// <summary>
        /// Also reads TPE2, so in compatible mode it shows the same value as AlbumArtist;
        /// SetBandOrchestra writes nothing in that mode.
        /// </summary>
        public string BandOrchestra => GetTextFrameContent("TPE2");

        public string Biography
        {
            get
            {
                Id3V2COMMFrame commFrame = FindCommFrame("MusicMatch_Bio");
                if (commFrame != null)
                {
                    return commFrame.Content;
                }

                return string.Empty;
            }
        }

        public string Bpm => GetTextFrameContent("TBPM");

        public string Composer => GetTextFrameContent("TCOM");

        public string Conductor => GetTextFrameContent("TPE3");

        public string Copyright => GetTextFrameContent("TCOP");

        public string EncodedBy => GetTextFrameContent("TENC");

        public string Lyricist => GetTextFrameContent("TEXT");

        /// <summary>
        /// An empty TMOO falls back to the mood COMM frame. CleanupOldFields blanks that COMM on
        /// save, so the fallback is lost after writing.
        /// </summary>
        public string Mood
        {
            get
            {
                string moodValue = GetTextFrameContent("TMOO");
                if (string.IsNullOrEmpty(moodValue))
                {
                    Id3V2COMMFrame mood = FindCommFrame("MusicMatch_Mood");
                    if (mood != null)
                    {
                        return mood.Content;
                    }

                    return string.Empty;
                }

                return moodValue;
            }
        }

        public string OriginalFilename => GetTextFrameContent("TOFN");

        /// <summary>
        /// A preference TXXX wins as soon as it exists, even with empty content; the COMM is read
        /// only when no such TXXX exists. Situation and Tempo below follow the same order.
        /// </summary>
        public string Preference
        {
            get
            {
                Id3V2TXXXWXXXFrame txxxFrame = FindTxxxFrame("PREFERENCE");
                if (txxxFrame != null)
                {
                    return txxxFrame.Content;
                }

                Id3V2COMMFrame commFrame = FindCommFrame("MusicMatch_Preference");
                if (commFrame != null)
                {
                    return commFrame.Content;
                }

                return string.Empty;
            }
        }

        public string Publisher => GetTextFrameContent("TPUB");

        public string Situation
        {
            get
            {
                Id3V2TXXXWXXXFrame txxxFrame = FindTxxxFrame("SITUATION");
                if (txxxFrame != null)
                {
                    return txxxFrame.Content;
                }

                Id3V2COMMFrame commFrame = FindCommFrame("MusicMatch_Situation");
                if (commFrame != null)
                {
                    return commFrame.Content;
                }

                return string.Empty;
            }
        }

        public string Studio => GetTextFrameContent("TSTU");

        public string Tempo
        {
            get
            {
                Id3V2TXXXWXXXFrame txxxFrame = FindTxxxFrame("TEMPO");
                if (txxxFrame != null)
                {
                    return txxxFrame.Content;
                }

                Id3V2COMMFrame commFrame = FindCommFrame("MusicMatch_Tempo");
                if (commFrame != null)
                {
                    return commFrame.Content;
                }

                return string.Empty;
            }
        }

        public string OriginalTitle => GetTextFrameContent("TOAL");

        public string OriginalArtist => GetTextFrameContent("TOPE");

        public string ArtistUrl => GetWebFrameContent("WOAR");

        public string AudioFileUrl => GetWebFrameContent("WOAF");

        public string OriginalLyricist => GetTextFrameContent("TOLY");

        public string Language => GetTextFrameContent("TLAN");

        /// <summary>
        /// The older description is the fallback only when no "PartOfSeries" TXXX exists.
        /// CleanupOldFields blanks that older frame on save.
        /// </summary>
        public string PartOfSeries
        {
            get
            {
                Id3V2TXXXWXXXFrame txxxFrame = FindTxxxFrame("PartOfSeries");
                if (txxxFrame != null)
                {
                    return txxxFrame.Content;
                }

                txxxFrame = FindTxxxFrame("#Helium2 PartOfSeries");
                if (txxxFrame != null)
                {
                    return txxxFrame.Content;
                }

                return string.Empty;
            }
        }

        public string Subtracks
        {
            get
            {
                Id3V2TXXXWXXXFrame txxxFrame = FindTxxxFrame("#Helium2 MixTag");
                if (txxxFrame != null)
                {
                    return txxxFrame.Content;
                }

                return string.Empty;
            }
        }

        public int CurrentTrack => GetTrackNumber("TRCK").Current;

        public int TotalTracks => GetTrackNumber("TRCK").Total;

        public int CurrentCd => GetTrackNumber("TPOS").Current;

        public int TotalCds => GetTrackNumber("TPOS").Total;

        /// <summary>
        /// The cast assumes every "POPM" frame is an Id3V2POPMFrame, which holds for frames created
        /// by decoding and by SetRating.
        /// </summary>
        private List<Id3V2POPMFrame> RatingList()
        {
            IEnumerable<Id3V2BaseTagFrame> controlList = _frameList.Where(k => k.Key == "POPM");
            List<Id3V2POPMFrame> list = new List<Id3V2POPMFrame>();
            foreach (Id3V2BaseTagFrame frame in controlList)
            {
                list.Add((Id3V2POPMFrame)frame);
            }

            return list;
        }

        /// <summary>
        /// Picking one rating out of several POPM frames, for example by user, is left to
        /// GetRatingFromList with the settings.
        /// </summary>
        public int Rating => CommonHelpers.GetRatingFromList(_iimTagSettings, RatingList());

        public IEnumerable<Abstractions.Interfaces.IId3V2POPMFrame> Ratings
        {
            get
            {
                List<Id3V2POPMFrame> result = new List<Id3V2POPMFrame>();
                foreach (Id3V2BaseTagFrame frame in _frameList)
                {
                    if (frame.Key == "POPM")
                    {
                        result.Add((Id3V2POPMFrame)frame);
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// The older description is consulted only when "Obscure" is missing or empty. Text that
        /// does not parse as an integer yields 0, the same as no frame.
        /// </summary>
        public int Obscure
        {
            get
            {
                string outStr = "";
                Id3V2TXXXWXXXFrame obscureFrame = FindTxxxFrame("Obscure");
                if (obscureFrame != null)
                {
                    outStr = obscureFrame.Content;
                }

                if (outStr == string.Empty)
                {
                    obscureFrame = FindTxxxFrame("#Helium Obscure");
                    if (obscureFrame != null)
                    {
                        outStr = obscureFrame.Content;
                    }
                }

                if (outStr != string.Empty)
                {
                    int result;
                    if (int.TryParse(outStr, out result))
                    {
                        return result;
                    }

                    return 0;
                }

                return 0;
            }
        }

        /// <summary>
        /// Tries three descriptions in turn, skipping empty ones. The number is cut to its low byte
        /// before the enum cast, so "258" becomes 2; text that is not a number gives Unknown.
        /// </summary>
        public ReleaseTypes ReleaseType
        {
            get
            {
                string idResult = GetTxxxFrameContent("ReleaseType");
                if (string.IsNullOrEmpty(idResult))
                {
                    idResult = GetTxxxFrameContent("#Helium2 ReleaseType");
                }

                if (string.IsNullOrEmpty(idResult))
                {
                    idResult = GetTxxxFrameContent("H2_RELEASE_TYPE");
                }

                int result;
                if (int.TryParse(idResult, out result))
                {
                    return (ReleaseTypes)(byte)result;
                }

                return ReleaseTypes.Unknown;
            }
        }

        public TrackQuality Quality
        {
            get
            {
                // The quality COMM is matched by exact description, and its text is mapped through
                // Id3V2Helpers; without it the result is Unspecified.
                Id3V2COMMFrame songsDbFrame = FindCommFrame("Songs-DB_Preference");
                if (songsDbFrame != null)
                {
                    return Id3V2Helpers.MapQuality(songsDbFrame.Content);
                }

                return TrackQuality.Unspecified;
            }
        }

        public string AlbumSubtitle => GetTextFrameContent("TSST");

        /// <summary>
        /// The raw TMED text is passed through MapMedia, so the value returned may differ from what
        /// SetMedia stored.
        /// </summary>
        public string Media => Id3V2Helpers.MapMedia(GetTextFrameContent("TMED"));

        public string SoftwareSettings => GetTextFrameContent("TSSE");

        /// <summary>
        /// The album-artist sort-order TXXX is preferred, and TSO2 is used only when that TXXX is
        /// missing or empty.
        /// </summary>
        public string AlbumArtistSortOrder
        {
            get
            {
                string heliumAlbumArtist = GetTxxxFrameContent("#Helium Album Artist Sort Order");
                if (string.IsNullOrEmpty(heliumAlbumArtist))
                {
                    heliumAlbumArtist = GetTextFrameContent("TSO2");
                }
                return heliumAlbumArtist;
            }
        }

        /// <summary>
        /// Lookup order: the fixed TXXX f1, then a COMM described by the custom name, then a TXXX
        /// with the custom name, then the fixed TXXX f2. For example, with the custom name "Mood2"
        /// and f1 empty, the COMM "Mood2" (exact case) is checked before the TXXX "mood2" (any
        /// case).
        /// </summary>
        private string InternalGetCustomField(string custom, string f1, string f2)
        {
            string retStr = GetTxxxFrameContent(f1);
            if (string.IsNullOrEmpty(retStr))
            {
                if (!string.IsNullOrEmpty(custom))
                {
                    retStr = GetCommFrameContent(custom);
                    if (string.IsNullOrEmpty(retStr))
                    {
                        retStr = GetTxxxFrameContent(custom);
                    }
                }
            }

            if (string.IsNullOrEmpty(retStr))
            {
                retStr = GetTxxxFrameContent(f2);
            }

            return retStr;
        }

        /// <summary>
        /// Without a mapper an empty custom name is passed, which skips both custom lookups and
        /// leaves only the two fixed TXXX descriptions. The other nine fields follow this pattern.
        /// </summary>
        public string CustomTagField1
        {
            get
            {
                return _customFieldMapper != null 
                    ? InternalGetCustomField(_customFieldMapper.CustomFieldMap1, "#Helium Custom Field 1", "Songs-DB_Custom1") 
                    : InternalGetCustomField(string.Empty, "#Helium Custom Field 1", "Songs-DB_Custom1");
            }
        }

        public string CustomTagField2
        {
            get
            {
                return _customFieldMapper != null 
                    ? InternalGetCustomField(_customFieldMapper.CustomFieldMap2, "#Helium Custom Field 2", "Songs-DB_Custom2") 
                    : InternalGetCustomField(string.Empty, "#Helium Custom Field 2", "Songs-DB_Custom2");
            }
        }

        public string CustomTagField3
        {
            get
            {
                return _customFieldMapper != null 
                    ? InternalGetCustomField(_customFieldMapper.CustomFieldMap3, "#Helium Custom Field 3", "Songs-DB_Custom3") 
                    : InternalGetCustomField(string.Empty, "#Helium Custom Field 3", "Songs-DB_Custom3");
            }
        }

        public string CustomTagField4
        {
            get
            {
                return _customFieldMapper != null 
                    ? InternalGetCustomField(_customFieldMapper.CustomFieldMap4, "#Helium Custom Field 4", "Songs-DB_Custom4") 
                    : InternalGetCustomField(string.Empty, "#Helium Custom Field 4", "Songs-DB_Custom4");
            }
        }

        public string CustomTagField5
        {
            get
            {
                return _customFieldMapper != null 
                    ? InternalGetCustomField(_customFieldMapper.CustomFieldMap5, "#Helium Custom Field 5", "Songs-DB_Custom5") 
                    : InternalGetCustomField(string.Empty, "#Helium Custom Field 5", "Songs-DB_Custom5");
            }
        }

        public string CustomTagField6
        {
            get
            {
                return _customFieldMapper != null 
                    ? InternalGetCustomField(_customFieldMapper.CustomFieldMap6, "#Helium Custom Field 6", "Songs-DB_Custom6") 
                    : InternalGetCustomField(string.Empty, "#Helium Custom Field 6", "Songs-DB_Custom6");
            }
        }

        public string CustomTagField7
        {
            get
            {
                return _customFieldMapper != null 
                    ? InternalGetCustomField(_customFieldMapper.CustomFieldMap7, "#Helium Custom Field 7", "Songs-DB_Custom7") 
                    : InternalGetCustomField(string.Empty, "#Helium Custom Field 7", "Songs-DB_Custom7");
            }
        }

        public string CustomTagField8
        {
            get
            {
                return _customFieldMapper != null 
                    ? InternalGetCustomField(_customFieldMapper.CustomFieldMap8, "#Helium Custom Field 8", "Songs-DB_Custom8") 
                    : InternalGetCustomField(string.Empty, "#Helium Custom Field 8", "Songs-DB_Custom8");
            }
        }

        public string CustomTagField9
        {
            get
            {
                return _customFieldMapper != null 
                    ? InternalGetCustomField(_customFieldMapper.CustomFieldMap9, "#Helium Custom Field 9", "Songs-DB_Custom9") 
                    : InternalGetCustomField(string.Empty, "#Helium Custom Field 9", "Songs-DB_Custom9");
            }
        }

        public string CustomTagField10
        {
            get
            {
                return _customFieldMapper != null 
                    ? InternalGetCustomField(_customFieldMapper.CustomFieldMap10, "#Helium Custom Field 10", "Songs-DB_Custom10") 
                    : InternalGetCustomField(string.Empty, "#Helium Custom Field 10", "Songs-DB_Custom10");
            }
        }

        public string InitialKey => GetTextFrameContent("TKEY");

        public string Albumversion => GetTxxxFrameContent("AlbumVersion");

        public string ContentGroupDescription => GetTextFrameContent("TIT1");

        public string CommercialUrl => GetWebFrameContent("WCOM");

        public string RadioStationUrl => GetWebFrameContent("WORS");

        public string PublisherUrl => GetWebFrameContent("WPUB");

        /// <summary>
        /// NUL separators are shown as CRLF line breaks. SetInvolvedPeoples reverses this, so
        /// "a\0b" and "a\r\nb" convert both ways; a lone "\n" is not converted back.
        /// </summary>
        public string InvolvedPeoples => (GetTextFrameContent("TIPL")).Replace("\0", "\r\n");

        public string MusicianCreditsList => (GetTextFrameContent("TMCL")).Replace("\0", "\r\n");

        public string Owner => GetTextFrameContent("TOWN");

        public string ProducedNotice => GetTextFrameContent("TPRO");

        public string CatalogNumber => GetCommFrameContent("Catalog Number");

        public string MultipleArtists => GetTxxxFrameContent("#Helium Multiple Artists");

        public string Puid => GetTxxxFrameContent("MusicIP PUID");

        public string MusicBrainzArtistId => GetTxxxFrameContent("MusicBrainz Artist Id");

        public string MusicBrainzAlbumId => GetTxxxFrameContent("MusicBrainz Album Id");

        public string DiscogsReleaseId => GetTxxxFrameContent("Discogs Release Id");

        public string DiscogsArtistId => GetTxxxFrameContent("Discogs Artist Id");

        public string MusicBrainzRecordingId => GetTxxxFrameContent("MusicBrainz Recording Id");

        public string AcoustIdFingerprint => GetTxxxFrameContent("Acoustid Fingerprint");

        public string AcoustId => GetTxxxFrameContent("Acoustid Id");

        public string AccurateRipId => GetTxxxFrameContent("AccurateRipDiscID");

        /// <summary>
        /// Each APIC frame is mapped to a new IMPictureFrame in list order. After a FastDecoding
        /// load the list is empty, because no APIC frames were stored.
        /// </summary>
        public List<IMPictureFrame> Pictures
        {
            get
            {
                List<IMPictureFrame> result = new List<IMPictureFrame>();
                IEnumerable<Id3V2BaseTagFrame> controlList = _frameList.Where((Id3V2BaseTagFrame k) => k.Key == "APIC");
                foreach (Id3V2APICFrame picFrame in controlList)
                {
                    IMPictureFrame frame = picFrame.MapToImPictureFrame();
                    result.Add(frame);
                }

                return result;
            }
        }

        public IMDate OriginalRecordingDate => GetDate("TDOR");

        /// <summary>
        /// TDRC is read first, and TYER only when TDRC is missing or empty; both go through the
        /// same IMDate parsing.
        /// </summary>
        public IMDate RecordingDate
        {
            get
            {
                string date = GetTextFrameContent("TDRC");
                if (string.IsNullOrEmpty(date))
                {
                    date = GetTextFrameContent("TYER");
                }

                IMDate result = new IMDate();
                result.Populate(date);
                return result;
            }
        }

        public IMDate TaggingTime => GetDate("TDTG");

        /// <summary>
        /// TDRL is the primary source. The "release date" TXXX replaces it only when TDRL's year is
        /// 0 or less and the TXXX parses to a positive year; otherwise the TDRL result is returned
        /// even if empty.
        /// </summary>
        public IMDate ReleaseDate
        {
            get
            {
                IMDate result = GetDate("TDRL");
                if (result.Year <= 0)
                {
                    // Use iTunes compatible tags.
                    Id3V2TXXXWXXXFrame txxxFrame = FindTxxxFrame("release date");
                    if (txxxFrame != null)
                    {
                        IMDate tmpDateVal = new IMDate();
                        tmpDateVal.Populate(txxxFrame.Content);
                        if (tmpDateVal.Year > 0)
                        {
                            return tmpDateVal;
                        }
                    }
                }

                return result;
            }
        }

        #endregion

        #region ITagPropertySetter Members

        /// <summary>
        /// Updates the first frame with the key, or appends a new text frame. Setting an empty
        /// string keeps the frame in the list with empty content rather than removing it.
        /// </summary>
        private void SetTextContent(string key, string content)
        {
            Id3V2BaseTagFrame frame = _frameList.FirstOrDefault(k => k.Key == key);
            if (frame != null)
            {
                ((Id3V2TextFrame)frame).Content = content;
            }
            else
            {
                Id3V2TextFrame newFrame = new Id3V2TextFrame(key) { Content = content };
                _frameList.Add(newFrame);
            }
        }

        private void SetWebContent(string key, string content)
        {
            Id3V2BaseTagFrame frame = _frameList.FirstOrDefault(k => k.Key == key);
            if (frame != null)
            {
                ((Id3V2WebFrame)frame).URL = content;
            }
            else
            {
                Id3V2WebFrame newFrame = new Id3V2WebFrame(key) { URL = content };
                _frameList.Add(newFrame);
            }
        }

        /// <summary>
        /// Because the lookup ignores case, setting "comment" updates an existing "Comment" frame
        /// and keeps its original description. A new frame gets the description exactly as passed.
        /// </summary>
        private void SetTxxxContent(string key, string content)
        {
            Id3V2TXXXWXXXFrame frame = FindTxxxFrame(key);
            if (frame != null)
            {
                frame.Content = content;
            }
            else
            {
                Id3V2TXXXWXXXFrame newFrame = new Id3V2TXXXWXXXFrame("TXXX") { Description = key, Content = content };
                _frameList.Add(newFrame);
            }
        }

        /// <summary>
        /// The lookup is case-sensitive. A newly created COMM is given only a description and
        /// content, no language.
        /// </summary>
        private void SetCommContent(string key, string content)
        {
            Id3V2COMMFrame frame = FindCommFrame(key);
            if (frame != null)
            {
                frame.Content = content;
            }
            else
            {
                Id3V2COMMFrame newFrame = new Id3V2COMMFrame("COMM") { Description = key, Content = content };
                _frameList.Add(newFrame);
            }
        }

        public void SetArtist(string artist)
        {
            SetTextContent("TPE1", artist);
        }

        public void SetTitle(string title)
        {
            SetTextContent("TIT2", title);
        }

        public void SetAlbum(string album)
        {
            SetTextContent("TALB", album);
        }

        /// <summary>
        /// Writes a TXXX, matching the Comment getter; COMM frames are not touched.
        /// </summary>
        public void SetComment(string comment)
        {
            SetTxxxContent("Comment", comment);
        }

        public void SetGenre(string genre)
        {
            SetTextContent("TCON", genre);
        }

        public void SetTempo(string tempo)
        {
            SetTxxxContent("TEMPO", tempo);
        }

        public void SetISRC(string isrc)
        {
            SetTextContent("TSRC", isrc);
        }

        /// <summary>
        /// Removes every USLT, whatever its language or description, before adding one new frame,
        /// so only a single lyrics frame remains. Null is stored as given.
        /// </summary>
        public void SetLyrics(string lyrics)
        {
            _frameList.RemoveAll(k => k.Key == "USLT");
            Id3V2USLTFrame frame = new Id3V2USLTFrame("USLT") { Content = lyrics };
            _frameList.Add(frame);
        }

        public void SetSubtitle(string subtitle)
        {
            SetTextContent("TIT3", subtitle);
        }

        /// <summary>
        /// In compatible mode the value goes to TPE2, created if needed, and the "AlbumArtist" TXXX
        /// is removed so AlbumArtist reads TPE2. Otherwise only that TXXX is written. In both modes
        /// an existing "Album Artist" TXXX is also updated; in compatible mode this repeats an
        /// update already made inside the branch.
        /// </summary>
        public void SetAlbumArtist(string albumArtist)
        {
            if (TagModes.SaveInCompatibleID3v2Mode)
            {
                Id3V2BaseTagFrame frameTpe2 = _frameList.FirstOrDefault(k => k.Key == "TPE2");
                var frameTxxx = FindTxxxFrame("AlbumArtist");

                if (frameTpe2 != null)
                {
                    ((Id3V2TextFrame)frameTpe2).Content = albumArtist;
                    if (frameTxxx != null)
                    {
                        _frameList.Remove(frameTxxx);
                    }
                }
                else
                {
                    Id3V2TextFrame frame = new Id3V2TextFrame("TPE2");
                    frame.SetContent(albumArtist);
                    _frameList.Add(frame);
                    if (frameTxxx != null)
                    {
                        _frameList.Remove(frameTxxx);
                    }
                }


                var frameTxxxNew = FindTxxxFrame("Album Artist");
                if (frameTxxxNew != null)
                {
                    frameTxxxNew.Content = albumArtist;
                }
            }
            else
            {
                SetTxxxContent("AlbumArtist", albumArtist);
            }

            var frameTxxxiTunes = FindTxxxFrame("Album Artist");
            if (frameTxxxiTunes != null)
            {
                frameTxxxiTunes.Content = albumArtist;
            }
        }

        public void SetRemix(string remix)
        {
            SetTextContent("TPE4", remix);
        }

        public void SetArtistSortOrder(string artistSortOrder)
        {
            SetTextContent("TSOP", artistSortOrder);
        }

        public void SetAlbumSortOrder(string albumSortOrder)
        {
            SetTextContent("TSOA", albumSortOrder);
        }

        public void SetTitleSortOrder(string titleSortOrder)
        {
            SetTextContent("TSOT", titleSortOrder);
        }

        /// <summary>
        /// Ignored in compatible mode, where TPE2 belongs to the album artist.
        /// </summary>
        public void SetBandOrchestra(string bandOrchestra)
        {
            if (TagModes.SaveInCompatibleID3v2Mode == false)
            {
                SetTextContent("TPE2", bandOrchestra);
            }
        }

        public void SetBiography(string biography)
        {
            SetCommContent("MusicMatch_Bio", biography);
        }

        public void SetBpm(string bpm)
        {
            SetTextContent("TBPM", bpm);
        }

        public void SetComposer(string composer)
        {
            SetTextContent("TCOM", composer);
        }

        public void SetConductor(string conductor)
        {
            SetTextContent("TPE3", conductor);
        }

        public void SetCopyright(string copyright)
        {
            SetTextContent("TCOP", copyright);
        }

        public void SetEncodedBy(string encodedBy)
        {
            SetTextContent("TENC", encodedBy);
        }

        public void SetLyricist(string lyricist)
        {
            SetTextContent("TEXT", lyricist);
        }

        public void SetMood(string mood)
        {
            SetTextContent("TMOO", mood);
        }

        public void SetOriginalFilename(string originalFilename)
        {
            SetTextContent("TOFN", originalFilename);
        }

        public void SetPreference(string preference)
        {
            SetTxxxContent("PREFERENCE", preference);
        }

        public void SetPublisher(string publisher)
        {
            SetTextContent("TPUB", publisher);
        }

        public void SetSituation(string situation)
        {
            SetTxxxContent("SITUATION", situation);
        }

        public void SetStudio(string studio)
        {
            SetTextContent("TSTU", studio);
        }

        public void SetOriginalTitle(string originalTitle)
        {
            SetTextContent("TOAL", originalTitle);
        }

        public void SetOriginalArtist(string originalArtist)
        {
            SetTextContent("TOPE", originalArtist);
        }

        public void SetArtistUrl(string artistUrl)
        {
            SetWebContent("WOAR", artistUrl);
        }

        public void SetAudioFileUrl(string audioFileUrl)
        {
            SetWebContent("WOAF", audioFileUrl);
        }

        public void SetOriginalLyricist(string originalLyricist)
        {
            SetTextContent("TOLY", originalLyricist);
        }

        public void SetLanguage(string language)
        {
            SetTextContent("TLAN", language);
        }

        public void SetPartOfSeries(string partOfSeries)
        {
            SetTxxxContent("PartOfSeries", partOfSeries);
        }

        /// <summary>
        /// An empty or null value removes the frame entirely instead of storing empty text.
        /// </summary>
        public void SetSubtracks(string subtracks)
        {
            if (string.IsNullOrEmpty(subtracks))
            {
                Id3V2TXXXWXXXFrame txxxFrameDelete = FindTxxxFrame("#Helium2 MixTag");
                if (txxxFrameDelete != null)
                {
                    _frameList.Remove(txxxFrameDelete);
                }
            }
            else
            {
                SetTxxxContent("#Helium2 MixTag", subtracks);
            }
        }

        /// <summary>
        /// The text format comes from ContentAsString with the settings; TRCK and TPOS are written
        /// as whole replacements.
        /// </summary>
        public void SetTrack(IMTrackNumber track)
        {
            SetTextContent("TRCK", track.ContentAsString(_iimTagSettings));
        }

        public void SetCD(IMTrackNumber cd)
        {
            SetTextContent("TPOS", cd.ContentAsString(_iimTagSettings));
        }

        /// <summary>
        /// Removes only the first TXXX with this description, matched ignoring case.
        /// </summary>
        private void DeleteHeliumTxxxRating()
        {
            Id3V2TXXXWXXXFrame txxxFrame = FindTxxxFrame("#Helium Rating");
            if (txxxFrame != null)
            {
                _frameList.Remove(txxxFrame);
            }
        }

        /// <summary>
        /// With no POPM, a new frame is created whose e-mail comes from the forced user, the
        /// default user, the active user or "Default". Otherwise a frame is picked by user name,
        /// defaulting to the first POPM, and updated. Negative ratings are stored as 0, and values
        /// above 255 keep only their low byte, so 300 is stored as 44.
        /// </summary>
        public void SetRating(int rating)
        {
            List<Id3V2POPMFrame> controlList = RatingList();
            if (controlList.Count == 0)
            {
                // Just create the frame, nothing exists.
                Id3V2POPMFrame ratingFrame = new Id3V2POPMFrame("POPM");

                if (_iimTagSettings != null)
                {
                    // A forced user id other than -1 takes priority over the active user. Without
                    // a user manager, the fixed "Default" e-mail is used.
                    if (_iimTagSettings.ForceRatingUserId != -1)
                    {
                        if (_iimTagSettings.UserManager != null)
                        {
                            ratingFrame.EMail = _iimTagSettings.UserManager.GetUserById(_iimTagSettings.ForceRatingUserId)
                                .UserName;
                        }
                        else
                        {
                            ratingFrame.EMail = "Default";
                        }
                    }
                    else if (_iimTagSettings.IsDefaultUser)
                    {
                        ratingFrame.EMail = "Default";
                    }
                    else
                    {
                        ratingFrame.EMail = _iimTagSettings.ActiveUserName;
                    }
                }
                else
                {
                    ratingFrame.EMail = "Default";
                }

                if (rating < 0)
                {
                    ratingFrame.Rating = 0;
                }
                else
                {
                    ratingFrame.Rating = (byte)rating;
                }

                _frameList.Add(ratingFrame);
            }
            else
            {
                Id3V2POPMFrame frame;
                if (_iimTagSettings != null)
                {
                    if (_iimTagSettings.ForceRatingUserId != -1)
                    {
                        // This won't work if there is more than one POPM frame for the user account.
                        var user = _iimTagSettings.UserManager?.GetUserById(_iimTagSettings.ForceRatingUserId);
                        // The e-mail is the forced user's name, or "Default" when there is no
                        // manager or no user is returned; the first POPM with that e-mail is
                        // chosen.
                        frame = controlList.FirstOrDefault((Id3V2POPMFrame k) => k.EMail == (user != null ? user.UserName : "Default"));
                    }
                    else
                    {
                        if (_iimTagSettings.IsDefaultUser)
                        {
                            frame = controlList.FirstOrDefault((Id3V2POPMFrame k) => k.EMail == "Default");
                            // For the default user, a frame with the literal "Default" e-mail is
                            // preferred; otherwise the default user's mapped names are tried in
                            // order, and the first frame that matches wins.
                            if (frame == null && _iimTagSettings.UserManager != null)
                            {
                                foreach (string mapping in _iimTagSettings.UserManager.GetDefaultUser().Mappings)
                                {
                                    frame = controlList.FirstOrDefault((Id3V2POPMFrame k) => k.EMail == mapping);
                                    if (frame != null)
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            frame = controlList.FirstOrDefault((Id3V2POPMFrame k) => k.EMail == _iimTagSettings.ActiveUserName);
                        }
                    }

                    // If no frame matched a user, the first POPM in the list is updated instead.
                    if (frame == null)
                    {
                        frame = controlList.FirstOrDefault();
                    }
                }
                else
                {
                    frame = controlList.FirstOrDefault();
                }

                if (frame != null)
                {
                    if (rating < 0)
                    {
                        frame.Rating = 0;
                    }
                    else
                    {
                        frame.Rating = (byte)rating;
                    }
                }
                else
                {
                    frame = new Id3V2POPMFrame("POPM");
                    if (_iimTagSettings != null)
                    {
                        if (_iimTagSettings.ForceRatingUserId != -1)
                        {
                            var user = _iimTagSettings.UserManager.GetUserByIndex(_iimTagSettings.UserManager.GetUserIndexByUserID(_iimTagSettings.ForceRatingUserId));
                            frame.EMail = user.UserName;
                        }
                        else
                        {
                            frame.EMail = _iimTagSettings.ActiveUserName;
                        }

                    }
                    else
                    {
                        frame.EMail = "Default";
                    }

                    if (rating < 0)
                    {
                        frame.Rating = 0;
                    }
                    else
                    {
                        frame.Rating = (byte)rating;
                    }

                    _frameList.Add(frame);
                }
            }

            // The rating TXXX is always removed after a POPM write, so the POPM frame is the only
            // stored rating.
            DeleteHeliumTxxxRating();

            // Clearing the rating also removes the preference COMM, but only when its text,
            // upper-cased, is one of the six preference words. Any other text stays.
            if (rating == 0)
            {
                Id3V2COMMFrame commFrame = FindCommFrame("MusicMatch_Preference");
                if (commFrame != null)
                {
                    string rCheck = commFrame.Content.ToUpper();
                    bool found = false;
                    if (rCheck == "EXCELLENT" ||
                        rCheck == "VERY GOOD" ||
                        rCheck == "GOOD" ||
                        rCheck == "FAIR" ||
                        rCheck == "POOR" ||
                        rCheck == "BAD TASTE")
                    {
                        found = true;
                    }

                    if (found)
                    {
                        _frameList.Remove(commFrame);
                    }
                }
            }
        }

        /// <summary>
        /// Only the first entry's rating is applied, through the single-value overload, so its user
        /// e-mail is ignored. Null or empty input changes nothing.
        /// </summary>
        public void SetRating(IEnumerable<Abstractions.Interfaces.IId3V2POPMFrame> ratings)
        {
            if (ratings != null)
            {
                if (ratings.Count() > 0)
                {
                    SetRating((int)ratings.First().Rating);
                }
            }
        }

        /// <summary>
        /// Stored as decimal text, which Obscure parses back; for example, 3 becomes "3".
        /// </summary>
        public void SetObscure(int obscure)
        {
            SetTxxxContent("Obscure", obscure.ToString());
        }

        /// <summary>
        /// Written as the enum's integer in decimal. ReleaseType parses it back through a byte
        /// cast, so values from 0 to 255 round-trip.
        /// </summary>
        public void SetReleaseType(ReleaseTypes releaseType)
        {
            SetTxxxContent("ReleaseType", ((int)releaseType).ToString());
        }

        public void SetQuality(TrackQuality quality)
        {
            SetCommContent("Songs-DB_Preference", CommonHelpers.RemapQuality(quality));
        }

        public void SetAlbumSubtitle(string albumSubtitle)
        {
            SetTextContent("TSST", albumSubtitle);
        }

        public void SetMedia(string media)
        {
            SetTextContent("TMED", media);
        }

        public void SetSoftwareSettings(string softwareSettings)
        {
            SetTextContent("TSSE", softwareSettings);
        }

        public void SetAlbumArtistSortOrder(string albumArtistSortOrder)
        {
            SetTxxxContent("#Helium Album Artist Sort Order", albumArtistSortOrder);
        }

        /// <summary>
        /// The fixed TXXX is always written. With a mapper and a non-empty custom name, an existing
        /// COMM with that description is updated (a new one is never created), and a TXXX with the
        /// custom name is written too. The getter prefers the fixed TXXX, so it returns this value
        /// first.
        /// </summary>
        private void InternalSetCustomField(string value, string defaultKey, string customKey)
        {
            SetTxxxContent(defaultKey, value);

            if (_customFieldMapper != null && !string.IsNullOrEmpty(customKey))
            {
                Id3V2COMMFrame commFrame = FindCommFrame(customKey);
                if (commFrame != null)
                {
                    commFrame.Content = value;
                }

                SetTxxxContent(customKey, value);
            }
        }

        public void SetCustomTagField1(string customTagField1)
        {
            InternalSetCustomField(customTagField1, "#Helium Custom Field 1", _customFieldMapper != null ? _customFieldMapper.CustomFieldMap1 : string.Empty);
        }

        public void SetCustomTagField2(string customTagField2)
        {
            InternalSetCustomField(customTagField2, "#Helium Custom Field 2", _customFieldMapper != null ? _customFieldMapper.CustomFieldMap2 : string.Empty);
        }

        public void SetCustomTagField3(string customTagField3)
        {
            InternalSetCustomField(customTagField3, "#Helium Custom Field 3", _customFieldMapper != null ? _customFieldMapper.CustomFieldMap3 : string.Empty);
        }

        public void SetCustomTagField4(string customTagField4)
        {
            InternalSetCustomField(customTagField4, "#Helium Custom Field 4", _customFieldMapper != null ? _customFieldMapper.CustomFieldMap4 : string.Empty);
        }

        public void SetCustomTagField5(string customTagField5)
        {
            InternalSetCustomField(customTagField5, "#Helium Custom Field 5", _customFieldMapper != null ? _customFieldMapper.CustomFieldMap5 : string.Empty);
        }

        public void SetCustomTagField6(string customTagField6)
        {
            InternalSetCustomField(customTagField6, "#Helium Custom Field 6", _customFieldMapper != null ? _customFieldMapper.CustomFieldMap6 : string.Empty);
        }

        public void SetCustomTagField7(string customTagField7)
        {
            InternalSetCustomField(customTagField7, "#Helium Custom Field 7", _customFieldMapper != null ? _customFieldMapper.CustomFieldMap7 : string.Empty);
        }

        public void SetCustomTagField8(string customTagField8)
        {
            InternalSetCustomField(customTagField8, "#Helium Custom Field 8", _customFieldMapper != null ? _customFieldMapper.CustomFieldMap8 : string.Empty);
        }

        public void SetCustomTagField9(string customTagField9)
        {
            InternalSetCustomField(customTagField9, "#Helium Custom Field 9", _customFieldMapper != null ? _customFieldMapper.CustomFieldMap9 : string.Empty);
        }

        public void SetCustomTagField10(string customTagField10)
        {
            InternalSetCustomField(customTagField10, "#Helium Custom Field 10", _customFieldMapper != null ? _customFieldMapper.CustomFieldMap10 : string.Empty);
        }

        public void SetInitialKey(string initialKey)
        {
            SetTextContent("TKEY", initialKey);
        }

        public void SetAlbumversion(string albumversion)
        {
            SetTxxxContent("AlbumVersion", albumversion);
        }

        public void SetContentGroupDescription(string contentGroupDescription)
        {
            SetTextContent("TIT1", contentGroupDescription);
        }

        public void SetCommercialUrl(string commercialUrl)
        {
            SetWebContent("WCOM", commercialUrl);
        }

        public void SetRadioStationUrl(string radioStationUrl)
        {
            SetWebContent("WORS", radioStationUrl);
        }

        public void SetPublisherUrl(string publisherUrl)
        {
            SetWebContent("WPUB", publisherUrl);
        }

        public void SetInvolvedPeoples(string involvedPeoples)
        {
            if (involvedPeoples == null)
            {
                return;
            }

            // Null is ignored, not stored. CRLF breaks become NUL separators, which
            // InvolvedPeoples turns back into CRLF.
            SetTextContent("TIPL", involvedPeoples.Replace("\r\n", "\0"));
        }

        public void SetMusicianCreditsList(string musicianCreditsList)
        {
            if (musicianCreditsList == null)
            {
                return;
            }

            // Same conversion as SetInvolvedPeoples, for TMCL.
            SetTextContent("TMCL", musicianCreditsList.Replace("\r\n", "\0"));
        }

        public void SetOwner(string owner)
        {
            SetTextContent("TOWN", owner);
        }

        public void SetProducedNotice(string producedNotice)
        {
            SetTextContent("TPRO", producedNotice);
        }

        public void SetCatalogNumber(string catalogNumber)
        {
            SetCommContent("Catalog Number", catalogNumber);
        }

        public void SetMultipleArtists(string multipleArtists)
        {
            SetTxxxContent("#Helium Multiple Artists", multipleArtists);
        }

        /// <summary>
        /// The date is formatted with GetDateTimeStringForSave with the second argument false; the
        /// other date setters use the same call.
        /// </summary>
        public void SetOriginalRecordingDate(IMDate originalRecordingDate)
        {
            SetTextContent("TDOR", CommonHelpers.GetDateTimeStringForSave(originalRecordingDate, false));
        }

        /// <summary>
        /// TDRC is always written. An existing TYER gets the same text, so that a v2.3 save, which
        /// renames TDRC, or RemoveTdrcAndKeepTyer finds matching values.
        /// </summary>
        public void SetRecordingDate(IMDate recordingDate)
        {
            SetTextContent("TDRC", CommonHelpers.GetDateTimeStringForSave(recordingDate, false));
            Id3V2BaseTagFrame frameTyer = FindFrame("TYER");
            if (frameTyer != null)
            {
                (frameTyer as Id3V2TextFrame).Content = CommonHelpers.GetDateTimeStringForSave(recordingDate, false);
            }
        }

        public void SetTaggingTime(IMDate taggingTime)
        {
            SetTextContent("TDTG", CommonHelpers.GetDateTimeStringForSave(taggingTime, false));
        }

        public void SetReleaseDate(IMDate releaseDate)
        {
            SetTextContent("TDRL", CommonHelpers.GetDateTimeStringForSave(releaseDate, false));
        }

        public void SetPuid(string puid)
        {
            SetTxxxContent("MusicIP PUID", puid);
        }

        public void SetMusicBrainzArtistId(string musicBrainzArtistId)
        {
            SetTxxxContent("MusicBrainz Artist Id", musicBrainzArtistId);
        }

        public void SetMusicBrainzAlbumId(string musicBrainzAlbumId)
        {
            SetTxxxContent("MusicBrainz Album Id", musicBrainzAlbumId);
        }

        public void SetDiscogsReleaseId(string id)
        {
            SetTxxxContent("Discogs Release Id", id);
        }

        public void SetDiscogsArtistId(string id)
        {
            SetTxxxContent("Discogs Artist Id", id);
        }

        public void SetMusicBrainzRecordingId(string musicBrainzRecordingId)
        {
            SetTxxxContent("MusicBrainz Recording Id", musicBrainzRecordingId);
        }

        public void SetAcoustIdFingerprint(string acoustIdFingerprint)
        {
            SetTxxxContent("Acoustid Fingerprint", acoustIdFingerprint);
        }

        public void SetAcoustId(string acoustId)
        {
            SetTxxxContent("Acoustid Id", acoustId);
        }

        public void SetAccurateRipId(string accurateRipId)
        {
            SetTxxxContent("AccurateRipDiscID", accurateRipId);
        }

        /// <summary>
        /// All APIC frames are removed first, so null clears every picture. A picture whose mapping
        /// throws is skipped silently, and the rest are still added.
        /// </summary>
        public void SetPictures(List<IMPictureFrame> pictures)
        {
            _frameList.RemoveAll(k => k.Key == "APIC");

            if (pictures == null)
            {
                return;
            }

            foreach (IMPictureFrame picFrame in pictures)
            {
                try
                {
                    Id3V2APICFrame newFrame = new Id3V2APICFrame("APIC");
                    newFrame.MapFromImPicture(picFrame);
                    _frameList.Add(newFrame);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Reads the first PCNT frame; a missing frame and a counter of 0 both return 0.
        /// </summary>
        public uint PlayCounter
        {
            get
            {
                Id3V2BaseTagFrame pcntFrame = _frameList.FirstOrDefault(k => k.Key == "PCNT");
                if (pcntFrame != null)
                {
                    return ((Id3V2PCNTFrame)pcntFrame).Counter;
                }

                return 0;
            }
        }

        /// <summary>
        /// The int is cast to uint without a range check, so -1 is stored as 4294967295. Only the
        /// first PCNT is updated, or one is created if none exists.
        /// </summary>
        public void SetPlayCounter(int value)
        {
            Id3V2BaseTagFrame pcntFrame = _frameList.FirstOrDefault(k => k.Key == "PCNT");
            if (pcntFrame != null)
            {
                ((Id3V2PCNTFrame)pcntFrame).Counter = (uint)value;
            }
            else
            {
                pcntFrame = new Id3V2PCNTFrame(new Id3V2FrameHeader() { Key = "PCNT" }, "");
                ((Id3V2PCNTFrame)pcntFrame).Counter = (uint)value;
                _frameList.Add(pcntFrame);
            }
        }

        #endregion

        #region ITagDictionary Members

        /// <summary>
        /// Builds one display row per frame in list order. Each frame is described by the first
        /// type test it matches; a frame of a type not tested here produces no row. Pictures are
        /// shown by description, type and size, never by their data.
        /// </summary>
        public List<PlainTagFrame> Frames
        {
            get
            {
                List<PlainTagFrame> frameList = new List<PlainTagFrame>();
                foreach (Id3V2BaseTagFrame frame in _frameList)
                {
                    if (frame is Id3V2APICFrame currentFrame)
                    {
                        string result = $"Description: {currentFrame.Description}, Type:{currentFrame.PictureType}, Size: {currentFrame.FrameSize}";
                        frameList.Add(new PlainTagFrame(frame.Key, result, false));
                    }
                    else if (frame is Id3V2COMMFrame frame1)
                    {
                        string result = "Description: " + frame1.Description + ", Content: " + frame1.Content;
                        frameList.Add(new PlainTagFrame(frame1.Key, result, false));
                    }
                    else if (frame is Id3V2PCNTFrame frame11)
                    {
                        string result = $"Counter: {frame11.Counter}";
                        frameList.Add(new PlainTagFrame(frame11.Key, result, false));
                    }
                    else if (frame is Id3V2POPMFrame frame2)
                    {
                        string result = $"E-mail: {frame2.EMail}, Rating: {frame2.Rating}";
                        frameList.Add(new PlainTagFrame(frame.Key, result, false));
                    }
                    else if (frame is Id3V2TextFrame frame3)
                    {
                        frameList.Add(new PlainTagFrame(frame.Key, frame3.Content, false));
                    }
                    else if (frame is Id3V2TXXXWXXXFrame frame4)
                    {
                        string result = "Description: " + frame4.Description + ", Content: " + frame4.Content;
                        frameList.Add(new PlainTagFrame(frame.Key, result, false));
                    }
                    else if (frame is Id3V2UndefinedFrame frame5)
                    {
                        string result = $"Size: {frame5.FrameSize}";
                        frameList.Add(new PlainTagFrame(frame.Key, result, false));
                    }
                    else if (frame is Id3V2USLTFrame frame6)
                    {
                        string result = "Description: " + frame6.Description + ", Content: " + frame6.Content + ", Language: " + frame6.Language;
                        frameList.Add(new PlainTagFrame(frame.Key, result, false));
                    }
                    else if (frame is Id3V2WebFrame frame7)
                    {
                        string result = frame7.URL;
                        frameList.Add(new PlainTagFrame(frame.Key, result, false));
                    }
                }

                return frameList;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Only acts in compatible mode. It moves the "AlbumArtist" TXXX text into TPE2, creating
        /// or overwriting it, and removes the TXXX. When no such TXXX exists, nothing changes.
        /// </summary>
        public void HandleAlbumArtistFrames(bool saveInCompatibleId3V2Mode)
        {
            Id3V2BaseTagFrame frameTpe2 = _frameList.FirstOrDefault((Id3V2BaseTagFrame k) => k.Key == "TPE2");
            var frameTxxx = FindTxxxFrame("AlbumArtist");

            if (saveInCompatibleId3V2Mode)
            {
                if (frameTxxx != null && frameTpe2 == null)
                {
                    Id3V2TextFrame frame = new Id3V2TextFrame("TPE2");
                    frame.SetContent(frameTxxx.Content);
                    _frameList.Add(frame);
                    _frameList.Remove(frameTxxx);
                }
                else if (frameTxxx != null && frameTpe2 != null)
                {
                    Id3V2TextFrame frame = (Id3V2TextFrame)frameTpe2;
                    frame.Content = frameTxxx.Content;
                    _frameList.Remove(frameTxxx);
                }
            }
        }

        /// <summary>
        /// The reverse of the TYER-to-TDRC rename made during decoding. A lone TDRC is renamed to
        /// TYER; when both exist, TYER takes TDRC's text and TDRC is removed. A lone TYER is left
        /// as it is.
        /// </summary>
        public void RemoveTdrcAndKeepTyer()
        {
            Id3V2BaseTagFrame frameTdrc = _frameList.FirstOrDefault(k => k.Key == "TDRC");
            Id3V2BaseTagFrame frameTyer = _frameList.FirstOrDefault(k => k.Key == "TYER");

            if (frameTyer == null && frameTdrc != null)
            {
                frameTdrc.Key = "TYER";
            }
            else if (frameTyer != null && frameTdrc != null)
            {
                Id3V2TextFrame frameTyearText = (Id3V2TextFrame)frameTyer;
                Id3V2TextFrame frameTdrcText = (Id3V2TextFrame)frameTdrc;

                frameTyearText.Content = frameTdrcText.Content;

                _frameList.Remove(frameTdrc);
            }
        }
        #endregion
    }
}
