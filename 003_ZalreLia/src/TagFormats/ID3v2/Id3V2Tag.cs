/*
 * Holds an ID3v2 tag as an in-memory list of frame objects. LoadFromStream fills the list, the
 * getters and Set methods read and edit it, and SaveToStream writes it back. Loading reads the
 * main header and skips any extended header. A v2.3 or v2.4 tag is then walked frame by frame,
 * with many rewinds to recover from malformed bytes; any other version is read through TagLib,
 * keeping only its text and comment frames. Most fields map to a fixed frame key, a TXXX
 * description or a COMM description, and every lookup returns the first match in the shared list.
 * Saving rewrites several frames, then writes the header, the frames, and the header again at
 * stream position 0 with the real size.
 */
using ZalreLia.Abstractions.Interfaces;
using ZalreLia.Abstractions.Models;
using ZalreLia.Abstractions.Structs;
using ZalreLia.Abstractions.Types;
using ZalreLia.Helpers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using TagLib;
using TagLib.Id3v2;
using Frame = TagLib.Id3v2.Frame;
using Tag = TagLib.Id3v2.Tag;

namespace ZalreLia.TagFormats.ID3v2
{
    /// <summary>
    /// Every public accessor reads or edits _frameList. The order of frames in that list is also
    /// the order SaveToStream writes them in, and new frames are always appended at the end.
    /// </summary>
    public class Id3V2Tag : ZalreLia.Interfaces.IBaseTag, ITagPropertyGetter, ITagPropertySetter, ITagDictionary
    {
        /// <summary>
        /// Set only after a v2.2 tag has been read through TagLib. While it is true, Size reports
        /// _id3V22Size instead of the header's on-disc size.
        /// </summary>
        private bool _isId3V22;
        /// <summary>
        /// TagSize plus the 10-byte main header. For example, a TagSize of 2000 gives 2010.
        /// </summary>
        private int _id3V22Size;

        /// <summary>
        /// Stream position captured when LoadFromStream starts, before any seek to the offset
        /// argument. It is exposed as OffsetInStream.
        /// </summary>
        private int _offsetInStream;
        /// <summary>
        /// True after a valid header was read, after the v2.2 reader finished, or after
        /// ForceSetExists. Clear resets it to false.
        /// </summary>
        private bool _exists;

        /// <summary>
        /// Major version from the header. The value 3 or 4 selects the frame walker and anything
        /// else selects the TagLib reader. It also drives IsId3V22 and Version.
        /// </summary>
        private int _majorVersion;
        private int _minorVersion;

        /// <summary>
        /// Main tag header. Its TagSize bounds frame parsing, and SaveToStream updates it twice per
        /// save: first from estimates, then from the bytes actually written.
        /// </summary>
        private readonly Id3V2InternalHeader _id3V2InternalHeader = new Id3V2InternalHeader();
        /// <summary>
        /// All frames in read or insertion order. Lookups take the first frame that matches, so an
        /// earlier duplicate hides any later one.
        /// </summary>
        private readonly List<Id3V2BaseTagFrame> _frameList = new List<Id3V2BaseTagFrame>();

        /// <summary>
        /// When true, decoding moves past fastload frames and every APIC frame without parsing
        /// them. Those frames are then absent from the list.
        /// </summary>
        public bool FastDecoding;
        private readonly IIMTagSettings _iimTagSettings;
        private readonly ICustomFieldMapper _customFieldMapper;
        /// <summary>
        /// LoadFromStream sets TrueId3V24 from the major version. SaveToStream reads
        /// CompatibleMode, SaveId3V24, SaveMMJBRating and SaveOnlyDifferingSortOrder from here, and
        /// header and frame parsing receive the whole value.
        /// </summary>
        public Id3V2TagModes TagModes;

        /// <summary>
        /// File name passed to LoadFromStream. On save, its extension decides the .mp3 rules, and
        /// the v2.2 reader reopens this file through TagLib.
        /// </summary>
        private string _activeFilename;

        /// <summary>
        /// Set during decoding when a padding header is found. It counts the bytes from the padding
        /// start up to TagSize + 10, measured from the stream start.
        /// </summary>
        public int PaddingSize { get; set; }
        /// <summary>
        /// True when SaveToStream left the stream at position 10, meaning only the main header was
        /// written and no frame bytes followed it.
        /// </summary>
        public bool EmptyTagWritten { get; private set; }
        /// <summary>
        /// Absolute start of the tag in the stream. A value of zero on load triggers a seek to the
        /// offset argument. InternalDecode adds this value to TagSize to find where frame parsing
        /// stops.
        /// </summary>
        public long GlobalTagOffset { get; set; }


        /// <summary>
        /// Empties the frame list and the existence flags only. Version numbers, header data,
        /// PaddingSize and GlobalTagOffset keep their last values.
        /// </summary>
        public void Clear()
        {
            _exists = false;
            _isId3V22 = false;
            _frameList.Clear();
        }

        /// <summary>
        /// The load path, AlbumArtist, Rating and SetBpm use _iimTagSettings without a null check,
        /// so those members need it set. Most other members test both dependencies for null first.
        /// </summary>
        public Id3V2Tag(IIMTagSettings iimTagSettings, ICustomFieldMapper customFieldMapper)
        {
            _iimTagSettings = iimTagSettings;
            _customFieldMapper = customFieldMapper;
        }

        /// <summary>
        /// Removes the replay-gain TXXX frames. FindTxxxFrame matches descriptions
        /// case-insensitively and returns only the first hit, so each call removes at most one
        /// frame per description.
        /// </summary>
        public void DeleteGainId3V2Tags()
        {
            var txxxTrackGain = FindTxxxFrame("REPLAYGAIN_TRACK_GAIN");
            if (txxxTrackGain != null)
                _frameList.Remove(txxxTrackGain);

            var txxxTrackPeak = FindTxxxFrame("REPLAYGAIN_TRACK_PEAK");
            if (txxxTrackPeak != null)
                _frameList.Remove(txxxTrackPeak);

            var txxxAlbumGain = FindTxxxFrame("REPLAYGAIN_ALBUM_GAIN");
            if (txxxAlbumGain != null)
                _frameList.Remove(txxxAlbumGain);

            var txxxAlbumPeak = FindTxxxFrame("REPLAYGAIN_ALBUM_PEAK");
            if (txxxAlbumPeak != null)
                _frameList.Remove(txxxAlbumPeak);
        }

        /// <summary>
        /// Makes Exists true without reading a header. Size still comes from whatever the header
        /// object currently holds.
        /// </summary>
        public void ForceSetExists()
        {
            _exists = true;
        }

        /// <summary>
        /// Reads the main header at the current position, or at offset when GlobalTagOffset is
        /// still zero. It then hands off to the v2.3/v2.4 frame walker or to the TagLib-based v2.2
        /// reader. When the header is invalid, _exists ends up false and the frame list keeps
        /// whatever it held before, because only the decoders clear it.
        /// </summary>
        public void LoadFromStream(Stream stream, string filename, SeekOrigin seekOrigin = SeekOrigin.Current, int offset = 0)
        {
            // Captured before the seek below, so OffsetInStream reports the caller's position
            // rather than the tag start.
            _offsetInStream = (int)stream.Position;
            _activeFilename = filename;

            // Only a load with GlobalTagOffset at zero seeks. An offset argument of 0 leaves it at
            // zero, so every later load with offset 0 seeks to the start again.
            if (GlobalTagOffset == 0)
            {
                stream.Seek(offset, SeekOrigin.Begin);
                GlobalTagOffset = offset;
            }

            // leaveOpen is true, so disposing this reader does not close the caller's stream.
            using (var reader = new BinaryReader(stream, Encoding.ASCII, true))
            {
                // Check id frame
                // Then Load the frames

                _id3V2InternalHeader.LoadFromStream(stream, true);
                _majorVersion = _id3V2InternalHeader.MajorVersion;
                _minorVersion = _id3V2InternalHeader.MinorVersion;
                // An invalid header leaves _exists false and skips all frame decoding below.
                _exists = _id3V2InternalHeader.ValidTag;
                if (_exists)
                {
                    // TrueId3V24 records whether the source tag was v2.4. Header and frame parsing
                    // receive it through TagModes.
                    if (_majorVersion == 4)
                        TagModes.TrueId3V24 = true;
                    else
                        TagModes.TrueId3V24 = false;


                    if (_id3V2InternalHeader.ExtendedHeader)
                    {
                        var extHeaderSize = Id3V2ExtendedHeader.Decode(stream);
                        // Decode has read 10 bytes; the size counts itself in v2.4, not in v2.3
                        reader.BaseStream.Seek(extHeaderSize - (_majorVersion == 3 ? 16 : 20), SeekOrigin.Current);
                    }

                    // Major versions other than 3 and 4, including unexpected values, go to the
                    // TagLib-based reader.
                    if ((_majorVersion == 3) || (_majorVersion == 4))
                    {
                        InternalDecode(reader);
                    }
                    else // assume 2.2.x
                    {
                        InternalDecodeId3V22(stream);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the header's major version. Size instead uses _isId3V22, which is set only once
        /// the TagLib path has finished.
        /// </summary>
        public bool IsId3V22 => _majorVersion == 2;

        /// <summary>
        /// Normalises frames first, then writes the header and each frame whose Exists is true.
        /// Finally it rewrites the header at position 0 with the byte count that was actually
        /// written. The first header is sized from the frames' own estimates. Nothing at all is
        /// written when that first TagSize comes out as zero.
        /// </summary>
        public void SaveToStream(Stream stream)
        {
            // The order of these steps matters. ClearMmjbFields must run before
            // ApplyHeliumRatingToMmjbFrame; in the reverse order, the freshly written
            // "MusicMatch_Preference" comment would be emptied again.
            AdjustSortOrderFieldsForSave();

            ConvertReleaseTypeToITunes();

            ClearMmjbFields();
            ApplyHeliumRatingToMmjbFrame();
            CleanupOldFields();

            // extension stays empty when no file name was given, so the .mp3 rules below apply
            // only after LoadFromStream received a name.
            var extension = string.Empty;
            if (!string.IsNullOrEmpty(_activeFilename))
                extension = Path.GetExtension(_activeFilename)?.ToLowerInvariant();

            // MP3 files should not store Id3V24 frames
            if ((extension == ".mp3") && (!TagModes.CompatibleMode && !TagModes.SaveId3V24))
                ConvertFramesToId3V23();

            // First pass: the header is sized from CalculateTotalTagSize. That estimate also
            // decides whether anything is written at all.
            _id3V2InternalHeader.Update((int)CalculateTotalTagSize(), TagModes);

            if (_id3V2InternalHeader.TagSize > 0)
            {
                // Written at the stream's current position. The later rewrite goes to position 0,
                // so the stream is expected to begin with this header.
                _id3V2InternalHeader.SaveToStream(stream);

                SortAttachedPictures();

                foreach (var id3V2BaseTagFrame in _frameList)
                {
                    // Frames whose Exists is false are not written, although they stay in
                    // _frameList.
                    if (id3V2BaseTagFrame.Exists)
                    {
                        // Each frame learns whether the target is an .mp3 file before it
                        // serialises itself.
                        id3V2BaseTagFrame.IsMp3File = extension == ".mp3";

                        id3V2BaseTagFrame.SaveToStream(stream, TagModes, _iimTagSettings);
                    }
                }

                // Position 10 means only the 10-byte header was written. This comparison assumes
                // the stream started at position 0.
                EmptyTagWritten = stream.Position == 10;

                if (!EmptyTagWritten)
                {
                    // Second pass. For example, frames ending at position 260 give a TagSize of
                    // 250, which replaces the estimate used for the first header.
                    _id3V2InternalHeader.Update((int)stream.Position - 10, TagModes);
                    stream.Position = 0;
                    _id3V2InternalHeader.SaveToStream(stream);
                }

                // Leaves the stream at its end, which lies after any bytes the stream already held
                // past the tag.
                stream.Seek(0, SeekOrigin.End);
            }
        }

        /// <summary>
        /// Runs only when TagModes.SaveMMJBRating is set. It copies the first POPM rating,
        /// converted by ConvertRatingToMmjbPreference, into the COMM frame described
        /// "MusicMatch_Preference". An existing frame with that description is updated; otherwise a
        /// new one with language "XXX" is appended. Without any POPM frame, nothing changes.
        /// </summary>
        private void ApplyHeliumRatingToMmjbFrame()
        {
            if (!TagModes.SaveMMJBRating)
                return;

            // Only the first POPM frame counts, whichever user e-mail it carries.
            var popmFrame = _frameList.FirstOrDefault(k => k.Key == "POPM");
            if (popmFrame == null)
                return;

            var commFrame = FindCommFrame("MusicMatch_Preference");
            if (commFrame != null)
            {
                var rating = ((Id3V2POPMFrame)popmFrame).Rating;
                commFrame.Content = rating.ConvertRatingToMmjbPreference();
            }
            else
            {
                commFrame = new Id3V2COMMFrame(Id3V2Keys.COMM)
                {
                    Language = "XXX",
                    Description = "MusicMatch_Preference",
                };
                var rating = ((Id3V2POPMFrame)popmFrame).Rating;
                commFrame.Content = rating.ConvertRatingToMmjbPreference();
                _frameList.Add(commFrame);
            }
        }

        /// <summary>
        /// Runs only when TagModes.SaveOnlyDifferingSortOrder is set. It empties TSOA, TSOP and
        /// TSOT when they equal TALB, TPE1 and TIT2. It also removes the "#Helium Album Artist Sort
        /// Order" TXXX when it equals the "AlbumArtist" TXXX. The comparisons are ordinal and
        /// case-sensitive: TALB "Abbey Road" with TSOA "Abbey Road" empties TSOA, while TSOA "abbey
        /// road" stays.
        /// </summary>
        private void AdjustSortOrderFieldsForSave()
        {
            if (!TagModes.SaveOnlyDifferingSortOrder)
                return;

            Id3V2BaseTagFrame frame = FindFrame(Id3V2Keys.TSOA);
            Id3V2TXXXWXXXFrame txxxFrame;
            if (frame != null && frame.Exists)
            {
                // The cast expects TSOA to be held by an Id3V2TextFrame, which is what the decoder
                // and SetTextContent create.
                var textFrame = (Id3V2TextFrame)frame;
                var compare = GetTextFrameContent(Id3V2Keys.TALB);
                if (string.Equals(textFrame.Content, compare))
                    textFrame.SetContent(string.Empty);
            }

            frame = FindFrame(Id3V2Keys.TSOP);
            if (frame != null && frame.Exists)
            {
                var textFrame = (Id3V2TextFrame)frame;
                var compare = GetTextFrameContent(Id3V2Keys.TPE1);
                if (string.Equals(textFrame.Content, compare))
                    textFrame.SetContent(string.Empty);
            }

            frame = FindFrame(Id3V2Keys.TSOT);
            if (frame != null && frame.Exists)
            {
                var textFrame = (Id3V2TextFrame)frame;
                var compare = GetTextFrameContent(Id3V2Keys.TIT2);
                if (string.Equals(textFrame.Content, compare))
                    textFrame.SetContent(string.Empty);
            }

            // Unlike the three text frames above, which are only emptied, this TXXX is removed
            // from the list.
            txxxFrame = FindTxxxFrame("#Helium Album Artist Sort Order");
            if (txxxFrame != null)
            {
                var content = txxxFrame.Content;
                var txxxAlbumartistFrame = FindTxxxFrame("AlbumArtist");
                if (txxxAlbumartistFrame != null)
                    if (string.Equals(txxxAlbumartistFrame.Content, content))
                        _frameList.Remove(txxxFrame);
            }
        }

        /// <summary>
        /// Synchronises two pairs of fields before saving. The "#Helium Album Artist Sort Order"
        /// TXXX is copied into TSO2 when it has content, and filled from TSO2 when it is empty.
        /// Then, unless the settings turn off StoreITunesTags, a numeric "ReleaseType" TXXX of
        /// Compilation, Soundtrack or Podcast sets TCMP to "1". Any other value, non-numeric text
        /// or a missing frame removes TCMP. With null settings, the TCMP step still runs.
        /// </summary>
        private void ConvertReleaseTypeToITunes()
        {
            // if we have a helium TXXX but not an iTunes TSO2 frame
            var txxxFrame = FindTxxxFrame("#Helium Album Artist Sort Order");
            // Both branches need the TXXX frame to exist; without it, TSO2 is left as it is.
            if (txxxFrame != null && !string.IsNullOrEmpty(txxxFrame.Content))
            {
                var iTunesTso2Frame = FindFrame(Id3V2Keys.TSO2);
                if (iTunesTso2Frame == null)
                {
                    // A new TSO2 frame is appended to the end of the list, so it is written after
                    // all the loaded frames.
                    var textFrame = new Id3V2TextFrame(Id3V2Keys.TSO2) { Content = txxxFrame.Content };
                    _frameList.Add(textFrame);
                }
                else
                {
                    var textFrame = (Id3V2TextFrame)iTunesTso2Frame;
                    textFrame.Content = txxxFrame.Content;
                }
            }

            // but, if we have an iTunes TSO2 frame and an empty helium TXXX frame, let's convert it for the UI
            if (txxxFrame != null && string.IsNullOrEmpty(txxxFrame.Content))
            {
                var iTunesTso2Frame = FindFrame(Id3V2Keys.TSO2);
                if (iTunesTso2Frame != null)
                {
                    var t = (Id3V2TextFrame)iTunesTso2Frame;
                    if (!string.IsNullOrEmpty(t.Content))
                        txxxFrame.Content = t.Content;
                }
            }

            // now, let's see of we can do the same for the TCMP
            if ((_iimTagSettings != null) && (!_iimTagSettings.StoreITunesTags))
                return;

            // Set both for a release type that does not qualify and for a missing "ReleaseType"
            // frame; either way TCMP is dropped below.
            var remove = false;

            txxxFrame = FindTxxxFrame("ReleaseType");
            if (txxxFrame != null)
            {
                var rt = ReleaseTypes.Undefined;

                // Non-numeric content leaves rt Undefined, which leads to TCMP being removed.
                if (int.TryParse(txxxFrame.Content, out int rtValue))
                    rt = (ReleaseTypes)(byte)rtValue;

                if (
                    (rt == ReleaseTypes.Compilation)
                    || (rt == ReleaseTypes.Soundtrack)
                    || (rt == ReleaseTypes.Podcast))
                {
                    // now, add the TCMP frame
                    var iTunesTso2Frame = FindFrame(Id3V2Keys.TCMP);
                    // Despite its name, this variable holds the TCMP frame. An existing TCMP is
                    // overwritten with "1" rather than duplicated.
                    if (iTunesTso2Frame == null)
                    {
                        var textFrame = new Id3V2TextFrame(Id3V2Keys.TCMP) { Content = "1" };
                        _frameList.Add(textFrame);
                    }
                    else
                    {
                        var textFrame = (Id3V2TextFrame)iTunesTso2Frame;
                        textFrame.Content = "1";
                    }
                }
                else
                {
                    remove = true;
                }
            }
            else
            {
                remove = true;
            }

            if (remove)
            {
                // Only the first TCMP frame is removed.
                var iTunesTso2Frame = FindFrame(Id3V2Keys.TCMP);
                if (iTunesTso2Frame != null)
                    _frameList.Remove(iTunesTso2Frame);
            }
        }

        /// <summary>
        /// Empties the content of the first COMM frame for each of the four listed descriptions,
        /// matched exactly. The frames stay in the list and nothing is created. It runs on every
        /// save, just before ApplyHeliumRatingToMmjbFrame may refill the preference comment.
        /// </summary>
        private void ClearMmjbFields()
        {
            List<string> clearMmjbList = new List<string>();

            clearMmjbList.Add("MusicMatch_Mood");
            clearMmjbList.Add("MusicMatch_Preference");
            clearMmjbList.Add("MusicMatch_Situation");
            clearMmjbList.Add("MusicMatch_Tempo");

            foreach (var s in clearMmjbList)
            {
                var commFrame = FindCommFrame(s);
                if (commFrame != null)
                    commFrame.Content = string.Empty;
            }
        }

        /// <summary>
        /// On every save, empties legacy TXXX frames, matched case-insensitively, and the
        /// "MusicMatch_Mood" COMM frame, matched exactly. Loading never keeps a TXXX described
        /// exactly "MOOD", so that entry only affects frames added afterwards or ones whose
        /// description differs in case.
        /// </summary>
        private void CleanupOldFields()
        {
            List<string> clearCommList = new List<string>()
            {
                "MusicMatch_Mood",
            };

            List<string> clearTxxxList = new List<string>
            {
                "#Helium2 AlbumArtist",
                "#Helium Comment",
                "#Helium2 PartOfSeries",
                "#Helium Obscure",
                "#Helium2 ReleaseType",
                "MOOD",
            };

            foreach (var s in clearTxxxList)
            {
                // do only for allready existing frames
                var txxxFrame = FindTxxxFrame(s);
                if (txxxFrame != null)
                    txxxFrame.Content = string.Empty;
            }

            foreach (var s in clearCommList)
            {
                // do only for allready existing frames
                var commFrame = FindCommFrame(s);
                if (commFrame != null)
                    commFrame.Content = string.Empty;
            }
        }

        /// <summary>
        /// Called only for .mp3 files when neither CompatibleMode nor SaveId3V24 is set. Frames
        /// with v2.4-only keys stay in the list with empty content. TDRC and TDOR are renamed in
        /// place to TYER and TORY. If a TYER frame already existed, both remain and lookups return
        /// the earlier one.
        /// </summary>
        private void ConvertFramesToId3V23()
        {
            foreach (var id3V2BaseTagFrame in _frameList)
            {
                var delete = false;

                switch (id3V2BaseTagFrame.Key)
                {
                    case Id3V2Keys.TMCL:
                    case Id3V2Keys.TIPL:
                    case Id3V2Keys.TDRL:
                    case Id3V2Keys.TDTG:
                    case Id3V2Keys.TMOO:
                    case Id3V2Keys.TPRO:
                    case Id3V2Keys.TSOA:
                    case Id3V2Keys.TSOP:
                    case Id3V2Keys.TSOT:
                    case Id3V2Keys.TSST:
                        delete = true;
                        break;
                    case Id3V2Keys.TDRC:
                        id3V2BaseTagFrame.Key = Id3V2Keys.TYER;
                        break;
                    case Id3V2Keys.TDOR:
                        id3V2BaseTagFrame.Key = Id3V2Keys.TORY;
                        break;
                }

                if (delete)
                {
                    ((Id3V2TextFrame)id3V2BaseTagFrame).Content = string.Empty;
                }
            }
        }

        /// <summary>
        /// Adds TotalFrameSize for every frame, including frames whose Exists is false, which
        /// SaveToStream will not write. The header is corrected once writing is done.
        /// </summary>
        private long CalculateTotalTagSize()
        {
            long size = 0;
            foreach (var id3V2BaseTagFrame in _frameList)
            {
                size += id3V2BaseTagFrame.TotalFrameSize;
            }

            return size;
        }

        private void SortAttachedPictures()
        {
        }

        /// <summary>
        /// Returns an empty string when there is no TSO2 frame. Otherwise it returns the first TSO2
        /// frame's text.
        /// </summary>
        public string TunesTso2
        {
            get
            {
                var frame = FindFrame(Id3V2Keys.TSO2);
                return frame != null ? ((Id3V2TextFrame)frame).Content : string.Empty;
            }
        }

        /// <summary>
        /// Prefers the native COMM frame whose description is "content" in any case under the
        /// current culture. Failing that it takes the first native COMM frame, and failing that it
        /// returns an empty string.
        /// </summary>
        public string FirstMultipleComment
        {
            get
            {
                // try to get a content named field first
                var foundFrames = CommFrames;
                var result = foundFrames.FirstOrDefault(x => x.Description.Equals("content", StringComparison.CurrentCultureIgnoreCase));
                if (result == null)
                    result = foundFrames.FirstOrDefault();  // else, take the first one

                return result != null ? result.Content : string.Empty;
            }
        }

        /// <summary>
        /// Builds a new list on each read, so adding to or removing from it does not change the
        /// tag. The frames in it are the tag's own objects, though, so editing their properties
        /// does change the tag.
        /// </summary>
        public List<Id3V2COMMFrame> CommFrames
        {
            get
            {
                var commList = new List<Id3V2COMMFrame>();

                foreach (var id3V2BaseTagFrame in _frameList)
                {
                    var comm = id3V2BaseTagFrame as Id3V2COMMFrame;
                    if ((comm != null) && (comm.IsNative))
                        commList.Add(comm);
                }

                return commList;
            }
        }

        /// <summary>
        /// Removes every native COMM frame and adds none. COMM frames whose IsNative is false, such
        /// as named fields found by FindCommFrame, may stay.
        /// </summary>
        public void ClearMultipleComments()
        {
            SetCommFrames(new List<IId3V2CommFrame>());
        }

        /// <summary>
        /// Native COMM frames are collected first and removed afterwards, because removing from
        /// _frameList while enumerating it would throw. New frames are appended at the end, and
        /// each must be an Id3V2COMMFrame because it is cast.
        /// </summary>
        public void SetCommFrames(IEnumerable<IId3V2CommFrame> commFrames)
        {
            var commList = new List<Id3V2COMMFrame>();

            foreach (var id3V2BaseTagFrame in _frameList)
            {
                var comm = id3V2BaseTagFrame as Id3V2COMMFrame;
                if ((comm != null) && (comm.IsNative))
                    commList.Add(comm);
            }

            foreach (var id3V2COMMFrame in commList)
            {
                _frameList.Remove(id3V2COMMFrame);
            }

            foreach (var commFrame in commFrames)
            {
                _frameList.Add((Id3V2COMMFrame) commFrame);
            }
        }

        /// <summary>
        /// TXXX and WXXX frames that IsNative accepts under the current custom field mapper, in
        /// list order.
        /// </summary>
        public List<Id3V2TXXXWXXXFrame> TxxxFrames
        {
            get
            {
                var txxxTuppleList = new List<Id3V2TXXXWXXXFrame>();

                foreach (var id3V2BaseTagFrame in _frameList)
                {
                    var txxx = id3V2BaseTagFrame as Id3V2TXXXWXXXFrame;
                    if ((txxx != null) && (txxx.IsNative(_customFieldMapper)))
                        txxxTuppleList.Add(txxx);
                }

                return txxxTuppleList;
            }
        }

        /// <summary>
        /// Every TXXX and WXXX frame, whatever the mapper says.
        /// </summary>
        public List<Id3V2TXXXWXXXFrame> TxxxFramesAll
        {
            get
            {
                var txxxTuppleList = new List<Id3V2TXXXWXXXFrame>();

                foreach (var id3V2BaseTagFrame in _frameList)
                {
                    var txxx = id3V2BaseTagFrame as Id3V2TXXXWXXXFrame;
                    if (txxx != null)
                        txxxTuppleList.Add(txxx);
                }

                return txxxTuppleList;
            }
        }

        /// <summary>
        /// A null argument changes nothing. Otherwise native TXXX/WXXX frames are swapped for the
        /// given list, appended at the end. Non-native frames stay, so a description can then exist
        /// twice, and FindTxxxFrame will return the earlier one.
        /// </summary>
        public void SetTxxxFrames(List<Id3V2TXXXWXXXFrame> txxxFrames)
        {
            if (txxxFrames == null)
                return;

            var txxxTuppleList = new List<Id3V2TXXXWXXXFrame>();

            foreach (var id3V2BaseTagFrame in _frameList)
            {
                var txxx = id3V2BaseTagFrame as Id3V2TXXXWXXXFrame;
                if ((txxx != null) && (txxx.IsNative(_customFieldMapper)))
                    txxxTuppleList.Add(txxx);
            }

            foreach (var id3V2TXXXWXXXFrame in txxxTuppleList)
            {
                _frameList.Remove(id3V2TXXXWXXXFrame);
            }

            foreach (var textFrame in txxxFrames)
            {
                _frameList.Add(textFrame);
            }
        }

        /// <summary>
        /// True for two or more native COMM frames. It counts without building a list.
        /// </summary>
        public bool HasMultipleComments
        {
            get
            {
                var commList = 0;

                foreach (var id3V2BaseTagFrame in _frameList)
                {
                    var comm = id3V2BaseTagFrame as Id3V2COMMFrame;
                    if ((comm != null) && (comm.IsNative))
                        commList++;
                }

                return commList > 1;
            }
        }

        /// <summary>
        /// Returns the first frame whose Key equals key, compared ordinally, or null when there is
        /// none.
        /// </summary>
        private Id3V2BaseTagFrame FindFrame(string key)
        {
            return _frameList.FirstOrDefault(k => k.Key == key);
        }

        /// <summary>
        /// Searches every Id3V2TXXXWXXXFrame, so WXXX frames share the description namespace with
        /// TXXX. Matching ignores case under the invariant culture, so "releasetype" finds
        /// "ReleaseType".
        /// </summary>
        public Id3V2TXXXWXXXFrame FindTxxxFrame(string desc)
        {
            foreach (var id3V2BaseTagFrame in _frameList)
            {
                var tf = id3V2BaseTagFrame as Id3V2TXXXWXXXFrame;
                if ((tf != null) && string.Equals(
                                     tf.Description, desc,
                                     StringComparison.InvariantCultureIgnoreCase)
                )
                    return tf;
            }

            return null;
        }

        /// <summary>
        /// Matches the e-mail exactly and case-sensitively among POPM-keyed frames. Decoding uses
        /// it to keep only one POPM frame per e-mail.
        /// </summary>
        private Id3V2POPMFrame FindPopmFrame(String name)
        {
            var popmList = _frameList.Where(k => k.Key == "POPM");

            foreach (var id3V2BaseTagFrame in popmList)
            {
                var tf = (Id3V2POPMFrame)id3V2BaseTagFrame;
                if (string.Equals(tf.EMail, name))
                    return tf;
            }

            return null;
        }

        /// <summary>
        /// Matches the description exactly, unlike FindTxxxFrame. The first COMM frame with that
        /// description wins, whatever its language.
        /// </summary>
        private Id3V2COMMFrame FindCommFrame(string desc)
        {
            foreach (var id3V2BaseTagFrame in _frameList)
            {
                var comm = id3V2BaseTagFrame as Id3V2COMMFrame;
                if ((comm != null) && string.Equals(
                                      comm.Description, desc))
                    return comm;
            }

            return null;
        }

        /// <summary>
        /// Requires both description and content to match exactly. Decoding uses it to drop a COMM
        /// frame identical to one already kept.
        /// </summary>
        private Id3V2COMMFrame FindCommFrameExact(string desc, string content)
        {
            foreach (var id3V2BaseTagFrame in _frameList)
            {
                var comm = id3V2BaseTagFrame as Id3V2COMMFrame;
                if ((comm != null) &&
                    (string.Equals(comm.Description, desc) &&
                     (string.Equals(comm.Content, content))))
                    return comm;
            }

            return null;
        }

        /// <summary>
        /// Returns true as soon as any picture frame reports IncorrectMime. Non-picture frames give
        /// null through the cast and count as false.
        /// </summary>
        public bool HasIncorrectApicMimeFrames
        {
            get
            {
                foreach (var id3V2BaseTagFrame in _frameList)
                {
                    var pict = id3V2BaseTagFrame as Id3V2APICFrame;
                    if (pict?.IncorrectMime ?? false)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Walks v2.3/v2.4 frames from the current position until endPos, a padding header, or one
        /// of many stop conditions, turning each header into a typed frame. Malformed input is
        /// handled by rewinding and re-reading headers. The stream position is the only state
        /// passed between iterations, so each branch must leave it exactly at the next header.
        /// After the loop, artist, subtitle, album artist, release type and year frames are
        /// normalised, and a NORM frame triggers a tag size adjustment.
        /// </summary>
        private void InternalDecode(BinaryReader reader)
        {
            _frameList.Clear();

            var header = new Id3V2FrameHeader();

            // Becomes true only for padding, and true ends the while loop.
            var loop = false;

            long oldPosition = 0;
            int samePositionCount = 0;

            var foundNorm = false;

            // The walk continues while Position < TagSize + GlobalTagOffset. For example, TagSize
            // 4096 at offset 0 stops at position 4096.
            var endPos = _id3V2InternalHeader.TagSize + GlobalTagOffset;

            // Read Frames of the ID3 Tag
            while (reader.BaseStream.Position < endPos && !loop)
            {
                // Make sure we are not at the end of the stream
                if (reader.BaseStream.Position >= reader.BaseStream.Length)
                    break;

                // Read Frame Header
                header.LoadFromStream(reader, TagModes);

                // Guards against headers that do not move the stream. More than ten header reads
                // that end where the previous header read ended stop decoding. The counter is
                // never reset, so eleven such repeats anywhere in the tag end the walk.
                if (reader.BaseStream.Position == oldPosition)
                {
                    samePositionCount++;

                    if (samePositionCount > 10)
                        break;
                }

                oldPosition = reader.BaseStream.Position;

                // Rewinding 11 bytes after a 10-byte header read puts the next read one byte
                // before the start of that header.
                if (header.Key == "PIC\0") // regular PIC frame
                {
                    // iTunes quirk: step back and read the header again
                    reader.BaseStream.Position = reader.BaseStream.Position - (11);
                    header.LoadFromStream(reader, TagModes);
                }

                // Padding detection
                if (!Id3V2Helpers.IsValidId3V2Key(header.Key))
                {
                    // A key that is not a valid ID3v2 key is either padding, which ends the walk,
                    // or stray bytes, which the branch below steps over one byte at a time.
                    loop = header.IsPadding;
                    // Stepping back nine of the ten header bytes resumes the scan one byte after
                    // the rejected header start. A real frame shifted by stray bytes is then
                    // picked up on a later pass.
                    if (!loop) // 07.2014: to prevent broken field from being eaten when not padding
                    {
                        // Don't eat the illegal bytes
                        reader.BaseStream.Position -= (10 - 1);
                    }
                    else // 07.2014: treat padding as padding
                    {
                        // Rewinds to the start of the padding so PaddingSize is measured from
                        // there. For example, TagSize 1000 with padding found at position 700
                        // gives 1000 + 10 - 700 = 310.
                        reader.BaseStream.Position -= 10;
                        PaddingSize = (int)(_id3V2InternalHeader.TagSize + 10 - reader.BaseStream.Position);
                    }
                }
                else
                {
                    // there's an added 4 bytes here in features
                    // [4-bytes of another size marker that matches a real frame size (little endian, not synchsafe)] * iTunes!
                    if (header.DataLengthIndicator)
                        reader.BaseStream.Position += 4;
                    // Adjust for size in NCON frame
                    if (header.Key == "NCON")
                    {
                        // The NCON data is read into a throwaway frame only to move past it. The
                        // next four bytes are then peeked and restored; unless they form a valid
                        // key, the walk stops. When they do, the frameBytes peek below sees that
                        // key and continues with the next frame, so NCON itself is never kept.
                        new Id3V2UndefinedFrame(header, "").LoadFromStream(reader.BaseStream, false);
                        var pos = reader.BaseStream.Position;
                        var fourBytes = reader.BaseStream.GetFixedSizeString(4);
                        reader.BaseStream.Position = pos;
                        if (!ValidId3V2Frames.IsValid(fourBytes))
                            break;
                    }

                    // An MJCF frame is read to move past it and is never added to the list.
                    if (header.Key == "MJCF")
                    {
                        new Id3V2UndefinedFrame(header, "").LoadFromStream(reader.BaseStream, header.Unsynchronization);
                        continue;
                    }
                    else if ((header.Key == "WOAR") && (header.Size == 1))
                    {
                        // A one-byte WOAR frame is skipped without creating a web frame.
                        reader.BaseStream.Position += 1;
                        continue;
                    }

                    else if (header.Key == Id3V2Keys.NORM)
                    {
                        // Remembered so that ConvertNormTag runs after the loop.
                        foundNorm = true;

                        // The iTunes reference data follows the iTunes NORM frame, and its size in
                        // this case is home tothe id3 writer. Skip over it  and assume the COM frame begins
                        // the next frame
                        reader.BaseStream.Position += (20 + 64 + 2); // 20 bytes identifier, 64 bytes identifier, 2 bytes unsynched padding

                        // The header that follows the skipped block replaces the NORM header. A
                        // "COM " key is renamed to COMM so the COMM branch below parses it.
                        header.LoadFromStream(reader, TagModes);
                        if (header.Key == "COM ")
                            header.Key = Id3V2Keys.COMM;
                    }

                    // This key and the two checked below all end frame parsing. Each moves the
                    // stream TagSize bytes forward from the current position before breaking.
                    if (header.Key == "\0\0MP" && (header.FirstFourBytesAsString == "3ext"))
                    {
                        reader.BaseStream.Position += _id3V2InternalHeader.TagSize;
                        break;
                    }

                    if (header.Key == "\0MP3")
                    {
                        reader.BaseStream.Position += _id3V2InternalHeader.TagSize;
                        break;
                    }

                    if (header.Key == "MP3e")
                    {
                        reader.BaseStream.Position += _id3V2InternalHeader.TagSize;
                        break;
                    }

                    // Some taggers don't properly encode the COMM frame. Here we recover
                    if (header.Key == Id3V2Keys.COMM && (header.Size == 2))
                    {
                        // the 0x00 and x00 are ok here (and possibly that's padding) - so skip
                        reader.BaseStream.Position += 2;

                        // and peek at the further header
                        var tempHeader = new Id3V2FrameHeader();
                        // Peeks ten bytes past the two-byte body. If no valid key is there,
                        // rewinding 12 returns to the start of the body, so it is parsed as this
                        // COMM frame. Otherwise rewinding 10 lands on the header just found, which
                        // replaces the current one, and the two bytes are dropped.
                        tempHeader.LoadFromStream(reader, TagModes);

                        if (!ValidId3V2Frames.IsValidExtended(tempHeader.Key))
                        {
                            reader.BaseStream.Position -= 12;
                        }
                        else
                        {
                            reader.BaseStream.Position -= 10;
                            header.LoadFromStream(reader, TagModes);
                        }
                    }

                    // A key that begins with a zero byte ends the walk, with the stream one byte
                    // further on.
                    if (header.Key[0] == 0)
                    {
                        reader.BaseStream.Position += 1;
                        break;
                    }

                    // Adjust when a valid key starts inside the header
                    if (ValidId3V2Frames.IsValid(header.FirstFourBytesAsString))
                    {
                        // Rewinding six bytes from the end of a ten-byte header lands four bytes
                        // into it, so the header is read again starting from there.
                        reader.BaseStream.Position -= 6;
                        header.LoadFromStream(reader, TagModes);
                    }

                    // Frame data that starts with a valid ID3v2 key is not parsed
                    var framePos = reader.BaseStream.Position;
                    // Peeks at the first four data bytes and restores the position. If they form a
                    // valid key, this frame's data is not read, and the loop treats those bytes as
                    // the next header.
                    var frameBytes = reader.BaseStream.GetFixedSizeString(4);
                    reader.BaseStream.Position = framePos;

                    if (!ValidId3V2Frames.IsValid(frameBytes))
                    {
                        // Stop when the key is neither experimental nor valid
                        if (!Id3V2Helpers.IsExperimentalFrame(header.Key) && // allow experimental
                            !ValidId3V2Frames.IsValid(header.Key)) // not an experimental header, initial check
                        {
                            // A key that is neither experimental nor valid ends the walk. The
                            // stream is placed TagSize bytes from its beginning.
                            reader.BaseStream.Seek(_id3V2InternalHeader.TagSize, SeekOrigin.Begin);
                            break;
                        }
                    }
                    else
                    {
                        continue;
                    }

                    // Skip if Compression
                    if (header.Compression)
                    {
                        // Compressed frame data is skipped, so compressed frames are not kept and
                        // SaveToStream does not write them.
                        reader.BaseStream.Seek(header.Size, SeekOrigin.Current);
                    }
                    else if (FastDecoding && FastloadId3V2Frames.IsFastloadFrame(header.Key))
                    {
                        // With FastDecoding on, fastload frames are skipped the same way and are
                        // also not kept.
                        reader.BaseStream.Seek(header.Size, SeekOrigin.Current);
                    }
                    else if (header.Key == Id3V2Keys.APIC)
                    {
                        if (FastDecoding)
                        {
                            reader.BaseStream.Seek(header.Size, SeekOrigin.Current);
                        }
                        else
                        {
                            // Pictures of 32 bytes or fewer are skipped. Larger ones are parsed.
                            // On HasErrors, the position returns to the data start and the
                            // declared size is skipped, so a bad picture still leaves the stream
                            // at the next header.
                            if (header.Size > 32)
                            {
                                var oldPos = reader.BaseStream.Position;
                                var pic = new Id3V2APICFrame(header, "") { Session = _iimTagSettings };
                                pic.LoadFromStream(reader.BaseStream, header.Unsynchronization);
                                if (pic.HasErrors)
                                {
                                    reader.BaseStream.Position = oldPos;
                                    reader.BaseStream.Seek(header.Size, SeekOrigin.Current);
                                }
                                else
                                    _frameList.Add(pic);
                            }
                            else
                            {
                                reader.BaseStream.Seek(header.Size, SeekOrigin.Current);
                            }
                        }
                    }
                    else if (header.Key == Id3V2Keys.COMM)
                    {
                        // TagSize is handed to the comment parser. A parse exception ends the
                        // walk, keeping everything read so far. An exact duplicate of an existing
                        // description and content is dropped.
                        var comm = new Id3V2COMMFrame(header, "") { TagSize = _id3V2InternalHeader.TagSize };
                        try
                        {
                            comm.LoadFromStream(reader.BaseStream, header.Unsynchronization);

                            if (FindCommFrameExact(comm.Description, comm.Content) == null)
                                _frameList.Add(comm);
                        }
                        catch (Exception)
                        {
                            break;
                        }
                    }
                    else if (header.Key == Id3V2Keys.TXXX)
                    {
                        // A parse failure only drops this frame. The walk continues from wherever
                        // the failed parse left the stream.
                        var parseOk = true;

                        var txxx = new Id3V2TXXXWXXXFrame(header, "");
                        try
                        {
                            txxx.LoadFromStream(reader.BaseStream, header.Unsynchronization);
                        }
                        catch (Exception)
                        {
                            parseOk = false;
                        }

                        if (parseOk)
                        {

                            // Renames the old rating description and rescales its value with
                            // UpsizeSmallRating before the duplicate check.
                            if (txxx.Description == "#Helium2 Rating")
                            {
                                txxx.Description = "#Helium Rating";
                                // Size up small ratings from older versions
                                txxx.Content = txxx.Content.UpsizeSmallRating();
                            }
                            else if (txxx.Description == "MOOD")
                            {
                                // create a TMOO frame from the MOOD TXXX frame
                                if (_frameList.FirstOrDefault(k => k.Key == "TMOO") == null)
                                {
                                    var tf = new Id3V2TextFrame
                                    {
                                        Key = "TMOO",
                                    };
                                    tf.SetContent(txxx.Content);

                                    _frameList.Add(tf);
                                }

                                // A TXXX described exactly "MOOD" becomes a TMOO frame when none
                                // exists, and the TXXX itself is never kept. Because the test is
                                // case-sensitive, "mood" takes the normal path and is kept.
                                parseOk = false; // don't add mood twice
                            }
                            else if (txxx.Description == "ALBUM ARTIST")
                                parseOk = false;

                            // Duplicates are judged case-insensitively across both TXXX and WXXX,
                            // so the first frame with a given description wins.
                            if (parseOk && (FindTxxxFrame(txxx.Description) == null))  // don't save duplicates
                                _frameList.Add(txxx);
                        }
                    }
                    else if (header.Key == Id3V2Keys.WXXX)
                    {
                        // Shares Id3V2TXXXWXXXFrame and the duplicate check with TXXX. Unlike
                        // TXXX, a parse exception here is not caught and leaves LoadFromStream.
                        var txxx = new Id3V2TXXXWXXXFrame(header, "");
                        txxx.LoadFromStream(reader.BaseStream, header.Unsynchronization);

                        if (FindTxxxFrame(txxx.Description) == null)  // don't save duplicates
                            _frameList.Add(txxx);
                    }
                    else if (header.Key == Id3V2Keys.USLT)
                    {
                        // Every USLT frame is kept, with no duplicate check; the Lyrics property
                        // returns the first one.
                        var frame = new Id3V2USLTFrame(header, "");
                        frame.LoadFromStream(reader.BaseStream, header.Unsynchronization);
                        _frameList.Add(frame);
                    }
                    else if (header.Key == Id3V2Keys.POPM)
                    {
                        try
                        {
                            // Only one POPM frame per exact e-mail is kept, with its rating
                            // clamped by CorrectRatingBounds. Any exception drops just this frame
                            // and the walk goes on.
                            var popmFrame = new Id3V2POPMFrame(header, "");
                            popmFrame.LoadFromStream(reader.BaseStream, header.Unsynchronization);
                            if (FindPopmFrame(popmFrame.EMail) == null)
                            {
                                popmFrame.Rating = (byte)popmFrame.Rating.CorrectRatingBounds();
                                _frameList.Add(popmFrame);
                            }
                        }
                        catch
                        {
                            // ignore broken POPM frames
                        }
                    }
                    else if (header.Key == Id3V2Keys.PCNT)
                    {
                        // Every PCNT frame is kept, but PlayCounter and SetPlayCounter use only
                        // the first.
                        var pcntFrame = new Id3V2PCNTFrame(header, "");
                        pcntFrame.LoadFromStream(reader.BaseStream, header.Unsynchronization);
                        _frameList.Add(pcntFrame);
                    }
                    else if (Id3V2WebFrames.IsWebFrame(header.Key))
                    {
                        // Every web frame is read to move past its data, but only the first frame
                        // per web key is kept.
                        var frame = new Id3V2WebFrame(header, "");
                        frame.LoadFromStream(reader.BaseStream, header.Unsynchronization);

                        if (_frameList.FirstOrDefault(x => x.Key == header.Key) == null)
                            _frameList.Add(frame);
                    }
                    else if (Id3V2Helpers.IsExperimentalFrame(header.Key))
                    {
                        // Accepted only when 0 < Size < 1048576. Outside that range the data is
                        // not read, and the next header read starts where the data begins.
                        if ((header.Size < 1048576) && (header.Size > 0))
                        {
                            var frame = new Id3V2UndefinedFrame(header, "");
                            frame.LoadFromStream(reader.BaseStream, header.Unsynchronization);
                            _frameList.Add(frame);
                        }
                    }
                    else if (Id3V2UnhandledFrames.IsUnhandledFrame(header.Key))
                    {
                        // Unhandled keys are kept as raw frames, so SaveToStream can write them
                        // out again.
                        var frame = new Id3V2UndefinedFrame(header, "");
                        frame.LoadFromStream(reader.BaseStream, header.Unsynchronization);
                        _frameList.Add(frame);
                    }
                    else if (Id3V2TextFrames.IsTextFrame(header.Key))
                    {
                        // Only the first text frame per key is kept, although every one is read to
                        // move past its data.
                        var frame = new Id3V2TextFrame(header, "");
                        frame.LoadFromStream(reader.BaseStream, header.Unsynchronization);

                        if (_frameList.FirstOrDefault(x => x.Key == header.Key) == null)
                            _frameList.Add(frame);
                    }
                    else
                    {
                        // Any other key: padding ends the walk. Anything else goes to
                        // InternalFrameConversion, which may convert the frame, keep it raw, or
                        // step back for a rescan.
                        loop = header.IsPadding;
                        if (!loop)
                            InternalFrameConversion(header, reader);
                    }
                }
            }

            // This post-processing runs even when the walk stopped early because of a break.
            ConvertMultipleTpe1();
            ConvertMp3TagFields();

            // Keeps a single year source. A lone TYER is renamed to TDRC; when both exist, TYER
            // stays in the list but is emptied.
            var tyerFrame = FindFrame(Id3V2Keys.TYER);
            var tdrcFrame = FindFrame(Id3V2Keys.TDRC);
            if ((tdrcFrame == null) && (tyerFrame != null))
                tyerFrame.Key = Id3V2Keys.TDRC;
            else if ((tdrcFrame != null) && (tyerFrame != null))
                (tyerFrame as Id3V2TextFrame).SetContent(string.Empty);

            // Reads further headers from the stream, so it depends on the reader still being open
            // and on the offsets recorded in the decoded frames.
            if (foundNorm)
                ConvertNormTag(reader);
        }

        /// <summary>
        /// Turns zero-separated artists in the first TPE1 into a comma list. When no "#Helium
        /// Multiple Artists" TXXX exists, it adds one built from that list. For example, "A\0B\0"
        /// splits into "A", "B" and "", so TPE1 becomes "A,B,". The new TXXX gets "A|,B|,", which
        /// becomes "A|,B|" once its last character is cut off.
        /// </summary>
        private void ConvertMultipleTpe1()
        {
            // Convert /0 to ,
            var tpe1Frame = _frameList.FirstOrDefault(k => k.Key == Id3V2Keys.TPE1);

            if (tpe1Frame != null)
            {
                var textFrame = (Id3V2TextFrame)tpe1Frame;
                var content = textFrame.Content;

                if (content.IndexOf('\0') != -1)
                {
                    // We have a 2.4 tag used by Windows in ID3 2.3
                    var artists = content.Split(new[] { '\0' });

                    var contentString = string.Join(",", artists);
                    textFrame.SetContent(contentString);

                    var txxxFrameMa = FindTxxxFrame("#Helium Multiple Artists");

                    if (txxxFrameMa == null)
                    {
                        txxxFrameMa = new Id3V2TXXXWXXXFrame(Id3V2Keys.TXXX) { Description = "#Helium Multiple Artists" };

                        var contentReplace = contentString.Replace(",", "|,");
                        contentReplace = contentReplace.Substring(0, contentReplace.Length - 1);
                        txxxFrameMa.Content = contentReplace;

                        _frameList.Add(txxxFrameMa);
                    }
                }
            }
        }

        /// <summary>
        /// Fills standard frames from TXXX fields read from the file. "SETSUBTITLE" becomes TSST
        /// when TSST is missing. "AlbumArtist" becomes TPE2 when TPE2 is missing and
        /// StoreITunesTags is set. When ReleaseType resolves to Undefined, a "releasetype" TXXX
        /// (any case) whose text equals a ReleaseTypeMapper value, ignoring case, gets that key's
        /// number instead. SetReleaseType writes it to the first "ReleaseType" TXXX in any case,
        /// which is that same frame. The first matching key wins.
        /// </summary>
        private void ConvertMp3TagFields()
        {
            // convert some things for mp3 files with broken id3v2 tags
            var txxxSetSubtitle = FindTxxxFrame("SETSUBTITLE");
            if (txxxSetSubtitle != null)
            {
                if (_frameList.FirstOrDefault(k => k.Key == Id3V2Keys.TSST) == null)
                {
                    var tsstFrame = new Id3V2TextFrame(Id3V2Keys.TSST);
                    tsstFrame.SetContent(txxxSetSubtitle.Content);

                    _frameList.Add(tsstFrame);
                }
            }

            var txxxAlbumArtist = FindTxxxFrame("AlbumArtist");
            if (txxxAlbumArtist !=null)
            {
                if (_frameList.FirstOrDefault(k => k.Key == Id3V2Keys.TPE2) == null && _iimTagSettings.StoreITunesTags)
                {
                    var tpe2Frame = new Id3V2TextFrame(Id3V2Keys.TPE2);
                    tpe2Frame.SetContent(txxxAlbumArtist.Content);

                    _frameList.Add(tpe2Frame);
                }
            }

            // The ReleaseType getter runs here against the frames just decoded. A TCMP of "1" has
            // already produced a numeric "ReleaseType" TXXX in InternalFrameConversion, so the
            // mapping is skipped in that case.
            if (ReleaseType == ReleaseTypes.Undefined)
            {
                var txxxReleaseType = FindTxxxFrame("releasetype");
                if ((txxxReleaseType != null) && (_iimTagSettings.ReleaseTypeMapper != null))
                {
                    foreach (var key in _iimTagSettings.ReleaseTypeMapper.Keys)
                    {
                        if (_iimTagSettings.ReleaseTypeMapper[key].Equals(txxxReleaseType.Content, StringComparison.CurrentCultureIgnoreCase))
                        {
                            txxxReleaseType.Content = string.Empty;
                            SetReleaseType(key);
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adjusts the tag size via AdjustTagSize using the position reached minus 17. The last
        /// list entry must exist and carry a valid OffsetInStream and FrameSize.
        /// </summary>
        private void ConvertNormTag(BinaryReader reader)
        {
            // position to the frame after the iTunes NORM
            var lastFrame = _frameList[_frameList.Count - 1];
            // Resumes right after the last frame in the list, using that frame's recorded offset
            // and size.
            var position = lastFrame.OffsetInStream + lastFrame.FrameSize;
            reader.BaseStream.Seek(position, SeekOrigin.Begin);

            // read until all padding after the new iTunes COM string is consumed
            var header = new Id3V2FrameHeader();
            // Each header read advances the stream. Reading stops at a header flagged as padding
            // or at the end of the stream.
            while (!header.IsPadding && reader.BaseStream.Position < reader.BaseStream.Length)
                header.LoadFromStream(reader, TagModes);

            // # of bytes read from the beginning of the iTunes COM frame to the end of the padding
            position = reader.BaseStream.Position - 6 - 10 - 1;

            // adjust the size of the tag by subtracting that the number of bytes read to get to the end of padding
            _id3V2InternalHeader.AdjustTagSize((int)position);
        }

        /// <summary>
        /// Handles keys that the typed branches did not match. A TCMP of "1" adds a "ReleaseType"
        /// TXXX holding Compilation's value when none exists; the TCMP frame itself is not kept,
        /// and the save pass rebuilds it from that TXXX. TYER, TORY and IPLS become text frames
        /// constructed with "TDRC", "TDOR" or "TIPL" as the second argument, unless a frame with
        /// that key already exists, in which case their data is skipped. Anything else becomes a
        /// raw frame, unless its size is negative or above 131072.
        /// </summary>
        private void InternalFrameConversion(Id3V2FrameHeader id3V2FrameHeader, BinaryReader reader)
        {
            if (id3V2FrameHeader.Key == "TCMP")
            {
                var textFrame = new Id3V2TextFrame(id3V2FrameHeader, "");
                textFrame.LoadFromStream(reader.BaseStream, false);

                if (textFrame.Content == "1")
                {
                    var txxxFrame = FindTxxxFrame("ReleaseType");
                    if (txxxFrame == null)
                    {
                        // Built with the TCMP header and the TXXX key argument. Its content is the
                        // byte value of ReleaseTypes.Compilation written as text.
                        txxxFrame = new Id3V2TXXXWXXXFrame(id3V2FrameHeader, Id3V2Keys.TXXX) { Description = "ReleaseType", Content = ((byte)ReleaseTypes.Compilation).ToString() };
                        _frameList.Add(txxxFrame);
                    }
                }
            }
            else if (id3V2FrameHeader.Key == "TYER")
            {
                if (_frameList.FirstOrDefault(k => k.Key == "TDRC") == null)
                {
                    var textFrame = new Id3V2TextFrame(id3V2FrameHeader, "TDRC");
                    textFrame.LoadFromStream(reader.BaseStream, false);

                    _frameList.Add(textFrame);
                }
                else
                {
                    reader.BaseStream.Position += id3V2FrameHeader.Size;
                }
            }
            else if (id3V2FrameHeader.Key == "TORY")
            {
                if (_frameList.FirstOrDefault(k => k.Key == "TDOR") == null)
                {
                    var textFrame = new Id3V2TextFrame(id3V2FrameHeader, "TDOR");
                    textFrame.LoadFromStream(reader.BaseStream, false);

                    _frameList.Add(textFrame);
                }
                else
                {
                    reader.BaseStream.Position += id3V2FrameHeader.Size;
                }
            }
            else if (id3V2FrameHeader.Key == "IPLS")
            {
                if (_frameList.FirstOrDefault(k => k.Key == "TIPL") == null)
                {
                    var textFrame = new Id3V2TextFrame(id3V2FrameHeader, "TIPL");
                    textFrame.LoadFromStream(reader.BaseStream, false);
                    _frameList.Add(textFrame);
                }
                else
                {
                    reader.BaseStream.Position += id3V2FrameHeader.Size;
                }
            }
            else
            {
                // A size outside 0 to 131072 is not trusted. Stepping back nine bytes makes the
                // next header read start one byte after this header began.
                if (id3V2FrameHeader.Size > 131072 || id3V2FrameHeader.Size < 0)
                {
                    reader.BaseStream.Position -= 9;
                    return;
                }

                var undefinedFrame = new Id3V2UndefinedFrame(id3V2FrameHeader, "");
                undefinedFrame.LoadFromStream(reader.BaseStream, false);

                _frameList.Add(undefinedFrame);
            }
        }

        /// <summary>
        /// Upper-cases the key only for the lookup, so "tst" gives "TSOT". Keys not in the table
        /// come back unchanged, in their original case. The "TCON" entry maps to itself.
        /// </summary>
        private string TransformID3v22Key(string key)
        {
            Dictionary<string, string> changes =
                new Dictionary<string, string>
                {
                    { "TCON", "TCON" },
                    { "TST", "TSOT" },
                    { "TSA", "TSOA" },
                    { "TSP", "TSOP" },
                    { "TS2", "TSO2" },
                };

            if (changes.ContainsKey(key.ToUpperInvariant()))
                return changes[key.ToUpperInvariant()];

            return key;
        }

        /// <summary>
        /// Does not parse the stream; it reopens _activeFilename with TagLib, so it needs a real
        /// file path. Only text frames with a non-empty first value and comment frames with
        /// non-empty text are copied; all other frame types are dropped. The stream is then moved
        /// past the tag and the v2.2 flag, size and existence are set. If TagLib finds no ID3v2
        /// tag, it returns early with an empty list and those flags untouched.
        /// </summary>
        private void InternalDecodeId3V22(Stream stream)
        {
            _frameList.Clear();

            var file = TagLib.File.Create(_activeFilename);

            if (!(file.GetTag(TagTypes.Id3v2) is Tag tag))
                return;

            foreach (var frame in tag.GetFrames())
            {
                if (frame is TextInformationFrame textFrame)
                {
                    // The key comes from TagLib's frame ID bytes, then passes through
                    // TransformID3v22Key.
                    var key = Encoding.ASCII.GetString(textFrame.FrameId.Data);
                    // Only the first value of a multi-value text frame is kept.
                    var content = textFrame.Text.FirstOrDefault<string>();
                    if (string.IsNullOrEmpty(content))
                        continue;

                    var tf = new Id3V2TextFrame
                    {
                        Key = TransformID3v22Key(key),
                        Content = content,
                    };

                    _frameList.Add(tf);
                }
                else if (frame is CommentsFrame commFrame)
                {
                    var key = Encoding.ASCII.GetString(commFrame.FrameId.Data);
                    var desc = commFrame.Description;
                    var content = commFrame.Text;
                    if (string.IsNullOrEmpty(content))
                        continue;

                    var comm = new Id3V2COMMFrame
                    {
                        Key = Id3V2Keys.COMM,
                        Description = desc,
                        Content = content,
                    };

                    _frameList.Add(comm);
                }
            }

            // Counted from the stream start: TagSize plus the 10-byte header. For example, TagSize
            // 500 puts the stream at 510.
            stream.Position = _id3V2InternalHeader.TagSize + 10;

            _isId3V22 = true;
            _id3V22Size = _id3V2InternalHeader.TagSize + 10;
            _exists = true;
        }

        #region ITag Members

        public long OffsetInStream => _offsetInStream;

        public bool Exists => _exists;

        public string Name => "ID3v2";

        /// <summary>
        /// Major and minor version joined by a dot, for example "3.0". Both are 0 until a header
        /// has been read.
        /// </summary>
        public string Version => string.Format("{0}.{1}", _majorVersion, _minorVersion);

        /// <summary>
        /// Reports _id3V22Size for a tag read through TagLib. Otherwise it reports the header's
        /// SizeOnDisc when the tag exists, and 0 when it does not.
        /// </summary>
        public long Size
        {
            get
            {
                if (_isId3V22)
                    return _id3V22Size;
                if (_exists)
                    return _id3V2InternalHeader.SizeOnDisc;
                return 0;
            }
        }

        /// <summary>
        /// A missing frame still yields an IMDate, populated from an empty string.
        /// </summary>
        private IMDate GetDate(string key)
        {
            string dateTag = GetTextFrameContent(key);

            var dt = new IMDate();
            dt.Populate(dateTag);
            return dt;
        }

        /// <summary>
        /// A missing frame gives Current and Total of -1, which CurrentTrack, TotalTracks,
        /// CurrentCd and TotalCds pass on unchanged. A present frame is parsed by
        /// IMTrackNumber.Populate.
        /// </summary>
        private IMTrackNumber GetTrackNumber(string key)
        {
            var dt = new IMTrackNumber();

            var t = _frameList.FirstOrDefault(k => k.Key == key);
            if (t != null)
            {
                var tf = (Id3V2TextFrame)t;
                dt.Populate(tf.Content);
            }
            else
            {
                dt.Current = -1;
                dt.Total = -1;
            }

            return dt;
        }

        /// <summary>
        /// Returns the first frame with the key, read as a text frame, or an empty string when none
        /// exists.
        /// </summary>
        private string GetTextFrameContent(string key)
        {
            var t = _frameList.FirstOrDefault(k => k.Key == key);
            if (t != null)
            {
                var tf = (Id3V2TextFrame)t;
                return tf.Content;
            }
            return string.Empty;
        }

        private string GetCommFrameContent(string key)
        {
            var frame = FindCommFrame(key);
            if (frame != null)
                return frame.Content;
            return string.Empty;
        }

        /// <summary>
        /// Reads the URL of the first frame with the key, or an empty string when none exists.
        /// </summary>
        private string GetWebFrameContent(string key)
        {
            var t = _frameList.FirstOrDefault(k => k.Key == key);
            if (t != null)
            {
                var tf = (Id3V2WebFrame)t;
                return tf.URL;
            }
            return string.Empty;
        }

        private string GetTxxxFrameContent(string description)
        {
            var frame = FindTxxxFrame(description);
            if (frame != null)
                return frame.Content;

            return string.Empty;
        }

        // Getters
        public string Artist => GetTextFrameContent(Id3V2Keys.TPE1);

        public string Title => GetTextFrameContent(Id3V2Keys.TIT2);

        public string Album => GetTextFrameContent(Id3V2Keys.TALB);

        /// <summary>
        /// Reads the TXXX described "Comment" in any case, not a COMM frame. COMM frames are
        /// reached through CommFrames and FirstMultipleComment.
        /// </summary>
        public string Comment => GetTxxxFrameContent("Comment");

        /// <summary>
        /// TCON text goes through TranslateGenre only when it is non-empty.
        /// </summary>
        public string Genre
        {
            get
            {
                var genreString = GetTextFrameContent(Id3V2Keys.TCON);
                return string.IsNullOrEmpty(genreString) ? string.Empty : Id3V2Helpers.TranslateGenre(genreString);
            }
        }

        public string ISRC => GetTextFrameContent(Id3V2Keys.TSRC);

        /// <summary>
        /// The first USLT frame wins. The "LYRICS" TXXX fallback is only read, because SetLyrics
        /// always writes USLT.
        /// </summary>
        public string Lyrics
        {
            get
            {
                var uslt = _frameList.FirstOrDefault(k => k.Key == Id3V2Keys.USLT);
                if (uslt != null)
                    return ((Id3V2USLTFrame)uslt).Content;
                else
                {
                    var txxx = FindTxxxFrame("LYRICS");
                    return (txxx != null) ? txxx.Content : string.Empty;  // getter only
                }
            }
        }

        public string Subtitle => GetTextFrameContent(Id3V2Keys.TIT3);

        /// <summary>
        /// Checks the TXXX frames "AlbumArtist", then "Album Artist", then "#Helium2 AlbumArtist",
        /// taking each only when it is non-empty. TPE2 comes last, and only when
        /// ReadAlbumArtistFromTPE2 is set. For example, TPE2 "Various" with none of the TXXX frames
        /// returns an empty string unless that setting is on.
        /// </summary>
        public string AlbumArtist
        {
            get
            {
                string tpe2 = GetTextFrameContent(Id3V2Keys.TPE2);

                // WAY down below the Helium TXXX
                var txxxFrame = FindTxxxFrame("AlbumArtist");
                if ((txxxFrame != null) && (!string.IsNullOrEmpty(txxxFrame.Content)))
                    return txxxFrame.Content;

                txxxFrame = FindTxxxFrame("Album Artist");
                if ((txxxFrame != null) && (!string.IsNullOrEmpty(txxxFrame.Content)))
                    return txxxFrame.Content;

                txxxFrame = FindTxxxFrame("#Helium2 AlbumArtist");
                if (txxxFrame != null && (!string.IsNullOrEmpty(txxxFrame.Content)))
                    return txxxFrame.Content;

                if (_iimTagSettings.ReadAlbumArtistFromTPE2)
                    return tpe2;

                return string.Empty;
            }
        }

        public string Remix => GetTextFrameContent(Id3V2Keys.TPE4);

        public string ArtistSortOrder => GetTextFrameContent(Id3V2Keys.TSOP);

        public string AlbumSortOrder => GetTextFrameContent(Id3V2Keys.TSOA);

        public string TitleSortOrder => GetTextFrameContent(Id3V2Keys.TSOT);

        /// <summary>
        /// Reads TPE2 directly. This is the same frame AlbumArtist may fall back to and that
        /// SetAlbumArtist leaves untouched.
        /// </summary>
        public string BandOrchestra => GetTextFrameContent(Id3V2Keys.TPE2);
        public string Biography
        {
            get
            {
                var frame = FindCommFrame("MusicMatch_Bio");
                return frame?.Content ?? string.Empty;
            }
        }

        public string Bpm => GetTextFrameContent(Id3V2Keys.TBPM);

        public string Composer => GetTextFrameContent(Id3V2Keys.TCOM);

        public string Conductor => GetTextFrameContent(Id3V2Keys.TPE3);

        public string Copyright => GetTextFrameContent(Id3V2Keys.TCOP);

        public string EncodedBy => GetTextFrameContent(Id3V2Keys.TENC);

        public string Lyricist => GetTextFrameContent(Id3V2Keys.TEXT);

        /// <summary>
        /// Falls back to the "MusicMatch_Mood" comment only when TMOO is missing or empty. Every
        /// save empties that comment.
        /// </summary>
        public string Mood
        {
            get
            {
                var frame = GetTextFrameContent(Id3V2Keys.TMOO);
                if (string.IsNullOrEmpty(frame))
                {
                    var commframe = FindCommFrame("MusicMatch_Mood");
                    return commframe?.Content ?? string.Empty;
                }
                return frame;
            }
        }

        public string OriginalFilename => GetTextFrameContent(Id3V2Keys.TOFN);

        /// <summary>
        /// A TXXX "PREFERENCE" in any case wins even when it is empty. Only without one is the
        /// "MusicMatch_Preference" comment consulted.
        /// </summary>
        public string Preference
        {
            get
            {
                // to support lower case custom fields
                var frame = FindTxxxFrame("PREFERENCE");
                if (frame != null)
                    return frame.Content;

                // then see if we have the extended mmjb tag
                var commFrame = FindCommFrame("MusicMatch_Preference");
                return commFrame != null ? commFrame.Content : string.Empty;
            }
        }

        public string Publisher => GetTextFrameContent(Id3V2Keys.TPUB);

        /// <summary>
        /// Same lookup pattern as Preference: the TXXX in any case first, even when empty, then the
        /// exact-match COMM frame.
        /// </summary>
        public string Situation
        {
            get
            {
                // to support lower case custom fields
                var frame = FindTxxxFrame("SITUATION");
                if (frame != null)
                    return frame.Content;

                // then see if we have the extended mmjb tag
                var commFrame = FindCommFrame("MusicMatch_Situation");
                return commFrame != null ? commFrame.Content : string.Empty;
            }
        }

        public string Studio => GetTextFrameContent(Id3V2Keys.TSTU);

        /// <summary>
        /// Same lookup pattern as Preference, using "TEMPO" and "MusicMatch_Tempo".
        /// </summary>
        public string Tempo
        {
            get
            {
                // to support lower case custom fields
                var frame = FindTxxxFrame("TEMPO");
                if (frame != null)
                    return frame.Content;

                // then see if we have the extended mmjb tag
                var commFrame = FindCommFrame("MusicMatch_Tempo");
                return commFrame != null ? commFrame.Content : string.Empty;
            }
        }

        public string OriginalTitle => GetTextFrameContent(Id3V2Keys.TOAL);

        public string OriginalArtist => GetTextFrameContent(Id3V2Keys.TOPE);

        public string ArtistUrl => GetWebFrameContent(Id3V2Keys.WOAR);

        public string AudioFileUrl => GetWebFrameContent(Id3V2Keys.WOAF);

        public string OriginalLyricist => GetTextFrameContent(Id3V2Keys.TOLY);

        public string Language => GetTextFrameContent(Id3V2Keys.TLAN);

        /// <summary>
        /// Reads "PartOfSeries" first and "#Helium2 PartOfSeries" second. Saving empties the second
        /// one, so after a save only the first carries a value.
        /// </summary>
        public string PartOfSeries
        {
            get
            {
                // to support lower case custom fields
                var frame = FindTxxxFrame("PartOfSeries");
                if (frame != null)
                    return frame.Content;

                frame = FindTxxxFrame("#Helium2 PartOfSeries");
                return frame != null ? frame.Content : string.Empty;  // getter only
            }
        }

        /// <summary>
        /// Reads the TXXX that SetSubtracks writes or removes.
        /// </summary>
        public string Subtracks
        {
            get
            {
                // temp backwards compatibility
                var txxxFrame = FindTxxxFrame("#Helium2 MixTag");
                return txxxFrame != null ? txxxFrame.Content : string.Empty;
            }
        }

        /// <summary>
        /// Parses TRCK again on every read. With no TRCK frame it returns -1.
        /// </summary>
        public int CurrentTrack
        {
            get
            {
                return GetTrackNumber(Id3V2Keys.TRCK).Current;
            }
        }

        public int TotalTracks
        {
            get
            {
                return GetTrackNumber(Id3V2Keys.TRCK).Total;
            }
        }

        public int CurrentCd
        {
            get
            {
                return GetTrackNumber(Id3V2Keys.TPOS).Current;
            }
        }

        public int TotalCds
        {
            get { return GetTrackNumber(Id3V2Keys.TPOS).Total; }
        }

        /// <summary>
        /// Casts every POPM-keyed frame to Id3V2POPMFrame, in list order. Rating and SetRating both
        /// work on this list.
        /// </summary>
        private List<Id3V2POPMFrame> RatingList()
        {
            var popmList = _frameList.Where(k => k.Key == Id3V2Keys.POPM);

            return popmList.Select(frame => (Id3V2POPMFrame)frame).ToList();
        }

        /// <summary>
        /// Picking one value from several users' POPM frames is left to the settings object.
        /// </summary>
        public int Rating => _iimTagSettings.GetRatingFromList(RatingList());

        /// <summary>
        /// Same frames as RatingList, exposed through the interface type.
        /// </summary>
        public IEnumerable<IId3V2POPMFrame> Ratings
        {
            get
            {
                var popmList = new List<Id3V2POPMFrame>();

                foreach (var frame in _frameList)
                {
                    if (frame.Key == Id3V2Keys.POPM)
                        popmList.Add((Id3V2POPMFrame)frame);
                }

                return popmList;
            }
        }

        /// <summary>
        /// Reads "Obscure", and only if that is missing or empty, "#Helium Obscure". Text that does
        /// not parse gives 0, so "3" gives 3 and "x" gives 0.
        /// </summary>
        public int Obscure
        {
            get
            {
                var obscure = "";

                var txxxObscure = FindTxxxFrame("Obscure");
                if (txxxObscure != null)
                    obscure = txxxObscure.Content;

                if (obscure == string.Empty)
                {
                    txxxObscure = FindTxxxFrame("#Helium Obscure");
                    if (txxxObscure != null)
                        obscure = txxxObscure.Content;
                }

                if (obscure != string.Empty)
                {
                    if (int.TryParse(obscure, out int parsedValue))
                        return parsedValue;
                    return 0;
                }

                return 0;
            }
        }

        /// <summary>
        /// Tries three TXXX descriptions in turn and takes the first that has content; that text is
        /// then parsed as an integer and narrowed to a byte. Only when parsing fails does a TCMP of
        /// "1" mean Compilation. For example, "ReleaseType" holding the word "Compilation" fails to
        /// parse, so without TCMP the result is Undefined.
        /// </summary>
        public ReleaseTypes ReleaseType
        {
            get
            {
                var txxx = GetTxxxFrameContent("ReleaseType");
                if (String.IsNullOrEmpty(txxx))
                    txxx = GetTxxxFrameContent("#Helium2 ReleaseType");
                if (String.IsNullOrEmpty(txxx))
                    txxx = GetTxxxFrameContent("H2_RELEASE_TYPE");

                if (int.TryParse(txxx, out int rte))
                    return (ReleaseTypes)(byte)rte;

                // check for iTunes compilation flag
                var itunesTcmpFrame = FindFrame(Id3V2Keys.TCMP);
                if (itunesTcmpFrame != null)
                {
                    var textFrame = itunesTcmpFrame as Id3V2TextFrame;
                    if (textFrame != null && (textFrame.Content == "1"))
                        return ReleaseTypes.Compilation;
                }

                return ReleaseTypes.Undefined;
            }
        }

        /// <summary>
        /// Maps the "Songs-DB_Preference" comment through MapQuality. Returns NotSet when that
        /// comment is missing.
        /// </summary>
        public TrackQuality Quality
        {
            get
            {
                var frame = FindCommFrame("Songs-DB_Preference");
                return frame != null ? Id3V2Helpers.MapQuality(frame.Content) : TrackQuality.NotSet;
            }
        }

        public string AlbumSubtitle =>
            GetTextFrameContent(Id3V2Keys.TSST);

        /// <summary>
        /// TMED text is passed through MapMedia, including when it is empty.
        /// </summary>
        public string Media => Id3V2Helpers.MapMedia(GetTextFrameContent(Id3V2Keys.TMED));

        public string SoftwareSettings => GetTextFrameContent(Id3V2Keys.TSSE);

        /// <summary>
        /// The TXXX wins when it is non-empty; otherwise TSO2 is read. The setter writes only the
        /// TXXX, and ConvertReleaseTypeToITunes copies it into TSO2 on save.
        /// </summary>
        public string AlbumArtistSortOrder
        {
            get
            {
                var frame = GetTxxxFrameContent("#Helium Album Artist Sort Order");
                return string.IsNullOrEmpty(frame) ? GetTextFrameContent(Id3V2Keys.TSO2) : frame; // getter only
            }
        }

        /// <summary>
        /// Lookup order: TXXX f1, then a COMM with the custom description, then a TXXX with it,
        /// then TXXX f2; the first non-empty value wins. For example, an empty "#Helium Custom
        /// Field 1" with a mapped name "Mood2" whose COMM holds "calm" returns "calm" before
        /// "Songs-DB_Custom1" is read.
        /// </summary>
        private string InternalGetCustomField(string custom, string f1, string f2)
        {
            var s = GetTxxxFrameContent(f1);
            if (!string.IsNullOrEmpty(s))
                return s;

            if (!string.IsNullOrEmpty(custom))
            {
                s = GetCommFrameContent(custom);
                if (string.IsNullOrEmpty(s))
                    s = GetTxxxFrameContent(custom);
            }
            if (string.IsNullOrEmpty(s))
                s = GetTxxxFrameContent(f2);

            return s;
        }
        
        /// <summary>
        /// Fields 1 to 10 differ only in the map entry and the fixed descriptions. Without a
        /// mapper, the custom-name step is skipped.
        /// </summary>
        public string CustomTagField1
        {
            get
            {
                if (_customFieldMapper != null)
                    return InternalGetCustomField(_customFieldMapper.CustomFieldMap1, "#Helium Custom Field 1", "Songs-DB_Custom1");
                return InternalGetCustomField(string.Empty, "#Helium Custom Field 1", "Songs-DB_Custom1");
            }
        }

        public string CustomTagField2
        {
            get
            {
                if (_customFieldMapper != null)
                    return InternalGetCustomField(_customFieldMapper.CustomFieldMap2, "#Helium Custom Field 2", "Songs-DB_Custom2");
                return InternalGetCustomField(string.Empty, "#Helium Custom Field 2", "Songs-DB_Custom2");
            }
        }

        public string CustomTagField3
        {
            get
            {
                if (_customFieldMapper != null)
                    return InternalGetCustomField(_customFieldMapper.CustomFieldMap3, "#Helium Custom Field 3", "Songs-DB_Custom3");
                return InternalGetCustomField(string.Empty, "#Helium Custom Field 3", "Songs-DB_Custom3");
            }
        }

        public string CustomTagField4
        {
            get
            {
                if (_customFieldMapper != null)
                    return InternalGetCustomField(_customFieldMapper.CustomFieldMap4, "#Helium Custom Field 4", "Songs-DB_Custom4");
                return InternalGetCustomField(string.Empty, "#Helium Custom Field 4", "Songs-DB_Custom4");
            }
        }

        public string CustomTagField5
        {
            get
            {
                if (_customFieldMapper != null)
                    return InternalGetCustomField(_customFieldMapper.CustomFieldMap5, "#Helium Custom Field 5", "Songs-DB_Custom5");
                return InternalGetCustomField(string.Empty, "#Helium Custom Field 5", "Songs-DB_Custom5");
            }
        }

        public string CustomTagField6
        {
            get
            {
                if (_customFieldMapper != null)
                    return InternalGetCustomField(_customFieldMapper.CustomFieldMap6, "#Helium Custom Field 6", "Songs-DB_Custom6");
                return InternalGetCustomField(string.Empty, "#Helium Custom Field 6", "Songs-DB_Custom6");
            }
        }

        public string CustomTagField7
        {
            get
            {
                if (_customFieldMapper != null)
                    return InternalGetCustomField(_customFieldMapper.CustomFieldMap7, "#Helium Custom Field 7", "Songs-DB_Custom7");
                return InternalGetCustomField(string.Empty, "#Helium Custom Field 7", "Songs-DB_Custom7");
            }
        }

        public string CustomTagField8
        {
            get
            {
                if (_customFieldMapper != null)
                    return InternalGetCustomField(_customFieldMapper.CustomFieldMap8, "#Helium Custom Field 8", "Songs-DB_Custom8");
                return InternalGetCustomField(string.Empty, "#Helium Custom Field 8", "Songs-DB_Custom8");
            }
        }

        public string CustomTagField9
        {
            get
            {
                if (_customFieldMapper != null)
                    return InternalGetCustomField(_customFieldMapper.CustomFieldMap9, "#Helium Custom Field 9", "Songs-DB_Custom9");
                return InternalGetCustomField(string.Empty, "#Helium Custom Field 9", "Songs-DB_Custom9");
            }
        }

        public string CustomTagField10
        {
            get
            {
                if (_customFieldMapper != null)
                    return InternalGetCustomField(_customFieldMapper.CustomFieldMap10, "#Helium Custom Field 10", "Songs-DB_Custom10");
                return InternalGetCustomField(string.Empty, "#Helium Custom Field 10", "Songs-DB_Custom10");
            }
        }

        public string InitialKey => GetTextFrameContent(Id3V2Keys.TKEY);

        public string Albumversion => GetTxxxFrameContent("AlbumVersion");

        public string ContentGroupDescription => GetTextFrameContent(Id3V2Keys.TIT1);

        public string CommercialUrl => GetWebFrameContent(Id3V2Keys.WCOM);

        public string RadioStationUrl => GetWebFrameContent(Id3V2Keys.WORS);

        public string PublisherUrl => GetWebFrameContent(Id3V2Keys.WPUB);

        /// <summary>
        /// Zero separators become CRLF, so "Mix\0Name" reads as "Mix\r\nName". SetInvolvedPeoples
        /// performs the reverse.
        /// </summary>
        public string InvolvedPeoples => GetTextFrameContent(Id3V2Keys.TIPL).Replace("\0", "\r\n");

        /// <summary>
        /// Same CRLF conversion as InvolvedPeoples, applied to TMCL.
        /// </summary>
        public string MusicianCreditsList => GetTextFrameContent(Id3V2Keys.TMCL).Replace("\0", "\r\n");

        public string Owner => GetTextFrameContent(Id3V2Keys.TOWN);

        public string ProducedNotice => GetTextFrameContent(Id3V2Keys.TPRO);

        /// <summary>
        /// Reads the COMM frame described exactly "Catalog Number".
        /// </summary>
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
        /// Casts each APIC-keyed frame to Id3V2APICFrame and maps it to a new IMPictureFrame.
        /// Changing the result does not change the tag.
        /// </summary>
        public List<IMPictureFrame> Pictures
        {
            get
            {
                var frames = new List<IMPictureFrame>();

                var pics = _frameList.Where(k => k.Key == Id3V2Keys.APIC);

                foreach (var frame in pics.Select(id3V2BaseTagFrame => ((Id3V2APICFrame)id3V2BaseTagFrame).MapToImPictureFrame()))
                    frames.Add(frame);

                return frames;
            }
        }

        public IMDate OriginalRecordingDate => GetDate(Id3V2Keys.TDOR);

        /// <summary>
        /// Reads TDRC first and falls back to TYER when TDRC is empty or missing. This keeps the
        /// date readable after ConvertFramesToId3V23 has renamed TDRC to TYER.
        /// </summary>
        public IMDate RecordingDate
        {
            get
            {
                var tdrc = GetTextFrameContent(Id3V2Keys.TDRC);
                if (string.IsNullOrEmpty(tdrc))
                    tdrc = GetTextFrameContent(Id3V2Keys.TYER);

                var dt = new IMDate();
                dt.Populate(tdrc);

                return dt;
            }
        }

        public IMDate TaggingTime => GetDate(Id3V2Keys.TDTG);

        /// <summary>
        /// TDRL is used when its year is positive. Otherwise a TXXX "release date" in any case is
        /// used only if it parses to a positive year; failing that, the TDRL result is returned
        /// anyway.
        /// </summary>
        public IMDate ReleaseDate
        {
            get
            {
                var dt = GetDate(Id3V2Keys.TDRL);
                if (dt.Year <= 0)
                {
                    var txxxFrame = FindTxxxFrame("release date");
                    if (txxxFrame != null)
                    {
                        var dt2 = new IMDate();
                        dt2.Populate(txxxFrame.Content);
                        if (dt2.Year > 0)  // we have any mp3tag or the old id3v23 way
                            return dt2;
                    }
                }
                return dt;
            }
        }

        /// <summary>
        /// Updates the first frame with the key, or appends a new text frame at the end. Empty
        /// content does not remove the frame; it leaves an empty frame in the list.
        /// </summary>
        private void SetTextContent(string key, string content)
        {
            var t = _frameList.FirstOrDefault(k => k.Key == key);
            if (t != null)
            {
                var textFrame = (Id3V2TextFrame)t;
                textFrame.Content = content;
            }
            else
            {
                var textFrame = new Id3V2TextFrame(key) { Content = content };
                _frameList.Add(textFrame);
            }
        }

        /// <summary>
        /// Same pattern as SetTextContent, but it sets the URL of a web frame.
        /// </summary>
        private void SetWebContent(string key, string content)
        {
            var t = _frameList.FirstOrDefault(k => k.Key == key);
            if (t != null)
            {
                var textFrame = (Id3V2WebFrame)t;
                textFrame.URL = content;
            }
            else
            {
                var textFrame = new Id3V2WebFrame(key) { URL = content };
                _frameList.Add(textFrame);
            }
        }

        /// <summary>
        /// The lookup is case-insensitive, so writing "PREFERENCE" overwrites an existing
        /// "Preference" frame, which keeps its original description.
        /// </summary>
        private void SetTxxxContent(string key, string content)
        {
            var frame = FindTxxxFrame(key);

            if (frame != null)
            {
                frame.Content = content;
            }
            else
            {
                frame = new Id3V2TXXXWXXXFrame(Id3V2Keys.TXXX) { Description = key, Content = content };
                _frameList.Add(frame);
            }
        }

        /// <summary>
        /// Matches the description exactly. A new frame is appended without a language being set.
        /// </summary>
        private void SetCommContent(string key, string content)
        {
            var frame = FindCommFrame(key);

            if (frame != null)
            {
                frame.Content = content;
            }
            else
            {
                frame = new Id3V2COMMFrame(Id3V2Keys.COMM) { Description = key, Content = content };
                _frameList.Add(frame);
            }
        }

        // Setters
        public void SetArtist(string artist)
        {
            SetTextContent(Id3V2Keys.TPE1, artist);
        }

        public void SetTitle(string title)
        {
            SetTextContent(Id3V2Keys.TIT2, title);
        }

        public void SetAlbum(string album)
        {
            SetTextContent(Id3V2Keys.TALB, album);
        }

        public void SetComment(string comment)
        {
            // Writes the TXXX that the Comment getter reads; COMM frames are not touched.
            SetTxxxContent("Comment", comment);
        }

        public void SetGenre(string genre)
        {
            SetTextContent(Id3V2Keys.TCON, genre);
        }

        public void SetISRC(string isrc)
        {
            SetTextContent(Id3V2Keys.TSRC, isrc);
        }

        /// <summary>
        /// Removes every USLT frame and always appends one new frame, even for null or empty
        /// lyrics. Lyrics stored under other languages or descriptions are removed too.
        /// </summary>
        public void SetLyrics(string lyrics)
        {
            // remove all
            _frameList.RemoveAll(k => k.Key == Id3V2Keys.USLT);

            var frame = new Id3V2USLTFrame(Id3V2Keys.USLT) { Content = lyrics };
            _frameList.Add(frame);
        }

        public void SetSubtitle(string subtitle)
        {
            SetTextContent(Id3V2Keys.TIT3, subtitle);
        }

        /// <summary>
        /// Writes the "AlbumArtist" TXXX, creating it if it is missing, and updates "Album Artist"
        /// only when it already exists. TPE2 is not touched; HandleAlbumArtistFrames or
        /// AdjustAlbumArtistForCompatibleMode handle it.
        /// </summary>
        public void SetAlbumArtist(string albumArtist)
        {
            SetTxxxContent("AlbumArtist", albumArtist);

            var txxxFrame = FindTxxxFrame("Album Artist");
            if (txxxFrame != null)
                txxxFrame.Content = albumArtist;
        }

        public void SetRemix(string remix)
        {
            SetTextContent(Id3V2Keys.TPE4, remix);
        }

        public void SetArtistSortOrder(string artistSortOrder)
        {
            SetTextContent(Id3V2Keys.TSOP, artistSortOrder);
        }

        public void SetAlbumSortOrder(string albumSortOrder)
        {
            SetTextContent(Id3V2Keys.TSOA, albumSortOrder);
        }

        public void SetTitleSortOrder(string titleSortOrder)
        {
            SetTextContent(Id3V2Keys.TSOT, titleSortOrder);
        }

        public void SetBandOrchestra(string bandOrchestra)
        {
            SetTextContent(Id3V2Keys.TPE2, bandOrchestra);
        }

        public void SetBiography(string biography)
        {
            SetCommContent("MusicMatch_Bio", biography);
        }

        /// <summary>
        /// With SaveBpmAsInt, text that parses as a float under the current culture is truncated,
        /// so "120.7" under a culture using "." gives "120"; text that does not parse is stored as
        /// is. Otherwise the culture's decimal separator is replaced by ".", so "98,5" under a
        /// comma culture gives "98.5".
        /// </summary>
        public void SetBpm(string bpm)
        {
            if (_iimTagSettings.SaveBpmAsInt)
            {
                if (float.TryParse(bpm, out float resultFloat))
                {
                    bpm = ((int)Math.Truncate(resultFloat)).ToString();
                }
            }
            else
            {
                bpm = bpm.Replace(System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator, ".");
            }

            SetTextContent(Id3V2Keys.TBPM, bpm);
        }

        public void SetComposer(string composer)
        {
            SetTextContent(Id3V2Keys.TCOM, composer);
        }

        public void SetConductor(string conductor)
        {
            SetTextContent(Id3V2Keys.TPE3, conductor);
        }

        public void SetCopyright(string copyright)
        {
            SetTextContent(Id3V2Keys.TCOP, copyright);
        }

        public void SetEncodedBy(string encodedBy)
        {
            SetTextContent(Id3V2Keys.TENC, encodedBy);
        }

        public void SetLyricist(string lyricist)
        {
            SetTextContent(Id3V2Keys.TEXT, lyricist);
        }

        public void SetMood(string mood)
        {
            // ConvertFramesToId3V23 empties TMOO for .mp3 saves, so this value survives only in
            // other files or in v2.4 and compatible modes.
            SetTextContent(Id3V2Keys.TMOO, mood);
        }

        public void SetOriginalFilename(string originalFilename)
        {
            SetTextContent(Id3V2Keys.TOFN, originalFilename);
        }

        public void SetPreference(string preference)
        {
            // Writes the TXXX that the Preference getter checks before the "MusicMatch_Preference"
            // comment.
            SetTxxxContent("PREFERENCE", preference);
        }

        public void SetPublisher(string publisher)
        {
            SetTextContent(Id3V2Keys.TPUB, publisher);
        }

        public void SetSituation(string situation)
        {
            SetTxxxContent("SITUATION", situation);
        }

        public void SetStudio(string studio)
        {
            SetTextContent(Id3V2Keys.TSTU, studio);
        }

        public void SetTempo(string tempo)
        {
            SetTxxxContent("TEMPO", tempo);
        }

        public void SetOriginalTitle(string originalTitle)
        {
            SetTextContent(Id3V2Keys.TOAL, originalTitle);
        }

        public void SetOriginalArtist(string originalArtist)
        {
            SetTextContent(Id3V2Keys.TOPE, originalArtist);
        }

        public void SetArtistUrl(string artistUrl)
        {
            SetWebContent(Id3V2Keys.WOAR, artistUrl);
        }

        public void SetAudioFileUrl(string audioFileUrl)
        {
            SetWebContent(Id3V2Keys.WOAF, audioFileUrl);
        }

        public void SetOriginalLyricist(string originalLyricist)
        {
            SetTextContent(Id3V2Keys.TOLY, originalLyricist);
        }

        public void SetLanguage(string language)
        {
            SetTextContent(Id3V2Keys.TLAN, language);
        }

        public void SetPartOfSeries(string partOfSeries)
        {
            SetTxxxContent("PartOfSeries", partOfSeries);
        }

        /// <summary>
        /// Null or empty input removes the first "#Helium2 MixTag" frame; anything else creates or
        /// updates it.
        /// </summary>
        public void SetSubtracks(string subtracks)
        {
            // temp backwards compatibility
            if (string.IsNullOrEmpty(subtracks))
            {
                var txxxFrame = FindTxxxFrame("#Helium2 MixTag");
                if (txxxFrame != null)
                    _frameList.Remove(txxxFrame);
            }
            else
            {
                SetTxxxContent("#Helium2 MixTag", subtracks);
            }
        }

        public void SetTrack(IMTrackNumber track)
        {
            // The text comes from IMTrackNumber.ContentAsString, formatted according to the
            // settings.
            SetTextContent(Id3V2Keys.TRCK, track.ContentAsString(_iimTagSettings));
        }

        public void SetCD(IMTrackNumber cd)
        {
            SetTextContent(Id3V2Keys.TPOS, cd.ContentAsString(_iimTagSettings));
        }

        /// <summary>
        /// Removes only the first "#Helium Rating" TXXX found by a case-insensitive match.
        /// </summary>
        private void DeleteHeliumTxxxRating()
        {
            var txxxRating = FindTxxxFrame("#Helium Rating");
            if (txxxRating != null)
                _frameList.Remove(txxxRating);
        }

        /// <summary>
        /// Writes the rating into one POPM frame chosen by user. The candidates, in order: a forced
        /// user id; the default user, found by the e-mail "Default" and then by the default user's
        /// mappings; or the active user name. If none matches, the first POPM frame is used, and
        /// with no POPM frame at all a new one is created. Negative ratings become 0; other values
        /// are cast to byte.
        /// </summary>
        public void SetRating(int rating)
        {
            var frames = RatingList();
            Id3V2POPMFrame saveFrame;

            // no POPM frames yet: create one for the active user
            if (frames.Count == 0)
            {
                // The e-mail is chosen as follows. A forced user id is looked up in UserManager,
                // falling back to "Default" when there is no UserManager. The default user and
                // missing settings also use "Default".
                var popm = new Id3V2POPMFrame("POPM");

                if (_iimTagSettings != null)
                {
                    if (_iimTagSettings.ForceRatingUserId != -1)
                    {
                        if (_iimTagSettings.UserManager != null)
                            popm.EMail = _iimTagSettings.UserManager.GetUserById(_iimTagSettings.ForceRatingUserId).UserName;
                        else
                            popm.EMail = "Default";
                    } 
                    else if (_iimTagSettings.IsDefaultUser)
                    { 
                        popm.EMail = "Default";
                    }
                    else
                        popm.EMail = _iimTagSettings.ActiveUserName;
                }
                else
                    popm.EMail = "Default";

                if (rating < 0)
                    popm.Rating = 0;
                else
                    popm.Rating = (byte)rating;

                _frameList.Add(popm);
            } 
            else
            {
                // there are frames, so look for the frame of the active user
                if (_iimTagSettings != null)
                {
                    if (_iimTagSettings.ForceRatingUserId != -1)
                    {
                        var user = _iimTagSettings.UserManager?.GetUserById(_iimTagSettings.ForceRatingUserId);
                        // With no UserManager, or no user for the forced id, the frame for
                        // "Default" is looked for instead.
                        saveFrame = frames.FirstOrDefault(k => k.EMail == (user != null ? user.UserName : "Default"));
                    }
                    else if (_iimTagSettings.IsDefaultUser) 
                    {
                        saveFrame = frames.FirstOrDefault(k => k.EMail == "Default");
                        if (saveFrame == null && _iimTagSettings.UserManager != null)
                        {
                            foreach (var mapping in _iimTagSettings.UserManager.GetDefaultUser().Mappings)
                            {
                                saveFrame = frames.FirstOrDefault(k => k.EMail == mapping);
                                if (saveFrame != null) break;
                            }
                        }
                    } else
                        saveFrame = frames.FirstOrDefault(k => k.EMail == _iimTagSettings.ActiveUserName);

                    // nothing found, so take just any POPM frame
                    if (saveFrame == null)
                        saveFrame = frames.FirstOrDefault();
                }
                else
                    saveFrame = frames.FirstOrDefault();

                if (saveFrame != null)
                {
                    if (rating < 0)
                        saveFrame.Rating = 0;
                    else
                        saveFrame.Rating = (byte)rating;
                }
                else
                {
                    saveFrame = new Id3V2POPMFrame("POPM");

                    if (_iimTagSettings != null)
                    {
                        if (_iimTagSettings.ForceRatingUserId != -1)
                        {
                            var user = _iimTagSettings.UserManager.GetUserByIndex(_iimTagSettings.UserManager.GetUserIndexByUserID(_iimTagSettings.ForceRatingUserId));
                            saveFrame.EMail = user.UserName;
                        }
                        else
                            saveFrame.EMail = _iimTagSettings.ActiveUserName;
                    }
                    else
                        saveFrame.EMail = "Default";

                    if (rating < 0)
                        saveFrame.Rating = 0;
                    else
                        saveFrame.Rating = (byte)rating;

                    _frameList.Add(saveFrame);
                }
            }

            // Runs on every call, so the older rating TXXX never survives a rating change.
            DeleteHeliumTxxxRating();

            // delete mmjb pref if rating is zero
            if (rating == 0)
            {
                var commFrame = FindCommFrame("MusicMatch_Preference");
                if (commFrame != null)
                {
                    // Upper-casing makes the word check case-insensitive, so "Very Good" matches.
                    // Any other text in the comment is kept.
                    var c = commFrame.Content.ToUpper();
                    var isRating = false;

                    if (c == "EXCELLENT")
                        isRating = true;
                    else if (c == "VERY GOOD")
                        isRating = true;
                    else if (c == "GOOD")
                        isRating = true;
                    else if (c == "FAIR")
                        isRating = true;
                    else if (c == "POOR")
                        isRating = true;
                    else if (c == "BAD TASTE")
                        isRating = true;

                    if (isRating)
                        _frameList.Remove(commFrame);
                }
            }
        }

        /// <summary>
        /// Only the first entry's rating is applied, through the same user-based frame choice. Null
        /// or empty input changes nothing.
        /// </summary>
        public void SetRating(IEnumerable<IId3V2POPMFrame> ratings)
        {
            // don't return error, just skip
            if ((ratings != null) && (ratings.Count() > 0))
                SetRating(ratings.First().Rating);
        }

        public void SetObscure(int obscure)
        {
            // Stored as decimal text. The Obscure getter reads this description first.
            SetTxxxContent("Obscure", obscure.ToString());
        }

        public void SetReleaseType(ReleaseTypes releaseType)
        {
            // Stored as the enum's integer value in text, which the ReleaseType getter reads
            // first. ConvertReleaseTypeToITunes turns it into TCMP on save.
            SetTxxxContent("ReleaseType", ((int)releaseType).ToString());
        }

        public void SetQuality(TrackQuality quality)
        {
            // Writes the COMM frame that the Quality getter maps back through MapQuality.
            SetCommContent("Songs-DB_Preference", quality.RemapQuality());
        }

        public void SetAlbumSubtitle(string albumSubtitle)
        {
            SetTextContent(Id3V2Keys.TSST, albumSubtitle);
        }

        public void SetMedia(string media)
        {
            SetTextContent(Id3V2Keys.TMED, media);
        }

        public void SetSoftwareSettings(string softwareSettings)
        {
            SetTextContent(Id3V2Keys.TSSE, softwareSettings);
        }

        public void SetAlbumArtistSortOrder(string albumArtistSortOrder)
        {
            // Only the TXXX is written here. ConvertReleaseTypeToITunes copies non-empty text into
            // TSO2 on save.
            SetTxxxContent("#Helium Album Artist Sort Order", albumArtistSortOrder);  // we don't want to save iTunes tags here
        }

        /// <summary>
        /// Always writes the fixed "#Helium Custom Field N" TXXX. With a mapper and a custom name,
        /// it also updates an existing COMM with that description and writes or creates a TXXX with
        /// that name. The getter reads the fixed TXXX first, so the value reads back as long as it
        /// is non-empty.
        /// </summary>
        private void InternalSetCustomField(string value, string defaultKey, string customKey)
        {
            SetTxxxContent(defaultKey, value);
            if (_customFieldMapper != null && !string.IsNullOrEmpty(customKey))
            {
                var frame = FindCommFrame(customKey);
                if (frame != null)
                    frame.Content = value;
                SetTxxxContent(customKey, value);
            }
        }

        public void SetCustomTagField1(string customTagField1)
        {
            InternalSetCustomField(customTagField1, "#Helium Custom Field 1",
                _customFieldMapper != null ? _customFieldMapper.CustomFieldMap1 : string.Empty);
        }

        public void SetCustomTagField2(string customTagField2)
        {
            InternalSetCustomField(customTagField2, "#Helium Custom Field 2",
                _customFieldMapper != null ? _customFieldMapper.CustomFieldMap2 : string.Empty);
        }

        public void SetCustomTagField3(string customTagField3)
        {
            InternalSetCustomField(customTagField3, "#Helium Custom Field 3",
                _customFieldMapper != null ? _customFieldMapper.CustomFieldMap3 : string.Empty);
        }

        public void SetCustomTagField4(string customTagField4)
        {
            InternalSetCustomField(customTagField4, "#Helium Custom Field 4",
                _customFieldMapper != null ? _customFieldMapper.CustomFieldMap4 : string.Empty);
        }

        public void SetCustomTagField5(string customTagField5)
        {
            InternalSetCustomField(customTagField5, "#Helium Custom Field 5",
                _customFieldMapper != null ? _customFieldMapper.CustomFieldMap5 : string.Empty);
        }

        public void SetCustomTagField6(string customTagField6)
        {
            InternalSetCustomField(customTagField6, "#Helium Custom Field 6",
                _customFieldMapper != null ? _customFieldMapper.CustomFieldMap6 : string.Empty);
        }

        public void SetCustomTagField7(string customTagField7)
        {
            InternalSetCustomField(customTagField7, "#Helium Custom Field 7",
                _customFieldMapper != null ? _customFieldMapper.CustomFieldMap7 : string.Empty);
        }

        public void SetCustomTagField8(string customTagField8)
        {
            InternalSetCustomField(customTagField8, "#Helium Custom Field 8",
                _customFieldMapper != null ? _customFieldMapper.CustomFieldMap8 : string.Empty);
        }

        public void SetCustomTagField9(string customTagField9)
        {
            InternalSetCustomField(customTagField9, "#Helium Custom Field 9",
                _customFieldMapper != null ? _customFieldMapper.CustomFieldMap9 : string.Empty);
        }

        public void SetCustomTagField10(string customTagField10)
        {
            InternalSetCustomField(customTagField10, "#Helium Custom Field 10",
                _customFieldMapper != null ? _customFieldMapper.CustomFieldMap10 : string.Empty);
        }

        public void SetInitialKey(string initialKey)
        {
            SetTextContent(Id3V2Keys.TKEY, initialKey);
        }

        public void SetAlbumversion(string albumversion)
        {
            SetTxxxContent("AlbumVersion", albumversion);
        }

        public void SetContentGroupDescription(string contentGroupDescription)
        {
            SetTextContent(Id3V2Keys.TIT1, contentGroupDescription);
        }

        public void SetCommercialUrl(string commercialUrl)
        {
            SetWebContent(Id3V2Keys.WCOM, commercialUrl);
        }

        public void SetRadioStationUrl(string radioStationUrl)
        {
            SetWebContent(Id3V2Keys.WORS, radioStationUrl);
        }

        public void SetPublisherUrl(string publisherUrl)
        {
            SetWebContent(Id3V2Keys.WPUB, publisherUrl);
        }

        /// <summary>
        /// A null argument leaves the frame alone. CRLF line breaks are stored as zero separators,
        /// so "A\r\nB" becomes "A\0B".
        /// </summary>
        public void SetInvolvedPeoples(string involvedPeoples)
        {
            if (involvedPeoples == null)
                return;
            SetTextContent(Id3V2Keys.TIPL, involvedPeoples.Replace("\r\n", "\0"));
        }

        /// <summary>
        /// Same null rule and CRLF-to-zero conversion as SetInvolvedPeoples, applied to TMCL.
        /// </summary>
        public void SetMusicianCreditsList(string musicianCreditsList)
        {
            if (musicianCreditsList == null)
                return;
            SetTextContent(Id3V2Keys.TMCL, musicianCreditsList.Replace("\r\n", "\0"));
        }

        public void SetOwner(string owner)
        {
            SetTextContent(Id3V2Keys.TOWN, owner);
        }

        public void SetProducedNotice(string producedNotice)
        {
            SetTextContent(Id3V2Keys.TPRO, producedNotice);
        }

        public void SetCatalogNumber(string catalogNumber)
        {
            SetCommContent("Catalog Number", catalogNumber);
        }

        public void SetMultipleArtists(string multipleArtists)
        {
            SetTxxxContent("#Helium Multiple Artists", multipleArtists);
        }

        public void SetOriginalRecordingDate(IMDate originalRecordingDate)
        {
            // Check to see if the existing date is more precise
            var existingDate = GetTextFrameContent(Id3V2Keys.TDOR);

            if (!string.IsNullOrEmpty(existingDate))
            {
                var dt = new IMDate();
                dt.Populate(existingDate);

                originalRecordingDate.Assign(originalRecordingDate.Year, originalRecordingDate.Month,
                    originalRecordingDate.Day);
            }

            // The formatted date replaces the text of the first TDOR frame, or creates that frame
            // if it is missing.
            SetTextContent(
                Id3V2Keys.TDOR
                , CommonHelpers.GetDateTimeStringForSave(originalRecordingDate)
            );
        }

        public void SetRecordingDate(IMDate recordingDate)
        {
            // Check to see if the existing date is more precise
            var existingDate = GetTextFrameContent(Id3V2Keys.TDRC);

            if (!string.IsNullOrEmpty(existingDate))
            {
                var dt = new IMDate();
                dt.Populate(existingDate);

                recordingDate.Assign(recordingDate.Year, recordingDate.Month,
                    recordingDate.Day);
            }

            SetTextContent(
                Id3V2Keys.TDRC
                , CommonHelpers.GetDateTimeStringForSave(recordingDate)
            );

            // An existing TYER receives the same text so both year sources agree. No TYER is
            // created when none exists.
            var tyerFrame = FindFrame(Id3V2Keys.TYER);
            if (tyerFrame != null)
            {
                (tyerFrame as Id3V2TextFrame).Content = CommonHelpers.GetDateTimeStringForSave(recordingDate);
            }

        }

        public void SetTaggingTime(IMDate taggingTime)
        {
            // Overwrites TDTG with the formatted date, whatever it held before.
            SetTextContent(
                Id3V2Keys.TDTG
                , CommonHelpers.GetDateTimeStringForSave(taggingTime)
            );
        }

        public void SetReleaseDate(IMDate releaseDate)
        {
            // Check to see if the existing date is more precise
            var existingDate = GetTextFrameContent(Id3V2Keys.TDRL);

            if (!string.IsNullOrEmpty(existingDate))
            {
                var dt = new IMDate();
                dt.Populate(existingDate);

                releaseDate.Assign(releaseDate.Year, releaseDate.Month,
                    releaseDate.Day);
            }

            SetTextContent(
                Id3V2Keys.TDRL
                , CommonHelpers.GetDateTimeStringForSave(releaseDate)
            );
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
        /// Removes every picture frame first, so a null list clears all pictures. A picture that
        /// fails to map is skipped silently, and the rest are still added.
        /// </summary>
        public void SetPictures(List<IMPictureFrame> pictures)
        {
            // remove all
            _frameList.RemoveAll(k => k.Key == Id3V2Keys.APIC);
            if (pictures == null)
                return;

            foreach (var f in pictures)
            {
                try
                {
                    var frame = new Id3V2APICFrame(Id3V2Keys.APIC) { Session = _iimTagSettings };
                    frame.MapFromImPicture(f);
                    _frameList.Add(frame);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Reads the counter of the first PCNT frame, or 0 when there is none.
        /// </summary>
        public uint PlayCounter
        {
            get
            {
                var pcntFrame = _frameList.FirstOrDefault(k => k.Key == Id3V2Keys.PCNT);
                return pcntFrame != null ? ((Id3V2PCNTFrame)pcntFrame).Counter : 0;
            }
        }

        /// <summary>
        /// Updates the first PCNT frame, or appends one built from a bare header carrying only the
        /// PCNT key. The int is cast to uint.
        /// </summary>
        public void SetPlayCounter(int value)
        {
            var frame = _frameList.FirstOrDefault(k => k.Key == Id3V2Keys.PCNT);
            if (frame != null)
                ((Id3V2PCNTFrame)frame).Counter = (uint)value;
            else
            {
                frame = new Id3V2PCNTFrame(new Id3V2FrameHeader() { Key = Id3V2Keys.PCNT }, "");
                ((Id3V2PCNTFrame)frame).Counter = (uint)value;
                _frameList.Add(frame);
            }
        }

        /// <summary>
        /// Builds text summaries for display, with a format per frame type. The type tests run in
        /// this order and the first match decides; frames of any other type are left out.
        /// </summary>
        public List<PlainTagFrame> Frames
        {
            get
            {
                var frames = new List<PlainTagFrame>();

                foreach (var frame in _frameList)
                {
                    if (frame is Id3V2APICFrame pic)
                    {
                        var text = $"Description: {pic.Description}, Type:{pic.PictureType}, Size: {pic.FrameSize}";
                        frames.Add(new PlainTagFrame(frame.Key, text));
                    }
                    else if (frame is Id3V2COMMFrame comm)
                    {
                        var text = "Description: " + comm.Description + ", Content: " + comm.Content;
                        frames.Add(new PlainTagFrame(comm.Key, text));
                    }
                    else if (frame is Id3V2PCNTFrame pcntFrame)
                    {
                        var text = $"Counter: {pcntFrame.Counter}";
                        frames.Add(new PlainTagFrame(pcntFrame.Key, text));
                    }
                    else if (frame is Id3V2POPMFrame popmFrame)
                    {
                        var text = $"E-mail: {popmFrame.EMail}, Rating: {popmFrame.Rating}";
                        frames.Add(new PlainTagFrame(frame.Key, text));
                    }
                    else if (frame is Id3V2TextFrame textFrame)
                    {
                        frames.Add(new PlainTagFrame(frame.Key, textFrame.Content));
                    }
                    else if (frame is Id3V2TXXXWXXXFrame txxx)
                    {
                        var text = "Description: " + txxx.Description + ", Content: " + txxx.Content;
                        frames.Add(new PlainTagFrame(frame.Key, text));
                    }
                    else if (frame is Id3V2UndefinedFrame undefined)
                    {
                        var text = $"Size: {undefined.FrameSize}";
                        frames.Add(new PlainTagFrame(frame.Key, text));
                    }
                    else if (frame is Id3V2USLTFrame uslt)
                    {
                        var text = "Description: " + uslt.Description + ", Content: " + uslt.Content +
                                   ", Language: " + uslt.Language;
                        frames.Add(new PlainTagFrame(frame.Key, text));
                    }
                    else if (frame is Id3V2WebFrame urlFrame)
                    {
                        var text = urlFrame.URL;

                        frames.Add(new PlainTagFrame(frame.Key, text));
                    }
                }

                return frames;
            }
        }

        /// <summary>
        /// When an "AlbumArtist" TXXX exists, replaces the first TPE2 with a new frame holding its
        /// text, appended at the end of the list. The TXXX itself stays.
        /// </summary>
        public void AdjustAlbumArtistForCompatibleMode()
        {
            var tpe2 = _frameList.FirstOrDefault(k => k.Key == Id3V2Keys.TPE2);
            var txxxAlbumArtist = FindTxxxFrame("AlbumArtist");
            if (txxxAlbumArtist != null)
            {
                if (tpe2 != null)
                    _frameList.Remove(tpe2);
                var tpe2Frame = new Id3V2TextFrame(Id3V2Keys.TPE2);
                tpe2Frame.SetContent(txxxAlbumArtist.Content);

                _frameList.Add(tpe2Frame);
            }
        }

        /// <summary>
        /// In compatible mode, moves the "AlbumArtist" TXXX into TPE2. An existing TPE2 keeps its
        /// position and gets the text; otherwise a new one is appended. The TXXX is then removed,
        /// so the AlbumArtist getter returns TPE2 only when ReadAlbumArtistFromTPE2 is set.
        /// </summary>
        public void HandleAlbumArtistFrames(bool saveInCompatibleId3V2Mode)
        {
            var tpe2 = _frameList.FirstOrDefault(k => k.Key == Id3V2Keys.TPE2);
            var txxxAlbumArtist = FindTxxxFrame("AlbumArtist");

            if (saveInCompatibleId3V2Mode && txxxAlbumArtist != null)
            {
                if (tpe2 == null)
                {
                    var tpe2Frame = new Id3V2TextFrame(Id3V2Keys.TPE2);
                    tpe2Frame.SetContent(txxxAlbumArtist.Content);
                    _frameList.Add(tpe2Frame);
                }
                else
                {
                    ((Id3V2TextFrame)tpe2).Content = txxxAlbumArtist.Content;
                }

                _frameList.Remove(txxxAlbumArtist);
            }
        }

        /// <summary>
        /// Reverses the year step done at load time. A lone TDRC is renamed to TYER; when both
        /// exist, TDRC's text is copied into TYER and TDRC is removed. Only the first frame of each
        /// key is considered.
        /// </summary>
        public void RemoveTdrcAndKeepTyer()
        {
            var tdrc = _frameList.FirstOrDefault(k => k.Key == Id3V2Keys.TDRC);
            var tyer = _frameList.FirstOrDefault(k => k.Key == Id3V2Keys.TYER);
            if ((tyer == null) && (tdrc != null))
            {
                tdrc.Key = Id3V2Keys.TYER;
            }
            else if ((tyer != null) && (tdrc != null))
            {
                var tyerFrame = (Id3V2TextFrame) tyer;
                var tdrcFrame = (Id3V2TextFrame) tdrc;
                tyerFrame.Content = tdrcFrame.Content;
                _frameList.Remove(tdrc);
            }

        }

        #endregion // ITag Members
    }
}
