/*
 * Reads, edits and writes the metadata block of an MPEG-4 audio file: a meta atom holding an hdlr
 * atom and an ilst atom. LoadFromStream walks the children of ilst into _atomList and picks a
 * typed atom class for each name. It then moves freeform custom fields into hcf and temp text
 * atoms and rebuilds _ratingsList from the h2ra text and the rate atom. Most getters and setters
 * read and write that one list by four-character key. Edits made between a load and a save
 * therefore reach SaveToStream, which rebuilds the block from the list using sizes from
 * MetaDataSize and IlstSize.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ZalreLia.Abstractions.Helpers;
using ZalreLia.Abstractions.Interfaces;
using ZalreLia.Abstractions.Models;
using ZalreLia.Abstractions.Structs;
using ZalreLia.Abstractions.Types;
using ZalreLia.AudioFormats.M4A;
using ZalreLia.Interfaces;
using ZalreLia.TagFormats.ID3v2;

namespace ZalreLia.TagFormats.M4A
{
    /// <summary>
    /// Holds one tag as an ordered list of atoms. Its state has meaning only after LoadFromStream
    /// has run or after setters have added atoms to the list.
    /// </summary>
    public class M4ATag : ITagPropertyGetter, ITagPropertySetter, ITagDictionary, IBaseTag
    {
        private const int FREE_SIZE = 2048;

        /// <summary>
        /// Rating steps on the 0 to 255 scale used by _ratingsList, one step per half star. Each
        /// full star adds 51, so five stars reach 255, and each half step sits 25 or 26 above the
        /// full star below it.
        /// </summary>
        private const int HELIUM_RATING_5 = 255;
        private const int HELIUM_RATING_4_5 = 229;
        private const int HELIUM_RATING_4 = 204;
        private const int HELIUM_RATING_3_5 = 178;
        private const int HELIUM_RATING_3 = 153;
        private const int HELIUM_RATING_2_5 = 127;
        private const int HELIUM_RATING_2 = 102;
        private const int HELIUM_RATING_1_5 = 76;
        private const int HELIUM_RATING_1 = 51;
        private const int HELIUM_RATING_0_5 = 25;
        private const int HELIUM_RATING_0 = 0;

        /// <summary>
        /// Size of the meta atom as declared in its header during load. Size returns it, and
        /// neither setters nor Clear change it.
        /// </summary>
        private int _tagSize = 0;
        /// <summary>
        /// Size of a free atom found directly after the last parsed ilst child, or 0 when the atom
        /// there has another name.
        /// </summary>
        private int _freeSize = 0;
        /// <summary>
        /// Set at the end of a load when at least one atom was parsed; Clear resets it and setters
        /// leave it unchanged.
        /// </summary>
        private bool _exists = false;
        /// <summary>
        /// Size read from the hdlr header at load time. SaveToStream writes a 34-byte hdlr whatever
        /// this holds.
        /// </summary>
        public int OriginalHdlrSize { get; set; }

        /// <summary>
        /// Every parsed or set atom in load order, with new atoms appended at the end. Sizes,
        /// saving and the getters all work on this list, and each keyed lookup takes the first atom
        /// whose key matches.
        /// </summary>
        private readonly List<M4ABaseTagAtom> _atomList = new List<M4ABaseTagAtom>();
        /// <summary>
        /// Rating frames rebuilt by ConvertRatings from the h2ra text and the rate atom. Rating and
        /// Ratings read this list, and SetRating rewrites h2ra and then rebuilds the list.
        /// </summary>
        private readonly List<Id3V2POPMFrame> _ratingsList = new List<Id3V2POPMFrame>();

        readonly ICustomFieldMapper _customFieldMapper;
        readonly IIMTagSettings _iimTagSettings;
        /// <summary>
        /// Both dependencies are stored as given. The custom field members check the mapper for
        /// null. ReleaseType, Rating and SaveToStream use the settings.
        /// </summary>
        public M4ATag(IIMTagSettings iimTagSettings, ICustomFieldMapper customFieldMapper)
        {
            _iimTagSettings = iimTagSettings;
            _customFieldMapper = customFieldMapper;
        }

        /// <summary>
        /// Linear scan by exact, case-sensitive key that returns the first index or -1. Load uses
        /// it so only the first text atom of each name is kept.
        /// </summary>
        private int FindAtomIndex(string name)
        {
            for (var currentIndex = 0; currentIndex < _atomList.Count; currentIndex++)
            {
                if (_atomList[currentIndex].Key == name)
                {
                    return currentIndex;
                }
            }

            return -1;
        }
        /// <summary>
        /// Byte count of the whole meta atom that SaveToStream writes: 8 for the header, 4 for
        /// flags, 34 for hdlr and 8 for the ilst header, plus the FrameSize of each atom that
        /// exists or is tmpo. Example: two saved atoms of 30 and 40 bytes give 54 + 70 = 124. The
        /// atom filter must match the one in IlstSize and SaveToStream, or the written header sizes
        /// stop matching the bytes that follow.
        /// </summary>
        public int MetaDataSize
        {
            get
            {
                var result = 0;
                result += 8; // Header
                result += 4; // Flags
                result += 34; //Hdlr
                result += 8; //ilst header

                foreach (var atom in this._atomList)
                {
                    if (atom.Exists || atom.Key == "tmpo")
                    {
                        result += (int) atom.FrameSize;
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Uses the same atom filter as MetaDataSize but adds only the 8-byte ilst header, so
        /// IlstSize always equals MetaDataSize minus 46.
        /// </summary>
        public int IlstSize
        {
            get
            {
                var result = 0;
                result += 8; //ilst header

                foreach (var atom in this._atomList)
                {
                    if (atom.Exists || atom.Key == "tmpo")
                    {
                        result += (int) atom.FrameSize;
                    }
                }

                return result;
            } 
        }

        #region Loading
#region Converting
        /// <summary>
        /// Finds the first freeform atom whose description equals sourceName, ignoring case, and
        /// copies its value to the atom keyed targetName. A text atom is created if no such atom
        /// exists, and the freeform atom is then removed from _atomList. Example: a "----" atom
        /// described "Custom3" that holds "x" ends up as an hcf3 text atom holding "x". Later
        /// freeform atoms with the same description stay in place.
        /// </summary>
        private void ConvertSpecificCustomTag(IEnumerable<M4ACustomTagAtom> customList, string sourceName, string targetName)
        {
            var custom = customList.FirstOrDefault(x =>
                x.Description.Equals(sourceName, StringComparison.CurrentCultureIgnoreCase));
            if (custom != null)
            {
                // The target is found by exact key. An existing atom of any type gets its Content
                // replaced, and no new atom is added.
                var atom = _atomList.FirstOrDefault(x => x.Key == targetName);
                if (atom != null)
                {
                    atom.Content = custom.Content;
                }
                else
                {
                    var newAtom = new M4ATextTagAtom(targetName) {Content = custom.Content};
                    _atomList.Add(newAtom);
                }

                // Removes the atom from _atomList only; customList is a separate copy and keeps
                // the entry.
                _atomList.Remove(custom);
            }
        }
        
        /// <summary>
        /// Collects only atoms whose runtime type is exactly M4ACustomTagAtom. The unknown atoms
        /// created for "Encoding Params" or "tool" are therefore never converted.
        /// </summary>
        private void ConvertCustom()
        {
            var customList = _atomList.Where(x => x.GetType() == typeof(M4ACustomTagAtom)).Select(x => x as M4ACustomTagAtom).ToList();

            if (customList != null)
            {
                // Each call removes at most one atom. custom1 to custom9 go to hcf1 to hcf9,
                // custom10 goes to hcfx, and tempo goes to the temp atom that Tempo reads.
                ConvertSpecificCustomTag(customList, "custom1", "hcf1");
                ConvertSpecificCustomTag(customList, "custom2", "hcf2");
                ConvertSpecificCustomTag(customList, "custom3", "hcf3");
                ConvertSpecificCustomTag(customList, "custom4", "hcf4");
                ConvertSpecificCustomTag(customList, "custom5", "hcf5");
                ConvertSpecificCustomTag(customList, "custom6", "hcf6");
                ConvertSpecificCustomTag(customList, "custom7", "hcf7");
                ConvertSpecificCustomTag(customList, "custom8", "hcf8");
                ConvertSpecificCustomTag(customList, "custom9", "hcf9");
                ConvertSpecificCustomTag(customList, "custom10", "hcfx");
                ConvertSpecificCustomTag(customList, "tempo", "temp");
            }
        }
        
        /// <summary>
        /// Maps a 0 to 100 value onto the half-star steps of the 0 to 255 scale, in bands of ten.
        /// Example: 73 falls in the 70 to 79 band and returns 178. 9 returns 0, and 100 or more
        /// returns 255.
        /// </summary>
        private byte GetClosestRating(byte rating)
        {
            if (rating < 10)
            {
                return HELIUM_RATING_0;
            }

            if (rating >= 10 && rating < 20)
            {
                return HELIUM_RATING_0_5;
            }

            if (rating >= 20 && rating < 30)
            {
                return HELIUM_RATING_1;
            }

            if (rating >= 30 && rating < 40)
            {
                return HELIUM_RATING_1_5;
            }

            if (rating >= 40 && rating < 50)
            {
                return HELIUM_RATING_2;
            }

            if (rating >= 50 && rating < 60)
            {
                return HELIUM_RATING_2_5;
            }

            if (rating >= 60 && rating < 70)
            {
                return HELIUM_RATING_3;
            }

            if (rating >= 70 && rating < 80)
            {
                return HELIUM_RATING_3_5;
            }

            if (rating >= 80 && rating < 90)
            {
                return HELIUM_RATING_4;
            }

            if (rating >= 90 && rating < 100)
            {
                return HELIUM_RATING_4_5;
            }

            return HELIUM_RATING_5;
        }

        /// <summary>
        /// Clears the list first so repeated calls do not pile up frames. It then adds one frame
        /// per h2ra entry, followed by one more frame from a rate atom if one is present.
        /// </summary>
        private void ConvertRatings()
        {
            _ratingsList.Clear();

            var h2raValue = getString("h2ra");
            if (!String.IsNullOrEmpty(h2raValue))
            {
                // h2ra holds entries such as "user=204;128". The first entry gives EMail "user"
                // and Rating 204. The second has no '=', so it gives an empty EMail and Rating
                // 128.
                var ratingStrings = h2raValue.Split(';').ToList();
                foreach (var ratingString in ratingStrings)
                {
                    var delimiterPosition = ratingString.IndexOf('=');
                    if (delimiterPosition != -1)
                    {
                        // Splits at the first '='. Text after it that fails to parse leaves rating
                        // at 0, so "user=" yields a zero rating.
                        var name = ratingString.Substring(0, delimiterPosition);
                        int.TryParse(ratingString.Substring(delimiterPosition + 1), out var rating);

                        var frame = new Id3V2POPMFrame("POPM")
                        {
                            EMail = name,
                            Rating = (byte) rating
                        };

                        _ratingsList.Add(frame);
                    }
                    else
                    {
                        // An entry with no '=' is read entirely as the number. An empty entry,
                        // such as the one between ";;", also parses to 0 and adds a frame.
                        int.TryParse(ratingString, out var rating);

                        var frame = new Id3V2POPMFrame("POPM")
                        {
                            EMail = string.Empty,
                            Rating = (byte) rating
                        };

                        _ratingsList.Add(frame);
                    }
                }
            }

            // The name is compared ignoring case. The cast below requires the matching atom to be
            // an M4AUnknownTagAtom.
            var ratingAtom = _atomList.FirstOrDefault(x =>
                x.Key.Equals("rate", StringComparison.CurrentCultureIgnoreCase));
            if (ratingAtom != null)
            {
                var ratingUnknownTagAtom = (M4AUnknownTagAtom) ratingAtom;

                var data = new List<byte>();
                // Skips the first 16 bytes of the raw data and reads each remaining byte as one
                // character. A payload of the bytes for "73" becomes the number 73 and then the
                // step 178.
                for (var currentIndex = 16; currentIndex < ratingUnknownTagAtom.Data.Length; currentIndex++)
                {
                    data.Add(ratingUnknownTagAtom.Data[currentIndex]);
                }

                var sb = new System.Text.StringBuilder();
                for (var currentIndex = 0; currentIndex < data.Count; currentIndex++)
                {
                    sb.Append(Convert.ToChar(data[currentIndex]));
                }

                // A payload that does not parse leaves rate at 0, which still adds a frame with
                // rating 0.
                int.TryParse(sb.ToString(), out var rate);

                if (rate >= 0.0)
                {
                    var frame = new Id3V2POPMFrame("POPM")
                    {
                        EMail = string.Empty,
                        Rating = GetClosestRating((byte) rate)
                    };

                    _ratingsList.Add(frame);
                }
            }
        }
#endregion Converting

        /// <summary>
        /// offset must point just past the meta atom's 8-byte header, because the stream is moved
        /// back 8 bytes to read that header. filename and seekOrigin play no part. An early return
        /// leaves _atomList empty and _exists false, and skips both conversions, so _ratingsList
        /// keeps whatever it held before.
        /// </summary>
        public void LoadFromStream(Stream stream, string filename, SeekOrigin seekOrigin = SeekOrigin.Current, int offset = 0)
        {
            var tagSize = 0;
            _atomList.Clear();
            _exists = false;
            // Setting Position is absolute, so wherever the stream was before the call does not
            // matter.
            stream.Position = offset - 8;

            var startPos = stream.Position;
            _freeSize = 0;

            //********************************************************************
            //	META atom
            //
            ////	Header
            //********************************************************************

            M4AAtom atom = new M4AAtom();
            // Reads the 8-byte header of the meta atom; the same M4AAtom instance is reused for
            // every header below.
            atom.LoadFromStream(stream);
            tagSize += 8;
            
            // Size keeps the meta atom's declared size, not the number of bytes parsed below.
            _tagSize = atom.Size;

            //	Flags
            stream.Position += 4;
            // The meta atom carries 4 flag bytes before its children; they are skipped unread.
            tagSize += 4;

            //********************************************************************
            // hdlr atom
            //********************************************************************
            atom.LoadFromStream(stream);
            // Recorded before the size check, so it holds the value even for an hdlr too small to
            // use.
            OriginalHdlrSize = atom.Size;
            // A size below 8 cannot even cover its own header. Returning here stops the skip below
            // from moving the stream backwards.
            if (atom.Size < 8)
            {
                return;
            }
            tagSize += 4;
            
            // We ignore the data in it
            stream.Position = stream.Position + atom.Size - 8;
            tagSize += (atom.Size - 8);

            //********************************************************************
            //	ILST atom
            //********************************************************************
            
            atom.LoadFromStream(stream);
            // Some fuckers like putting "free" atom in between hdlr and ilst...
            if (atom.Name == "free")
            {
                // The same size-below-8 rule applies to the free atom. After skipping it, loading
                // ends without atoms if the next atom is not named ilst.
                if (atom.Size < 8)
                {
                    return;
                }
                stream.Position = stream.Position + atom.Size - 8;
                atom.LoadFromStream(stream);
                if (atom.Name != "ilst")
                {
                    return;
                }
            }

            // Checked after the optional free skip, so the size used below always belongs to the
            // atom taken as ilst.
            if (atom.Size < 8)
            {
                return;
            }

            tagSize += 8;
            tagSize += atom.Size - 8; // Homagenize the tagSize

            var subTagSize = 0;

            // Clamped to the stream length so that an ilst size running past the end of a
            // truncated file cannot keep the loop reading. The header is already consumed, which
            // is why 8 is subtracted.
            var endOfILST = Math.Min(stream.Position + atom.Size - 8, stream.Length);// We'll have to go back 8 bytes to account for the header
            /////******************************************************************
            //	Atoms inside ILST
            /////******************************************************************

            while (stream.Position < endOfILST)
            {
                // Start of this child's header. It is used to skip duplicate text atoms and to
                // check that each pass moved the stream forward.
                var atomStart = stream.Position;
                atom.LoadFromStream(stream);

                if (atom.Size < 8)
                {
                    // An atom is at least as large as its header, anything smaller
                    // cannot be read and would stop the parser from moving forward
                    break;
                }
                
                subTagSize += atom.Size;

                // Each branch hands the stream, positioned after the 8-byte header, to a typed
                // atom that reads the body. The helpers are checked in this order, so a name
                // matching more than one goes to the first match.
                if (M4AHelpers.IsTextAtom(atom.Name))
                {
                    // A repeated text atom is skipped by jumping to its end, so getters see the
                    // first value while later ones are dropped from the list.
                    if (FindAtomIndex(atom.Name) == -1)
                    {
                        var tagAtom = new M4ATextTagAtom(atom.Name);
                        tagAtom.Size = atom.Size;
                        tagAtom.LoadFromStream(stream, false);
                        _atomList.Add(tagAtom);
                    }
                    else
                    {
                        stream.Position = atomStart + atom.Size;
                    }
                }
                else if (M4AHelpers.IsInt16Atom(atom.Name))
                {
                    // Integer, track, boolean and picture atoms have no duplicate check; every
                    // occurrence is added, but keyed getters read only the first.
                    var tagAtom = new M4AInt16TagAtom(atom.Name);
                    tagAtom.Size = atom.Size;
                    tagAtom.LoadFromStream(stream, false);
                    _atomList.Add(tagAtom);
                }
                else if (M4AHelpers.IsTrackAtom(atom.Name))
                {
                    var tagAtom = new M4ATrackTagAtom(atom.Name);
                    tagAtom.Size = atom.Size;
                    tagAtom.LoadFromStream(stream, false);
                    _atomList.Add(tagAtom);
                }
                else if (M4AHelpers.IsBoolAtom(atom.Name))
                {
                    var tagAtom = new M4ABooleanTagAtom(atom.Name);
                    tagAtom.Size = atom.Size;
                    tagAtom.LoadFromStream(stream, false);
                    _atomList.Add(tagAtom);
                }
                else if (M4AHelpers.IsPictureAtom(atom.Name))
                {
                    var tagAtom = new M4APictureContainerAtom(atom.Name);
                    tagAtom.Size = atom.Size;
                    tagAtom.LoadFromStream(stream, false);
                    _atomList.Add(tagAtom);
                }
                else if (M4AHelpers.IsCustomAtom(atom.Name))
                {
                    // Remembered so the body can be read a second time if this freeform atom must
                    // be kept as an unknown atom.
                    var pos = stream.Position;
                    var tagAtom = new M4ACustomTagAtom(atom.Name);
                    tagAtom.Size = atom.Size;
                    tagAtom.LoadFromStream(stream, false);

                    var comparison = StringComparison.CurrentCultureIgnoreCase;
                    // Freeform atoms described "Encoding Params" or "tool", compared ignoring
                    // case, are read again from the start of their body as M4AUnknownTagAtom
                    // instead of being kept as freeform text.
                    if (tagAtom.Description.Equals("Encoding Params", comparison) || tagAtom.Description.Equals("tool", comparison))
                    {
                        stream.Position = pos;
                        var unknownTag = new M4AUnknownTagAtom(atom.Name);
                        unknownTag.Size = atom.Size;
                        unknownTag.LoadFromStream(stream, false);
                        _atomList.Add(unknownTag);
                    }
                    else
                    {
                        _atomList.Add(tagAtom);
                    }
                }
                else
                {
                    // Example: a child that declares 10,000,001 bytes ends the loop, and the
                    // children after it are not read.
                    if (atom.Size > 10000000)
                    {
                        // Some severely corrupted files have atoms means very long Size, 
                        // we need to suppress these atoms otherwise code cannot continue
                        break;
                    }
                    else
                    {
                        var tagAtom = new M4AUnknownTagAtom(atom.Name);
                        tagAtom.Size = atom.Size;
                        tagAtom.LoadFromStream(stream, false);
                        _atomList.Add(tagAtom);
                    }
                }

                // Covers an atom reader that leaves the stream at or before the start of this
                // child, which would otherwise repeat the same child forever.
                if (stream.Position <= atomStart)
                {
                    break;
                }
            }

            var endPos = stream.Position;

            // Reads the header directly after the last parsed child. Only a free atom there is
            // recorded, and this read also moves the stream past that header.
            atom.LoadFromStream(stream);

            if (atom.Name == "free")
            {
                _freeSize = atom.Size;
            }

            var availableSpace = _freeSize;

            //********************************************************************
            //	If we have a tag
            //********************************************************************
            _exists = _atomList.Count > 0;
            // Convert our wacky rarely used atoms to helium standard atoms
            ConvertCustom();
            // Rebuilds _ratingsList from the h2ra and rate atoms just loaded; without this, Rating
            // and Ratings would still show values from the previous load.
            ConvertRatings();
        }
        #endregion Loading

        #region Saving
        /// <summary>
        /// Writes at the stream's current position: the meta header, 4 flag bytes, a fixed hdlr,
        /// the ilst header, and then each atom that exists or is tmpo, in _atomList order. The
        /// header sizes come from MetaDataSize and IlstSize, so every atom written here must be
        /// counted there by the same filter.
        /// </summary>
        public void SaveToStream(Stream stream)
        {
            M4AHelpers.WriteAtomHeader(stream, "meta", this.MetaDataSize);
            		
            const int Flags = 0;
            M4AHelpers.WriteBigEndian(stream, Flags);

            // The writes that follow must add up to the 34 bytes declared here, which is the
            // figure MetaDataSize and IlstSize assume for hdlr.
            M4AHelpers.WriteAtomHeader(stream, "hdlr", 34);
            M4AHelpers.WriteBigEndian(stream, 0);
            M4AHelpers.WriteBigEndian(stream, 0);

            string handlerDescription = "mdirappl";
            M4AHelpers.WriteString(stream, handlerDescription);
            M4AHelpers.WriteBigEndian(stream, Flags);
            M4AHelpers.WriteBigEndian(stream, Flags);

            stream.WriteByte(0);
            stream.WriteByte(0);

            M4AHelpers.WriteAtomHeader(stream, "ilst", this.IlstSize);
            var totalFrameSize = 0L;
            				
            // tmpo is written even when it is not marked as existing, which matches the filter in
            // both size properties.
            var sortedList = _atomList.Where(x => x.Exists || x.Key == "tmpo");
            foreach (var key in sortedList)
            {
                totalFrameSize += key.TotalFrameSize;
                key.SaveToStream(stream, _iimTagSettings);
            }
        }
        #endregion Saving

        #region Properties
        public bool Exists => _exists;

        public string Name => "M4A";
        public string Version => "AAC";

        /// <summary>
        /// The meta atom size from the last load. The size SaveToStream would write now is
        /// MetaDataSize.
        /// </summary>
        public long Size => _tagSize;

        /// <summary>
        /// Empties the atom list only; _ratingsList, Size and OriginalHdlrSize keep their values
        /// until the next load.
        /// </summary>
        public void Clear()
        {
            _exists = false;
            _atomList.Clear();
        }
        #endregion Propert

        /// <summary>
        /// Returns the content of the first atom with this exact key, or an empty string when no
        /// such atom exists. The key must belong to a text atom, or the cast throws.
        /// </summary>
        private string getString(string key)
        {
            var found = (from M4ABaseTagAtom k in this._atomList where k.Key == key select k).FirstOrDefault();

            if (found == null) return string.Empty;
            else return ((M4ATextTagAtom)found).Content;
        }

        /// <summary>
        /// Searches only freeform "----" atoms and compares their description ignoring case.
        /// Returns the content of the first match, or an empty string.
        /// </summary>
        private string getCustom(string key)
        {
            foreach (var k in (from M4ABaseTagAtom k in this._atomList where k.Key == "----" select k))
            {
                if (k is M4ACustomTagAtom)
                {
                    var found = (M4ACustomTagAtom)k;
                   
                    if (!string.IsNullOrEmpty(found.Description) &&
                        found.Description.Equals(key, StringComparison.CurrentCultureIgnoreCase))
                    {
                        return found.Content;
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// When the atom is missing, Populate receives an empty string.
        /// </summary>
        private IMDate GetDate(string key)
        {
            var s = getString(key);

            var found = new IMDate();
            found.Populate(s);

            return found;
        }

        private string GetCustomField(string key, string key2)
        {
            // the mapped key, where one is set, is the one the setter writes
            var result = string.IsNullOrEmpty(key2) ? string.Empty : getString(key2);
            // Example: a value stored under a mapped key wins. If that atom is absent or empty,
            // the value under the hcf key is returned, so an older hcf value still shows through.
            if (string.IsNullOrEmpty(result))
            {
                result = getString(key);
            }

            return result;
        }

        /// <summary>
        /// A missing atom yields Current and Total of -1, and the four track and disc getters pass
        /// that value on unchanged.
        /// </summary>
        private IMTrackNumber GetTrack(string key)
        {
            var found = (from M4ABaseTagAtom k in _atomList where k.Key == key select k).FirstOrDefault();

            if (found == null)
            {
                return new IMTrackNumber() { Current = -1, Total = -1 };
            }

            var result = new IMTrackNumber();
            var trackFound = (M4ATrackTagAtom)found;
            result.Current = trackFound.Current;
            result.Total = trackFound.Total;
            return result;
        }

        /// <summary>
        /// Returns -1 when no atom has the key. An existing atom must be an M4AInt16TagAtom, or the
        /// cast throws.
        /// </summary>
        private int GetInteger(string key)
        {
            var found = (from M4ABaseTagAtom k in _atomList where k.Key == key select k).FirstOrDefault();

            if (found == null)
            {
                return -1;
            }
            else
            {
                return ((M4AInt16TagAtom)found).Int16Value;
            }
        }

        /// <summary>
        /// Shows only values above 0, so a missing atom (-1) and a stored 0 both read back as an
        /// empty string.
        /// </summary>
        private string GetIntegerAsString(string key)
        {
            var value = GetInteger(key);
            if (value > 0)
            {
                return value.ToString();
            }

            return string.Empty;
        }

        public string Artist
        {
            get { return getString("©ART"); }
        }

        public string Title
        {
            get { return getString("©nam"); }
        }

        public string Album
        {
            get { return getString("©alb"); }
        }

        public string Comment
        {
            get { return getString("©cmt"); }
        }


        /// <summary>
        /// Falls back to the numeric gnre atom only when ©gen is missing or empty. The number is
        /// narrowed to byte and turned into a name through the ID3v1 genre helper's ITunesGenre
        /// lookup.
        /// </summary>
        public string Genre
        {
            get
            {
                var s = getString("©gen");
                if (string.IsNullOrEmpty(s))
                {
                    var iTunesgenre = GetInteger("gnre");
                    if (iTunesgenre > -1)
                    {
                        var g = new Id3V1GenreObject();
                        s = g.ITunesGenre((byte)iTunesgenre);
                    }
                }

                return s;
            }
        }

        public string ISRC
        {
            get { return getString("ISRC"); }
        }

        public string Lyrics
        {
            get { return getString("©lyr"); }
        }

        public string Subtitle
        {
            get { return getString("tit3"); }
        }

        public string AlbumArtist
        {
            get
            {
                var s = getString("aART");
                // Sometimes there is some (illegal) atom "alba", which is looking quite similiar
                // to "aART", therefore we need to check this as well
                if (String.IsNullOrEmpty(s))
                    s = getString("alba");

                return s;
            }
        }

        public string Remix
        {
            get { return getString("remx"); }
        }

        /// <summary>
        /// The sort-order setters write only soar, soal and sonm. When one of those holds an empty
        /// string, its getter falls through to arso, also or tiso.
        /// </summary>
        public string ArtistSortOrder
        {
            get
            {
                // Just a msure check
                var s = getString("soar");
                if (String.IsNullOrEmpty(s))
                    s = getString("arso");
                return s;

            }
        }

        public string AlbumSortOrder
        {
            get
            {
                // Just a msure check
                var s = getString("soal");
                if (String.IsNullOrEmpty(s))
                    s = getString("also");
                return s;

            }
        }

        public string TitleSortOrder
        {
            get
            {
                // Just a msure check
                var s = getString("sonm");
                if (String.IsNullOrEmpty(s))
                    s = getString("tiso");
                return s;
            }
        }

        public string BandOrchestra
        {
            get { return getString("orch"); }
        }

        public string Biography
        {
            get { return getString("biog"); }
        }

        /// <summary>
        /// Read from the tmpo integer atom, so a BPM of 0 reads back as an empty string.
        /// </summary>
        public string Bpm
        {
            get
            {
                return GetIntegerAsString("tmpo");
            }
        }

        public string Composer
        {
            get { return getString("©wrt"); }
        }

        public string Conductor
        {
            get { return getString("cond"); }
        }

        public string Copyright
        {
            get { return getString("©cpy"); }
        }

        public string EncodedBy
        {
            get { return getString("©enc"); }
        }

        public string Lyricist
        {
            get { return getString("lyrt"); }
        }

        public string Mood
        {
            get { return getString("mood"); }
        }

        public string OriginalFilename
        {
            get { return getString("orfn"); }
        }

        public string Preference
        {
            get { return getString("pref"); }
        }

        /// <summary>
        /// Falls back to a freeform atom described "publisher", compared ignoring case.
        /// SetPublisher writes only labl.
        /// </summary>
        public string Publisher
        {
            get
            {
                var value = getString("labl");
                if (String.IsNullOrEmpty(value))
                {
                    value = getCustom("publisher");
                }

                return value;
            }
        }

        public string Situation
        {
            get { return getString("situ"); }
        }

        public string Studio
        {
            get { return getString("stud"); }
        }

        /// <summary>
        /// Reads the temp atom, which load also fills from a freeform field described "tempo".
        /// </summary>
        public string Tempo
        {
            get { return getString("temp"); }
        }

        public string OriginalTitle
        {
            get { return getString("otit"); }
        }

        public string OriginalArtist
        {
            get { return getString("©ope"); }
        }

        public string ArtistUrl
        {
            get { return getString("aurl"); }
        }

        public string AudioFileUrl
        {
            get { return getString("furl"); }
        }

        public string OriginalLyricist
        {
            get { return getString("olyr"); }
        }

        public string Language
        {
            get { return getString("mlng"); }
        }

        public string PartOfSeries
        {
            get { return getString("pose"); }
        }

        public string Subtracks
        {
            get { return getString("sutr"); }
        }

        public int CurrentTrack
        {
            get
            {
                return GetTrack("trkn").Current;
            }
        }

        public int TotalTracks
        {
            get
            {
                return GetTrack("trkn").Total;
            }
        }

        public int CurrentCd
        {
            get
            {
                return GetTrack("disk").Current;
            }
        }

        public int TotalCds
        {
            get
            {
                return GetTrack("disk").Total;
            }
        }

        private Id3V2POPMFrame findRating(string name)
        {
            return _ratingsList.FirstOrDefault(k => k.EMail == name);
        }

        /// <summary>
        /// Starts from the value CommonHelpers derives from _ratingsList and the settings. When
        /// that value is 0 or less, it falls back to the rati integer atom and scales 1 to 5 by 51,
        /// so 3 becomes 153. Any other rati value is returned unscaled, and -1 is returned when
        /// rati is missing.
        /// </summary>
        public int Rating
        {
            get
            {
                var result = CommonHelpers.GetRatingFromList(_iimTagSettings, _ratingsList);
                if (result <= 0)
                {
                    result = GetInteger("rati");
                    if (result >= 1 && result <= 5)
                    {
                        return result * HELIUM_RATING_1;
                    }
                }

                return result;
            }
        }

        public IEnumerable<IId3V2POPMFrame> Ratings => this._ratingsList;

        public int Obscure
        {
            get
            {
                return GetInteger("obsc");
            }
        }

        /// <summary>
        /// A non-negative rtyp integer wins and is cast to ReleaseTypes. Otherwise the freeform
        /// "releasetype" text is compared, ignoring case, with each value of the settings'
        /// ReleaseTypeMapper, and the first matching key is returned. With no match the result is
        /// None.
        /// </summary>
        public ReleaseTypes ReleaseType
        {
            get
            {
                var itunesReleaseType = GetInteger("rtyp");
                if (itunesReleaseType >= 0)
                {
                    return (ReleaseTypes)(byte)itunesReleaseType;
                }

                var customReleaseType = this.getCustom("releasetype");
                if (!string.IsNullOrEmpty(customReleaseType) && _iimTagSettings.ReleaseTypeMapper != null)
                {
                    foreach (var releaseTypeMapperKey in _iimTagSettings.ReleaseTypeMapper.Keys)
                    {
                        if(_iimTagSettings.ReleaseTypeMapper[releaseTypeMapperKey].Equals(customReleaseType, StringComparison.CurrentCultureIgnoreCase))
                        {
                            return releaseTypeMapperKey;
                        }
                    }
                }

                return ReleaseTypes.None;
            }
        }

        /// <summary>
        /// The stored integer is narrowed to byte before the enum cast, and a missing atom has no
        /// separate path.
        /// </summary>
        public TrackQuality Quality
        {
            get
            {
                var quality = GetInteger("qual");
                return (TrackQuality)(byte)quality;
            }
        }

        public string AlbumSubtitle
        {
            get { return getString("astt"); }
        }

        public string Media
        {
            get { return getString("tmed"); }
        }

        public string SoftwareSettings
        {
            get { return getString("©too"); }
        }

        public string AlbumArtistSortOrder
        {
            get
            {
                return getString("soaa");
            }
        }

        /// <summary>
        /// Each getter reads the key from the mapper first and falls back to hcf1 to hcf9, or to
        /// hcfx for field 10. A null mapper passes null, which GetCustomField treats as unset.
        /// </summary>
        public string CustomTagField1 => GetCustomField("hcf1", _customFieldMapper?.CustomFieldMap1);

        public string CustomTagField2 => GetCustomField("hcf2", _customFieldMapper?.CustomFieldMap2);

        public string CustomTagField3 => GetCustomField("hcf3", _customFieldMapper?.CustomFieldMap3);

        public string CustomTagField4 => GetCustomField("hcf4", _customFieldMapper?.CustomFieldMap4);

        public string CustomTagField5 => GetCustomField("hcf5", _customFieldMapper?.CustomFieldMap5);

        public string CustomTagField6 => GetCustomField("hcf6", _customFieldMapper?.CustomFieldMap6);

        public string CustomTagField7 => GetCustomField("hcf7", _customFieldMapper?.CustomFieldMap7);

        public string CustomTagField8 => GetCustomField("hcf8", _customFieldMapper?.CustomFieldMap8);

        public string CustomTagField9 => GetCustomField("hcf9", _customFieldMapper?.CustomFieldMap9);

        public string CustomTagField10 =>
            GetCustomField("hcfx", _customFieldMapper?.CustomFieldMap10);

        public string InitialKey
        {
            get { return getString("tkey"); }
        }

        public string Albumversion
        {
            get { return getString("alve"); }
        }

        public string ContentGroupDescription
        {
            get { return getString("©grp"); }
        }

        public string CommercialUrl
        {
            get { return getString("curl"); }
        }

        public string RadioStationUrl
        {
            get { return getString("rurl"); }
        }

        public string PublisherUrl
        {
            get { return getString("purl"); }
        }

        public string InvolvedPeoples
        {
            get { return getString("tipl"); }
        }

        public string MusicianCreditsList
        {
            get { return getString("tmcl"); }
        }

        public string Owner
        {
            get { return getString("owne"); }
        }

        public string ProducedNotice
        {
            get { return getString("pron"); }
        }

        public string CatalogNumber
        {
            get { return getString("cat#"); }
        }

        public string MultipleArtists
        {
            get { return getString("muar"); }
        }

        /// <summary>
        /// Dates are stored as text atoms and parsed when read. TaggingTime has no atom and returns
        /// a new IMDate on every call.
        /// </summary>
        public IMDate OriginalRecordingDate => GetDate("oyer");

        public IMDate RecordingDate => GetDate("©day");

        public IMDate TaggingTime => new IMDate();

        public IMDate ReleaseDate => GetDate("rely");

        public string Puid
        {
            get { return getString("puid"); }
        }

        /// <summary>
        /// IDs and the fingerprint live in freeform atoms keyed by description. The setters below
        /// use the same description strings, so values written there read back here.
        /// </summary>
        public string MusicBrainzArtistId
        {
            get { return getCustom("MusicBrainz Artist Id"); }
        }

        public string MusicBrainzAlbumId
        {
            get { return getCustom("MusicBrainz Album Id"); }
        }

        public string MusicBrainzRecordingId
        {
            get { return getCustom("MusicBrainz Track Id"); }
        }

        public string DiscogsReleaseId
        {
            get { return getCustom("Discogs Relase Id"); }
        }

        public string DiscogsArtistId
        {
            get { return getCustom("Discogs Artist Id"); }
        }

        public string AcoustIdFingerprint
        {
            get { return getCustom("Acoustid Fingerprint"); }
        }

        /// <summary>
        /// No atom backs these two values: the getters return empty and the matching setters do
        /// nothing.
        /// </summary>
        public string AcoustId => string.Empty;

        public string AccurateRipId => string.Empty;

        /// <summary>
        /// Flattens every data atom of every covr container, in list order, into IMPictureFrame
        /// objects. Each covr atom must be an M4APictureContainerAtom for the cast to work.
        /// </summary>
        public List<IMPictureFrame> Pictures
        {
            get
            {
                var query = _atomList.Where(k => k.Key == "covr");
                var result = new List<IMPictureFrame>();
                foreach (var tagAtom in query)
                {
                    foreach (var pictureAtom in ((M4APictureContainerAtom)tagAtom).AtomList)
                    {
                        var frame = pictureAtom.MapToImPictureFrame();
                        result.Add(frame);
                    }
                }

                return result;
            }
        }
        /// <summary>
        /// Updates the first atom with the key whatever its type, or appends a new text atom. An
        /// empty string is stored as content; the atom is not removed from the list.
        /// </summary>
        private void SetString(string key, string content)
        {
            var found = (from M4ABaseTagAtom k in this._atomList where k.Key == key select k).FirstOrDefault();

            if (found != null)
            {
                found.Content = content;
            }
            else
            {
                var tag = new M4ATextTagAtom(key);
                tag.Content = content;
                _atomList.Add(tag);
            }
        }

        private void SetCustom(string key, string content)
        {
            // We need to go throw all entries, potentially multiple freeform atoms, because MBID and all are freeform atoms
            var query = from M4ABaseTagAtom k in _atomList where k.Key == "----" select k;
            M4ACustomTagAtom atom = null;
            // Compares the description exactly and case-sensitively, while getCustom ignores case.
            // The list is copied first, so the loop does not enumerate _atomList itself.
            foreach (var found in query.ToList())
            {
                if (found is M4ACustomTagAtom && ((M4ACustomTagAtom)found).Description == key)
                {
                    atom = (M4ACustomTagAtom)found;
                    atom.Content = content;
                    return;
                }
            }
            // When no description matches, a new freeform atom in the com.apple.iTunes namespace
            // is appended at the end of the list.
            this._atomList.Add(new M4ACustomTagAtom("----") { Namespace = "com.apple.iTunes", Description = key, Content = content });
        }

        /// <summary>
        /// Values are cast to short, so only -32768 to 32767 keep their value. An existing atom of
        /// any type has Int16Value set through the base class.
        /// </summary>
        private void SetInteger(string key, int content)
        {
            var found = (from M4ABaseTagAtom k in _atomList where k.Key == key select k).FirstOrDefault();

            if (found != null)
            {
                found.Int16Value = (short)content;
            }
            else
            {
                var tag = new M4AInt16TagAtom(key);
                tag.Int16Value = (short)content;
                _atomList.Add(tag);
            }
        }

        /// <summary>
        /// Narrows Current and Total to short. A missing atom is appended as a new track atom, and
        /// an existing one must be an M4ATrackTagAtom for the cast.
        /// </summary>
        private void SetTrack(string key, IMTrackNumber track)
        {
            var found = (from M4ABaseTagAtom k in _atomList where k.Key == key select k).FirstOrDefault();
            if (found != null)
            {
                var atom = (M4ATrackTagAtom)found;
                atom.Current = (short)track.Current;
                atom.Total = (short)track.Total;
            }
            else
            {
                var atom = new M4ATrackTagAtom(key);
                atom.Current = (short)track.Current;
                atom.Total = (short)track.Total;
                _atomList.Add(atom);
            }
        }

        public void SetArtist(string artist)
        {
            SetString("©ART", artist);
        }

        public void SetTitle(string title)
        {
            SetString("©nam", title);
        }

        public void SetAlbum(string album)
        {
            SetString("©alb", album);
        }

        public void SetComment(string comment)
        {
            SetString("©cmt", comment);
        }

        public void SetGenre(string genre)
        {
            SetString("©gen", genre);
        }

        public void SetISRC(string isrc)
        {
            SetString("ISRC", isrc);
        }
        
        public void SetLyrics(string lyrics)
        {
            SetString("©lyr", lyrics);
        }

        public void SetSubtitle(string subtitle)
        {
            SetString("tit3", subtitle);
        }

        public void SetAlbumArtist(string albumArtist)
        {
           SetString("aART", albumArtist);
        }

        public void SetRemix(string remix)
        {
            SetString("remx", remix);
        }

        public void SetArtistSortOrder(string artistSortOrder)
        {
            SetString("soar", artistSortOrder);
        }

        public void SetAlbumSortOrder(string albumSortOrder)
        {
            SetString("soal", albumSortOrder);
        }

        public void SetTitleSortOrder(string titleSortOrder)
        {
            SetString("sonm", titleSortOrder);
        }

        public void SetBandOrchestra(string bandOrchestra)
        {
            SetString("orch", bandOrchestra);
        }

        public void SetBiography(string biography)
        {
            SetString("biog", biography);
        }

        /// <summary>
        /// Text that does not parse stores 0, which Bpm reads back as an empty string.
        /// </summary>
        public void SetBpm(string bpm)
        {
            int.TryParse(bpm, out var bpmInt);

            this.SetInteger("tmpo", bpmInt);
        }

        public void SetComposer(string composer)
        {
            SetString("©wrt", composer);
        }

        public void SetConductor(string conductor)
        {
            SetString("cond", conductor);
        }

        public void SetCopyright(string copyright)
        {
            SetString("©cpy", copyright);
        }

        public void SetEncodedBy(string encodedBy)
        {
            SetString("©enc", encodedBy);
        }

        public void SetLyricist(string lyricist)
        {
            SetString("lyrt", lyricist);
        }

        public void SetMood(string mood)
        {
            SetString("mood", mood);
        }

        public void SetOriginalFilename(string originalFilename)
        {
            SetString("orfn", originalFilename);
        }

        public void SetPreference(string preference)
        {
            SetString("pref", preference);
        }

        public void SetPublisher(string publisher)
        {
            SetString("labl", publisher);
        }

        public void SetSituation(string situation)
        {
            SetString("situ", situation);
        }

        public void SetStudio(string studio)
        {
            SetString("stud", studio);
        }

        public void SetTempo(string tempo)
        {
            SetString("temp", tempo);
        }

        public void SetOriginalTitle(string originalTitle)
        {
            SetString("otit", originalTitle);
        }

        public void SetOriginalArtist(string originalArtist)
        {
            SetString("©ope", originalArtist);
        }

        public void SetArtistUrl(string artistUrl)
        {
            SetString("aurl", artistUrl);
        }

        public void SetAudioFileUrl(string audioFileUrl)
        {
            SetString("furl", audioFileUrl);
        }

        public void SetOriginalLyricist(string originalLyricist)
        {
            SetString("olyr", originalLyricist);
        }

        public void SetLanguage(string language)
        {
            SetString("mlng", language);
        }

        public void SetPartOfSeries(string partOfSeries)
        {
            SetString("pose", partOfSeries);
        }

        public void SetSubtracks(string subtracks)
        {
            SetString("sutr", subtracks);
        }

        public void SetTrack(IMTrackNumber track)
        {
            SetTrack("trkn", track);
        }

        public void SetCD(IMTrackNumber cd)
        {
            SetTrack("disk", cd);
        }
        
        /// <summary>
        /// Writes the frames into h2ra as "email=rating" pairs joined by ';', then runs
        /// ConvertRatings again so _ratingsList matches. Example: frames ("user",204) and ("",128)
        /// give "user=204;=128", which parses back into the same two frames. A rate atom, if
        /// present, adds one more frame after them.
        /// </summary>
        public void SetRating(IEnumerable<IId3V2POPMFrame> ratings)
        {
            var value = string.Empty;
            foreach (var rating in ratings)
            {
                value += string.Format("{0}={1}", rating.EMail, rating.Rating);
                value += ";";
            }

            if (!string.IsNullOrEmpty(value))
            {
                // Drops the trailing ';' left by the loop. An empty sequence of frames stores an
                // empty h2ra.
                value = value.Substring(0, value.Length - 1);
            }

            this.SetString("h2ra", value);
            ConvertRatings();
        }

        public void SetObscure(int obscure)
        {
            SetInteger("obsc", obscure);
        }

        /// <summary>
        /// Stores the enum's numeric value in rtyp, which ReleaseType reads before any freeform
        /// value.
        /// </summary>
        public void SetReleaseType(ReleaseTypes releaseType)
        {
            SetInteger("rtyp", (int)releaseType);
        }

        public void SetQuality(TrackQuality quality)
        {
            SetInteger("qual", (int)quality);
        }

        public void SetAlbumSubtitle(string albumSubtitle)
        {
            SetString("astt", albumSubtitle);
        }

        public void SetMedia(string media)
        {
            SetString("tmed", media);
        }

        public void SetSoftwareSettings(string softwareSettings)
        {
            SetString("©too", softwareSettings);
        }

        public void SetAlbumArtistSortOrder(string albumArtistSortOrder)
        {
            SetString("soaa", albumArtistSortOrder);
        }

        /// <summary>
        /// The value goes to the key from the mapper when it is non-empty, and to hcf1 otherwise.
        /// Fields 2 to 10 follow the same pattern, with field 10 falling back to hcfx.
        /// </summary>
        public void SetCustomTagField1(string customTagField1)
        {
            var key = "hcf1";
            if (_customFieldMapper != null && !string.IsNullOrEmpty(_customFieldMapper.CustomFieldMap1))
            {
                key = _customFieldMapper.CustomFieldMap1;
            }

            this.SetString(key, customTagField1);
        }

        public void SetCustomTagField2(string customTagField2)
        {
            var key = "hcf2";
            if (_customFieldMapper != null && !string.IsNullOrEmpty(_customFieldMapper.CustomFieldMap2))
            {
                key = _customFieldMapper.CustomFieldMap2;
            }

            this.SetString(key, customTagField2);
        }

        public void SetCustomTagField3(string customTagField3)
        {
            var key = "hcf3";
            if (_customFieldMapper != null && !string.IsNullOrEmpty(_customFieldMapper.CustomFieldMap3))
            {
                key = _customFieldMapper.CustomFieldMap3;
            }

            this.SetString(key, customTagField3);
        }

        public void SetCustomTagField4(string customTagField4)
        {
            var key = "hcf4";
            if (_customFieldMapper != null && !string.IsNullOrEmpty(_customFieldMapper.CustomFieldMap4))
            {
                key = _customFieldMapper.CustomFieldMap4;
            }

            this.SetString(key, customTagField4);
        }

        public void SetCustomTagField5(string customTagField5)
        {
            var key = "hcf5";
            if (_customFieldMapper != null && !string.IsNullOrEmpty(_customFieldMapper.CustomFieldMap5))
            {
                key = _customFieldMapper.CustomFieldMap5;
            }

            this.SetString(key, customTagField5);
        }

        public void SetCustomTagField6(string customTagField6)
        {
            var key = "hcf6";
            if (_customFieldMapper != null && !string.IsNullOrEmpty(_customFieldMapper.CustomFieldMap6))
            {
                key = _customFieldMapper.CustomFieldMap6;
            }

            this.SetString(key, customTagField6);
        }

        public void SetCustomTagField7(string customTagField7)
        {
            var key = "hcf7";
            if (_customFieldMapper != null && !string.IsNullOrEmpty(_customFieldMapper.CustomFieldMap7))
            {
                key = _customFieldMapper.CustomFieldMap7;
            }

            this.SetString(key, customTagField7);
        }

        public void SetCustomTagField8(string customTagField8)
        {
            var key = "hcf8";
            if (_customFieldMapper != null && !string.IsNullOrEmpty(_customFieldMapper.CustomFieldMap8))
            {
                key = _customFieldMapper.CustomFieldMap8;
            }

            this.SetString(key, customTagField8);
        }

        public void SetCustomTagField9(string customTagField9)
        {
            var key = "hcf9";
            if (_customFieldMapper != null && !string.IsNullOrEmpty(_customFieldMapper.CustomFieldMap9))
            {
                key = _customFieldMapper.CustomFieldMap9;
            }

            this.SetString(key, customTagField9);
        }

        public void SetCustomTagField10(string customTagField10)
        {
            var key = "hcfx";
            if (_customFieldMapper != null && !string.IsNullOrEmpty(_customFieldMapper.CustomFieldMap10))
            {
                key = _customFieldMapper.CustomFieldMap10;
            }

            this.SetString(key, customTagField10);
        }

        public void SetInitialKey(string initialKey)
        {
            SetString("tkey", initialKey);
        }

        public void SetAlbumversion(string albumversion)
        {
            SetString("alve", albumversion);
        }

        public void SetContentGroupDescription(string contentGroupDescription)
        {
            SetString("©grp", contentGroupDescription);
        }

        public void SetCommercialUrl(string commercialUrl)
        {
            SetString("curl", commercialUrl);
        }

        public void SetRadioStationUrl(string radioStationUrl)
        {
            SetString("rurl", radioStationUrl);
        }

        public void SetPublisherUrl(string publisherUrl)
        {
            SetString("purl", publisherUrl);
        }

        public void SetInvolvedPeoples(string involvedPeoples)
        {
            SetString("tipl", involvedPeoples);
        }

        public void SetMusicianCreditsList(string musicianCreditsList)
        {
            SetString("tmcl", musicianCreditsList);
        }

        public void SetOwner(string owner)
        {
            SetString("owne", owner);
        }

        public void SetProducedNotice(string producedNotice)
        {
            SetString("pron", producedNotice);
        }

        public void SetCatalogNumber(string catalogNumber)
        {
            SetString("cat#", catalogNumber);
        }

        public void SetMultipleArtists(string multipleArtists)
        {
            SetString("muar", multipleArtists);
        }

        public void SetOriginalRecordingDate(IMDate originalRecordingDate)
        {
            SetString("oyer", CommonHelpers.GetDateTimeStringForSave(originalRecordingDate, false));
        }

        public void SetRecordingDate(IMDate recordingDate)
        {
            SetString("©day", CommonHelpers.GetDateTimeStringForSave(recordingDate, false));
        }

        /// <summary>
        /// TaggingTime has no backing atom, so the value passed in is ignored.
        /// </summary>
        public void SetTaggingTime(IMDate taggingTime)
        {
        }

        public void SetReleaseDate(IMDate releaseDate)
        {
            SetString("rely", CommonHelpers.GetDateTimeStringForSave(releaseDate, false));
        }

        public void SetPuid(string puid)
        {
            SetString("puid", puid);
        }

        public void SetMusicBrainzArtistId(string musicBrainzArtistId)
        {
            SetCustom("MusicBrainz Artist Id", musicBrainzArtistId);
        }

        public void SetMusicBrainzAlbumId(string musicBrainzAlbumId)
        {
            SetCustom("MusicBrainz Album Id", musicBrainzAlbumId);
        }

        public void SetMusicBrainzRecordingId(string musicBrainzRecordingId)
        {
            SetCustom("MusicBrainz Track Id", musicBrainzRecordingId);
        }

        public void SetDiscogsReleaseId(string id)
        {
            SetCustom("Discogs Relase Id", id);
        }

        public void SetDiscogsArtistId(string id)
        {
            SetCustom("Discogs Artist Id", id);
        }

        public void SetAcoustIdFingerprint(string acoustIdFingerprint)
        {
            SetCustom("Acoustid Fingerprint", acoustIdFingerprint);
        }

        public void SetAcoustId(string acoustId)
        {
        }

        public void SetAccurateRipId(string accurateRipId)
        {
        }

        /// <summary>
        /// Replaces every covr atom with one new container per picture, each holding one data atom
        /// built from the frame. New containers are appended at the end of the list.
        /// </summary>
        public void SetPictures(List<IMPictureFrame> pictures)
        {
            // First, remove all pictures that are in the the M4ATag
            _atomList.RemoveAll(k => k.Key == "covr");

            // Next, add all pictures in the list to the M4ATag

            foreach (var imPictureFrame in pictures)
            {
                // A frame is skipped only when it has no Data and its LocalFile does not exist; a
                // null LocalFile counts as not existing.
                if (imPictureFrame.Data == null && !File.Exists(imPictureFrame.LocalFile))
                {
                    continue;
                }

                var pictureContainerAtom = new M4APictureContainerAtom("covr");
                var pictureAtom = new M4APictureAtom("data");
                pictureAtom.MapFromIMPictureFrame(imPictureFrame);

                pictureContainerAtom.AtomList.Add(pictureAtom);
                _atomList.Add(pictureContainerAtom);
            }
        }

        /// <summary>
        /// Lists atoms as key and text pairs. Type checks run in this order and the first match
        /// wins. Integers use ToString and track atoms become "current/total", such as "3/12";
        /// atoms of any other type are left out.
        /// </summary>
        public List<PlainTagFrame> Frames
        {
            get
            {
                var result = new List<PlainTagFrame>();
                foreach (var atom in this._atomList)
                {
                    if (atom is M4ATextTagAtom)
                    {
                        var textAtom = (M4ATextTagAtom) atom;
                        result.Add(new PlainTagFrame(textAtom.Key, textAtom.Content, false));
                    }
                    else if(atom is M4AInt16TagAtom)
                    {
                        var int16Atom = (M4AInt16TagAtom)atom;
                        result.Add(new PlainTagFrame(int16Atom.Key, int16Atom.Int16Value.ToString(), false));
                    }
                    else if (atom is M4ATrackTagAtom)
                    {
                        var trackAtom = (M4ATrackTagAtom)atom;
                        result.Add(new PlainTagFrame(trackAtom.Key, $"{trackAtom.Current}/{trackAtom.Total}", false));
                    }
                    else if (atom is M4ABooleanTagAtom)
                    {
                        var booleanAtom = (M4ABooleanTagAtom)atom;
                        result.Add(new PlainTagFrame(booleanAtom.Key, booleanAtom.Content, false));
                    }
                    else if (atom is M4APictureAtom)
                    {
                        var pictureAtom = (M4APictureAtom)atom;
                        result.Add(new PlainTagFrame(pictureAtom.Key, pictureAtom.Content, false));
                    }
                    else if (atom is M4ACustomTagAtom)
                    {
                        var customTagAtom = (M4ACustomTagAtom)atom;
                        result.Add(new PlainTagFrame(customTagAtom.Key, customTagAtom.Content, false));
                    }
                    else if (atom is M4AUnknownTagAtom)
                    {
                        var unknownTagAtom = (M4AUnknownTagAtom)atom;
                        result.Add(new PlainTagFrame(unknownTagAtom.Key, unknownTagAtom.Content, false));
                    }
                }

                return result;
            }
        }
    }
}
