/*
 * Rewrites the tag blocks of audio files on disk from a cached ID3v2 tag, turning it into the
 * container's own tag where needed: APEv2, Ogg, WMA, M4A metadata atoms, wave tags, FLAC Vorbis
 * comments, AIFF, or ID3v1/ID3v2/Lyrics3 for MPEG. Most writers build a temporary IMAudioFile with
 * DefaultTagModes and load the target file to keep fields that must survive. They then reload it
 * from the cache so its Id3V2Tag carries the new values, and copy those into a fresh native tag
 * through CommonHelpers.SetTagFieldsFromGetter. The APE, M4A, wave, FLAC and MPEG paths refuse
 * read-only files unless TagSettings allow clearing the attribute, and afterward either set it
 * again or pass the removal flag to the format's own save. The MPEG writer chooses between
 * patching the file in place and rebuilding it around the audio span.
 */
using System;
using System.IO;
using ZalreLia.Abstractions.Types;
using ZalreLia.AudioFormats.M4A;
using ZalreLia.TagFormats;
using ZalreLia.TagFormats.ID3v2;
using ZalreLia.TagFormats.M4A;
using ZalreLia.TagFormats.Wave;

namespace ZalreLia.Helpers
{
    public static class ImGeneralHelper
    {
        /// <summary>
        /// Audio span size of 31457280 bytes (30 × 1024 × 1024). Above this, an MPEG rebuild
        /// streams the audio through a temporary file instead of buffering it in a byte array.
        /// </summary>
        private const int MAXIMUM_REBUILD_SIZE = 31457280;

        /// <summary>
        /// A new instance is built on each get, so a caller that changes its flags does not affect
        /// the modes given to other temporary IMAudioFile objects.
        /// </summary>
        public static Id3V2TagModes DefaultTagModes
        {
            get { return new Id3V2TagModes { CompatibleMode = true, SaveId3V24 = true, SaveInUnicode = true }; }
        }

        /// <summary>
        /// Returns the text of the TXXX frame with the given key, or an empty string when there is
        /// no such frame. When the text holds a NUL, everything from the first NUL on is dropped
        /// and the rest is trimmed of NULs and spaces, so "-6.20 dB \0x" becomes "-6.20 dB". Text
        /// without a NUL is returned untrimmed.
        /// </summary>
        public static string GetTxxxContent(string key, IMAudioFile af)
        {
            string result = string.Empty;
            Id3V2TXXXWXXXFrame frm = af.Id3V2Tag.FindTxxxFrame(key);
            if (frm != null)
            {
                result = frm.Content;
                int pos = result.IndexOf('\0');
                if (pos != -1)
                {
                    result = result.Substring(0, pos).Trim(new[] { '\0', ' ' });
                }
            }
            return result;
        }

        /// <summary>
        /// Writes an already serialized APEv2 tag after the audio span of filename, followed by the
        /// Lyrics3 tag and an ID3v1 tag. The ID3v1 tag is the cached one when that file exists,
        /// otherwise the source's own. source must describe filename as it is on disk, because
        /// AudioStartPosition, AudioEndPosition and AudioDataSize locate the audio.
        /// </summary>
        private static void ApplyCachedApe2Tag(this IMAudioFile source, string filename, string id3V1CacheName, string apeCacheFile)
        {
            bool reuseTime = true;
            if (source.TagSettings != null)
            {
                reuseTime = source.TagSettings.UpdateFileTimeOnSave;
            }
            // Times are captured before any write so they can be put back when
            // UpdateFileTimeOnSave is false.
            DateTime fileMadeTime = File.GetCreationTime(filename);
            DateTime fileChangedTime = File.GetLastWriteTime(filename);
            FileInfo fif = new FileInfo(apeCacheFile);
            long apeFileSize = fif.Length;
            FileInfo fi = new FileInfo(filename);
            long currentFileSize = fi.Length;
            // The expected size counts only the audio plus the APE block. Example: 4,000,000 bytes
            // of audio and a 2,000-byte block give 4,002,000, so a current file of 4,001,000 bytes
            // is patched in place and one of 4,010,000 bytes is rebuilt.
            long newFileSize = source.AudioDataSize + apeFileSize;
            byte[] cachedId3V1 = null;
            byte[] apeData = new byte[apeFileSize];
            if (File.Exists(id3V1CacheName))
            {
                var id3v1Cache = new FileStream(id3V1CacheName, FileMode.Open);
                cachedId3V1 = new byte[id3v1Cache.Length];
                id3v1Cache.Read(cachedId3V1, 0, cachedId3V1.Length);
                id3v1Cache.Close();
            }
            var apeCache = new FileStream(apeCacheFile, FileMode.Open);
            apeCache.Read(apeData, 0, apeData.Length);
            apeCache.Close();

            // Overwrites from the end of the audio onward and keeps whatever lies before
            // AudioEndPosition, including any leading tag.
            if (newFileSize >= currentFileSize)
            {
                var fs = new FileStream(filename, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
                fs.Position = source.AudioEndPosition;
                fs.Write(apeData, 0, apeData.Length);
                if (source.Lyrics3Tag.Exists)
                {
                    source.Lyrics3Tag.SaveToStream(fs);
                }
                if (cachedId3V1 != null)
                {
                    fs.Write(cachedId3V1, 0, cachedId3V1.Length);
                }
                else if (source.Id3V1Tag.Exists)
                {
                    source.Id3V1Tag.SaveToStream(fs);
                }
                fs.Close();
            }
            else
            {
                // Otherwise the file is recreated from the audio span alone. The audio is buffered
                // in memory first because FileMode.Create empties the file before writing, and
                // nothing before AudioStartPosition is carried over.
                byte[] audioData = new byte[source.AudioDataSize];
                var fs = new FileStream(filename, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite) { Position = source.AudioStartPosition };
                fs.Read(audioData, 0, audioData.Length);
                fs.Close();
                fs = new FileStream(filename, FileMode.Create);
                fs.Write(audioData, 0, audioData.Length);
                fs.Write(apeData, 0, apeData.Length);
                if (source.Lyrics3Tag.Exists)
                {
                    source.Lyrics3Tag.SaveToStream(fs);
                }
                if (cachedId3V1 != null)
                {
                    fs.Write(cachedId3V1, 0, cachedId3V1.Length);
                }
                else if (source.Id3V1Tag.Exists)
                {
                    source.Id3V1Tag.SaveToStream(fs);
                }

                fs.Close();
            }

            // reuseTime holds UpdateFileTimeOnSave, so the captured times are restored only when
            // updating them is switched off.
            if (!reuseTime)
            {
                File.SetCreationTime(filename, fileMadeTime);
                File.SetLastWriteTime(filename, fileChangedTime);
            }
        }

        /// <summary>
        /// Converts the ID3v2 tag in id3V2CacheName into an APEv2 tag, saves it to apeCacheName and
        /// then splices it into filename through ApplyCachedApe2Tag. When the cache file is absent,
        /// the ID3v2 tag already in filename is used instead.
        /// </summary>
        public static void WriteAPETagToFileFromID3v2Tag(this IMAudioFile source, string filename, string id3V1CacheName,
            string id3V2CacheName, string apeCacheName, bool copyOriginalFields = false)
        {
            bool readOnly = CommonHelpers.FileIsReadOnly(filename);
            bool wasRemoved = false;
            // Read-only rule: throw IOException unless TagSettings allow lifting the attribute and
            // RemoveReadOnlyAttribute reports success. wasRemoved then tells the end of the method
            // to set the attribute again.
            if (readOnly)
            {
                if (source.TagSettings != null)
                {
                    if (source.TagSettings.OverrideReadOnlyAttributeOnSave)
                    {
                        wasRemoved = CommonHelpers.RemoveReadOnlyAttribute(filename);
                    }
                }
                if (!wasRemoved)
                {
                    throw new IOException("File is read only");
                }
            }
            var apeTag = new TagFormats.APEv2.APEv2Tag();
            // Whichever branch runs, filename is loaded exactly once here. With
            // copyOriginalFields, an existing APEv2 tag is first copied whole.
            bool exiting = false;
            var newSource = new IMAudioFile(DefaultTagModes, source.TagSettings, source.CustomFieldMapper);
            if (copyOriginalFields)
            {
                newSource.LoadFile(filename, false);
                if (newSource.GetTags().ApeV2)
                {
                    apeTag.CopyFrom(newSource.APEv2Tag);
                }
                exiting = true;
            }
            if (!exiting)
            {
                newSource.LoadFile(filename, false);
            }
            // Fields that must survive from the file's APEv2 tag are copied in either mode.
            if (newSource.GetTags().ApeV2)
            {
                apeTag.CopyNeededFields(newSource.APEv2Tag);
            }
            // Reloading from the cache replaces newSource's tags, so from here its Id3V2Tag holds
            // the values to write.
            if (File.Exists(id3V2CacheName))
            {
                newSource.LoadFile(id3V2CacheName, false);
            }
            apeTag.ClearFrames();
            if (string.IsNullOrEmpty(apeCacheName))
            {
                // With no APE cache name given, one is derived beside the ID3v2 cache; for
                // example, tags.id3 becomes tags.ape2.
                apeCacheName = Path.ChangeExtension(id3V2CacheName, ".ape2");
            }
            CommonHelpers.SetTagFieldsFromGetter(newSource.Id3V2Tag, apeTag);
            var apeCache = new FileStream(apeCacheName, FileMode.Create);
            apeTag.SaveToStream(apeCache);
            apeCache.Close();
            // Reloads the target so its audio positions describe filename rather than the cache,
            // which ApplyCachedApe2Tag relies on.
            newSource.LoadFile(filename, false);
            ApplyCachedApe2Tag(newSource, filename, id3V1CacheName, apeCacheName);
            if (wasRemoved)
            {
                CommonHelpers.AddReadOnlyAttribute(filename);
            }
        }

        /// <summary>
        /// Loads the ID3v2 cache into a temporary IMAudioFile and hands its Id3V2Tag to the Ogg tag
        /// writer, which writes filename.
        /// </summary>
        public static void WriteOggTagFromId3V2Cache(this IMAudioFile source, string filename, string cacheName, bool copyOriginalFields = false)
        {
            var tempSource = new IMAudioFile(DefaultTagModes, source.TagSettings, source.CustomFieldMapper);
            tempSource.LoadFile(cacheName, false);
            source.OggTag.SaveTag(filename, tempSource.Id3V2Tag);
        }

        /// <summary>
        /// Same as the Ogg writer, with the WMA tag doing the save.
        /// </summary>
        public static void WriteWmaTagFromId3V2Cache(this IMAudioFile source, string filename, string cacheName, bool copyOriginalFields = false)
        {
            var tempSource = new IMAudioFile(DefaultTagModes, source.TagSettings, source.CustomFieldMapper);
            tempSource.LoadFile(cacheName, false);
            source.WmaTag.SaveTag(filename, tempSource.Id3V2Tag);
        }

        /// <summary>
        /// Rebuilds an MP4/M4A file into a temporary file with a new metadata atom made from the
        /// ID3v2 cache. It fixes the sizes of the atoms that enclose that atom and, when needed,
        /// the chunk offsets, then replaces the original with the temporary file.
        /// </summary>
        public static void WriteM4ATagToFileFromID3v2Tag(this IMAudioFile source, string filename, string id3V2CacheName, bool copyOriginalFields = false)
        {
            bool readOnly = CommonHelpers.FileIsReadOnly(filename);
            bool wasRemoved = false;
            if (readOnly)
            {
                if (source.TagSettings != null)
                {
                    if (source.TagSettings.OverrideReadOnlyAttributeOnSave)
                    {
                        wasRemoved = CommonHelpers.RemoveReadOnlyAttribute(filename);
                    }
                }
                if (!wasRemoved)
                {
                    throw new IOException("File is read only");
                }
            }

            bool saved = false;
            var tempSource = new IMAudioFile(DefaultTagModes, source.TagSettings, source.CustomFieldMapper);
            var m4af = new M4AAudioFile();
            var m4af2 = new M4AAudioFile();
            // GetTempFileName creates an empty file, which fs2 below reopens with FileMode.Create
            // and fills.
            string tempfilename = Path.GetTempFileName();
            // moveAtoms, isLess and diffSize carry the meta atom's size change from the copy pass
            // into the chunk-offset pass below.
            bool moveAtoms = false;
            bool isLess = false;
            int diffSize = 0;
            using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                using (FileStream fs2 = new FileStream(tempfilename, FileMode.Create))
                {
                    // The chunk offset table is loaded too, since its entries may have to be
                    // shifted once the meta atom changes size.
                    m4af.LoadStco = true;
                    m4af.LoadFromStream(fs, filename);
                    M4AAtom meta = m4af.MetaAtom;
                    if (meta == null)
                    {
                        // A file without a meta atom gets one created. If that also yields null,
                        // nothing is saved and the original file is not replaced.
                        meta = m4af.CreateMetaAtom();
                    }
                    if (meta != null)
                    {
                        var m4AtagNew = new M4ATag(source.TagSettings, source.CustomFieldMapper);
                        // Reads the current metadata starting 8 bytes into the meta atom, past the
                        // 4-byte size and 4-byte type of the atom header.
                        m4AtagNew.LoadFromStream(fs, filename, SeekOrigin.Begin, (int)meta.Offset + 8);
                        if (File.Exists(id3V2CacheName))
                        {
                            tempSource.LoadFile(id3V2CacheName, false);
                        }
                        CommonHelpers.SetTagFieldsFromGetter(tempSource.Id3V2Tag, m4AtagNew);
                        // When moov comes before mdat, resizing the meta atom inside moov moves
                        // the audio data. The absolute chunk offsets in the stco table then point
                        // to the wrong place and must be rewritten.
                        moveAtoms = !m4af.MoovAtomAppearsAfterMdatAtom;
                        // diffSize is the size change without sign and isLess gives its direction.
                        // Example: an old meta atom of 1,200 bytes and new metadata of 900 give
                        // isLess true and diffSize 300; 900 and 1,200 give isLess false and
                        // diffSize 300.
                        isLess = meta.Size > m4AtagNew.MetaDataSize;
                        if (isLess)
                        {
                            diffSize = meta.Size - m4AtagNew.MetaDataSize;
                        }
                        else
                        {
                            diffSize = m4AtagNew.MetaDataSize - meta.Size;
                        }
                        // The temporary file receives the original bytes up to the meta atom, then
                        // the new metadata, then everything after the old meta atom unchanged.
                        fs.Position = 0;
                        CommonHelpers.CopyStream(fs, fs2, meta.Offset);
                        m4AtagNew.SaveToStream(fs2);
                        fs.Position = meta.Offset + meta.Size;
                        long rest = fs.Length - fs.Position;
                        if (rest > 0)
                        {
                            CommonHelpers.CopyStream(fs, fs2, rest);
                        }
                        // Walks up from meta through each enclosing atom of the original layout.
                        // The ancestors start before meta, so their offsets are the same in the
                        // new file, and each 32-bit big-endian size field there is overwritten
                        // with the old size plus or minus diffSize.
                        M4AAtom parent = meta;
                        while (parent != null)
                        {
                            parent = m4af.ParentAtom(parent);
                            if (parent != null)
                            {
                                fs2.Position = parent.Offset;
                                int newSize;
                                if (isLess)
                                {
                                    newSize = parent.Size - diffSize;
                                }
                                else
                                {
                                    newSize = parent.Size + diffSize;
                                }
                                M4AHelpers.WriteBigEndian(fs2, newSize);
                            }
                        }
                        saved = true;
                    }
                }
            }
            // The rewritten file is reloaded only to learn where its stco atom now lies. The entry
            // values come from the original table, each shifted by diffSize; with isLess and
            // diffSize 300, an entry of 48,000 becomes 47,700.
            if (moveAtoms)
            {
                using (FileStream fs2 = new FileStream(tempfilename, FileMode.Open))
                {
                    fs2.Position = 0;
                    m4af2.LoadStco = true;
                    m4af2.LoadFromStream(fs2, tempfilename);
                    M4ASTCOAtom stco2 = m4af2.M4AstcoAtom;
                    long pos = stco2.Offset;
                    M4ASTCOAtom stco1 = m4af.M4AstcoAtom;
                    fs2.Position = pos;
                    // Skips 8 bytes from the reported atom offset before writing each entry back
                    // as a 32-bit big-endian value.
                    fs2.Position += 8;
                    for (int x = 0; x < stco1.NumberOfEntries; x++)
                    {
                        if (isLess)
                        {
                            stco1.ChunkList[x] = stco1.ChunkList[x] - (uint)diffSize;
                        }
                        else
                        {
                            stco1.ChunkList[x] = stco1.ChunkList[x] + (uint)diffSize;
                        }
                        uint newPos = stco1.ChunkList[x];
                        M4AHelpers.WriteBigEndian(fs2, (int)newPos);
                    }
                }
            }

            // Only after a successful write is the original deleted and the temporary file moved
            // into its name. With UpdateFileTimeOnSave false, the original creation time is first
            // copied onto the temporary file.
            if (saved)
            {
                bool reuseTime = true;
                if (source.TagSettings != null)
                {
                    reuseTime = source.TagSettings.UpdateFileTimeOnSave;
                }
                if (!reuseTime)
                {
                    DateTime fileMadeTime = File.GetCreationTime(filename);
                    File.SetCreationTime(tempfilename, fileMadeTime);
                }

                File.Delete(filename);
                File.Move(tempfilename, filename);
                if (wasRemoved)
                {
                    CommonHelpers.AddReadOnlyAttribute(filename);
                }
            }
        }

        /// <summary>
        /// Turns the ID3v2 cache into a wave tag and saves it with WaveAudioFile.SaveTag. Read-only
        /// handling and the copyOriginalFields branch follow the same steps as the APE writer.
        /// </summary>
        public static void WriteWaveTagFromId3V2Cache(this IMAudioFile source, string filename,
            string cacheName, bool copyOriginalFields = false)
        {
            bool readOnly = CommonHelpers.FileIsReadOnly(filename);
            bool wasRemoved = false;
            if (readOnly)
            {
                if (source.TagSettings != null)
                {
                    if (source.TagSettings.OverrideReadOnlyAttributeOnSave)
                    {
                        wasRemoved = CommonHelpers.RemoveReadOnlyAttribute(filename);
                    }
                }
                if (!wasRemoved)
                {
                    throw new IOException("File is read only");
                }
            }
            var waveSource = new IMAudioFile(DefaultTagModes, source.TagSettings, source.CustomFieldMapper);
            bool exiting = false;
            var newWaveTag = new WaveTag(source.TagSettings, source.CustomFieldMapper);
            if (copyOriginalFields)
            {
                waveSource.LoadFile(filename, false);
                if (waveSource.GetTags().Wave)
                {
                    newWaveTag.CopyFrom(waveSource.WaveTag);
                }
                exiting = true;
            }
            if (!exiting)
            {
                waveSource.LoadFile(filename, false);
            }
            if (waveSource.GetTags().Wave)
            {
                newWaveTag.CopyNeededFields(waveSource.WaveTag);
            }
            // With a cache, waveSource takes its tags from it and may drop the wave integer tags.
            // Without one, both the new tag and the loaded wave tag are cleared, and the fields
            // are then taken from the ID3v2 tag loaded from the file itself.
            if (File.Exists(cacheName))
            {
                waveSource.LoadFile(cacheName, false);
                if (source.TagSettings != null)
                {
                    if (source.TagSettings.ForceClearWaveIntergerTags)
                    {
                        waveSource.ClearWaveIntegerTags();
                    }
                }
            }
            else
            {
                newWaveTag.Clear();
                waveSource.ClearWaveTag();
            }
            CommonHelpers.SetTagFieldsFromGetter(waveSource.Id3V2Tag, newWaveTag);
            bool reuseTime = true;
            if (source.TagSettings != null)
            {
                reuseTime = source.TagSettings.UpdateFileTimeOnSave;
            }
            // wasRemoved is handed to SaveTag instead of setting the read-only attribute again
            // here.
            source.WaveAudioFile.SaveTag(filename, newWaveTag, reuseTime, wasRemoved);
        }

        /// <summary>
        /// Builds a Vorbis comment block for a FLAC file from the ID3v2 cache and saves it through
        /// FlacAudioFile.SaveTag. It also passes along facts about the existing file: padding,
        /// pictures, unknown metadata blocks, and where the raw audio begins.
        /// </summary>
        public static void WriteVorbisTagForFlacFileFromId3V2Cache(this IMAudioFile source, string filename, string cacheName,
            string vendorName, bool copyOriginalFields = false)
        {
            source.Log.SetClassName("IMAudioFile");
            source.Log.Debug(
                string.Format("WriteVorbisTagForFLACFileFromId3v2Cache: {0}, c:{1}", filename, cacheName));
            bool readOnly = CommonHelpers.FileIsReadOnly(filename);
            bool wasRemoved = false;
            if (readOnly)
            {
                if (source.TagSettings != null)
                {
                    if (source.TagSettings.OverrideReadOnlyAttributeOnSave)
                    {
                        wasRemoved = CommonHelpers.RemoveReadOnlyAttribute(filename);
                    }
                }
                if (!wasRemoved)
                {
                    throw new IOException("File is read only");
                }
            }

            bool exiting = false;
            var newVorbisTag = new VorbisTag(source.TagSettings, source.CustomFieldMapper);
            var newSource = new IMAudioFile(DefaultTagModes, source.TagSettings, source.CustomFieldMapper);
            if (copyOriginalFields)
            {
                newSource.LoadFile(filename, false);
                if (newSource.GetTags().Vorbis)
                {
                    newVorbisTag.CopyFrom(newSource.VorbisTag);
                }
                exiting = true;
            }
            if (!exiting)
            {
                newSource.LoadFile(filename, false);
            }

            // These values describe filename and must be read before newSource is reloaded from
            // the cache below.
            bool hasPadding = newSource.FlacAudioFile.HasPadding;
            bool hasPictures = newSource.FlacAudioFile.HasPictures;
            long rawDataStart = newSource.FlacAudioFile.RawDataStart;
            bool hadUnknown = newSource.FlacAudioFile.HasUnknownBlocks;
            int numUnknown = newSource.FlacAudioFile.NumberOfUnknownBlocks;

            if (newSource.GetTags().Vorbis)
            {
                newVorbisTag.CopyNeededFields(newSource.VorbisTag);
            }

            if (File.Exists(cacheName))
            {
                newSource.LoadFile(cacheName, false);
            }

            // RemoveExistingVorbisFieldsOnSave clears the tag before it is refilled.
            // ForceSaveGainTags copies the four ReplayGain values from the cache's TXXX frames,
            // and each becomes an empty string when its frame is missing.
            if (source.TagSettings != null)
            {
                if (source.TagSettings.RemoveExistingVorbisFieldsOnSave)
                {
                    newVorbisTag.ClearTag(true);
                }
                if (source.TagSettings.ForceSaveGainTags)
                {
                    newVorbisTag.SetField("REPLAYGAIN_ALBUM_GAIN",
                                          GetTxxxContent("REPLAYGAIN_ALBUM_GAIN", newSource));
                    newVorbisTag.SetField("REPLAYGAIN_TRACK_GAIN",
                                          GetTxxxContent("REPLAYGAIN_TRACK_GAIN", newSource));
                    newVorbisTag.SetField("REPLAYGAIN_ALBUM_PEAK",
                                          GetTxxxContent("REPLAYGAIN_ALBUM_PEAK", newSource));
                    newVorbisTag.SetField("REPLAYGAIN_TRACK_PEAK",
                                          GetTxxxContent("REPLAYGAIN_TRACK_PEAK", newSource));
                }
            }
            newVorbisTag.ClearOldFields();

            CommonHelpers.SetTagFieldsFromGetter(newSource.Id3V2Tag, newVorbisTag);

            // ForceClearSubtracks runs after the ID3v2 fields were applied, so it overrides any
            // subtracks they set.
            if (source.TagSettings != null)
            {
                if (source.TagSettings.ForceClearSubtracks)
                {
                    newVorbisTag.SetSubtracks(string.Empty);
                }
            }
            bool reuseTime = true;
            if (source.TagSettings != null)
            {
                reuseTime = source.TagSettings.UpdateFileTimeOnSave;
            }
            newVorbisTag.VendorName = vendorName;
            // The ID3v1 flag comes from the caller's source, not from the reloaded newSource.
            source.FlacAudioFile.SaveTag(filename, newVorbisTag, source.Id3V1Tag.Exists, hasPadding, hasPictures,
                                         hadUnknown, rawDataStart, numUnknown, reuseTime, wasRemoved, source.Log);
        }

        /// <summary>
        /// Logs the call and hands filename and the cache name straight to the AIFF file object.
        /// </summary>
        public static void WriteId3TagsForAiffFileFromId3v2Cache(this IMAudioFile source, string filename, string cacheName, bool copyOriginalFields = false)
        {
            source.Log.SetClassName("IMAudioFile");
            source.Log.Debug(
                string.Format("WriteId3TagsForAiffFileFromId3v2Cache: {0}, c:{1}", filename, cacheName));
            source.AiffAudioFile.SaveTags(filename, cacheName);
        }

        /// <summary>
        /// Packs the tags the file holds into bit flags. For FLAC and Ogg: 1 is Vorbis and 2 is
        /// ID3v2. For WMA and M4A: 1 when the native tag exists, else 0. For every other type: 1 is
        /// ID3v1, 2 is ID3v2, 4 is Lyrics3 and 8 is APEv2, so an MP3 with ID3v1 and APEv2 gives 9
        /// and one with all four gives 15.
        /// </summary>
        public static byte PresentTagsAsByte(this IMAudioFile source)
        {
            int result = 0;

            switch (source.ActiveFileType)
            {
                case AudioFileTypes.Flac:
                case AudioFileTypes.Ogg:
                    if (source.VorbisTag.Exists)
                    {
                        result = 1;
                    }
                    if (source.Id3V2Tag.Exists)
                    {
                        result += 2;
                    }
                    return (byte)result;

                default:
                    if (source.Id3V1Tag.Exists)
                    {
                        result = 1;
                    }
                    if (source.Id3V2Tag.Exists)
                    {
                        result += 2;
                    }
                    if (source.Lyrics3Tag.Exists)
                    {
                        result += 4;
                    }
                    if (source.APEv2Tag.Exists)
                    {
                        result += 8;
                    }
                    return (byte)result;

                case AudioFileTypes.Wma:
                    if (!source.WmaTag.Exists)
                    {
                        return 0;
                    }
                    return 1;
                case AudioFileTypes.M4A:
                    if (!source.M4ATag.Exists)
                    {
                        return 0;
                    }
                    return 1;
            }
        }

        /// <summary>
        /// Reads the ID3v2, ID3v1 and Lyrics3 cache files into byte arrays and passes them to
        /// DoWriteId3TagsForMpegFileFromId3V2Cache. A missing ID3v2 or ID3v1 cache falls back to
        /// the source's current tag serialized in memory; a missing Lyrics3 cache gives null.
        /// </summary>
        public static void WriteId3TagsForMpegFileFromId3v2Cache(this IMAudioFile source, string filename, string id3V2CacheName, string id3V1CacheName, string lyrics3CacheName, bool clearId3V1 = false)
        {
            byte[] tempId3V2Tag = null;
            byte[] tempId3V1Tag = null;
            if (File.Exists(id3V2CacheName))
            {
                var id3V2Cache = new FileStream(id3V2CacheName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                tempId3V2Tag = new byte[id3V2Cache.Length];
                id3V2Cache.Read(tempId3V2Tag, 0, tempId3V2Tag.Length);
                id3V2Cache.Close();
            }
            else if (source.Id3V2Tag.Exists)
            {
                var ms = new MemoryStream();
                source.SaveId3V2Cache(ms);
                ms.Position = 0;
                tempId3V2Tag = new byte[ms.Length];
                ms.Read(tempId3V2Tag, 0, tempId3V2Tag.Length);
                ms.Close();
            }
            byte[] tempLyrics3V2Tag = null;
            if (File.Exists(lyrics3CacheName))
            {
                var lrCache = new FileStream(lyrics3CacheName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                tempLyrics3V2Tag = new byte[lrCache.Length];
                lrCache.Read(tempLyrics3V2Tag, 0, tempLyrics3V2Tag.Length);
                lrCache.Close();
            }
            if (File.Exists(id3V1CacheName))
            {
                var id3V1Cache = new FileStream(id3V1CacheName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                tempId3V1Tag = new byte[id3V1Cache.Length];
                id3V1Cache.Read(tempId3V1Tag, 0, tempId3V1Tag.Length);
                id3V1Cache.Close();
                // An ID3v1 cache that CheckEmptyId3V1Tag reports as empty becomes null, so no
                // ID3v1 tag is written.
                if (CommonHelpers.CheckEmptyId3V1Tag(tempId3V1Tag))
                {
                    tempId3V1Tag = null;
                }
            }
            else if (source.Id3V1Tag.Exists)
            {
                var ms = new MemoryStream();
                source.SaveId3V1Cache(ms);
                ms.Position = 0;
                tempId3V1Tag = new byte[ms.Length];
                ms.Read(tempId3V1Tag, 0, tempId3V1Tag.Length);
                ms.Close();
            }
            DoWriteId3TagsForMpegFileFromId3V2Cache(source, filename, tempId3V2Tag, tempId3V1Tag, tempLyrics3V2Tag, clearId3V1);
        }

        /// <summary>
        /// Writes the given tag images around the audio of filename, either in place or by
        /// rebuilding. source must describe the file as it is on disk, since the existing ID3v2
        /// size, the audio positions and APEv2/ID3v1 presence all come from it. A null array counts
        /// as length zero, and that tag is not written.
        /// </summary>
        private static void DoWriteId3TagsForMpegFileFromId3V2Cache(IMAudioFile source, string filename,
            byte[] id3V2Cache, byte[] id3V1Cache, byte[] lyrics3V2Cache, bool clearId3V1)
        {
            int id3V2Length = 0;
            int id3V1Length = 0;
            int lyricsLength = 0;
            if (id3V2Cache != null)
            {
                id3V2Length = id3V2Cache.Length;
            }
            if (id3V1Cache != null)
            {
                id3V1Length = id3V1Cache.Length;
            }
            if (lyrics3V2Cache != null)
            {
                lyricsLength = lyrics3V2Cache.Length;
            }

            bool reuseTime = true;
            if (source.TagSettings != null)
            {
                reuseTime = source.TagSettings.UpdateFileTimeOnSave;
            }

            bool readOnly = CommonHelpers.FileIsReadOnly(filename);
            bool wasRemoved = false;
            if (readOnly)
            {
                if (source.TagSettings != null)
                {
                    if (source.TagSettings.OverrideReadOnlyAttributeOnSave)
                    {
                        wasRemoved = CommonHelpers.RemoveReadOnlyAttribute(filename);
                    }
                }
                if (!wasRemoved)
                {
                    throw new IOException("File is read only");
                }
            }

            // A new ID3v2 image no longer than the existing tag fits in its space and is written
            // in place; a longer one forces a rebuild. Example: an existing 4,096-byte tag with a
            // 3,000-byte cache stays in place, while a 5,000-byte cache triggers a rebuild.
            bool needsRebuild = false;
            int cachedPaddingSize = 0;
            long id3V2TotalSize = source.Id3V2Tag.Size;

            long id3V2Size = source.Id3V2Tag.Size;
            if (id3V2Length < id3V2Size)
            {
                needsRebuild = false;
            }
            else
            {
                if (id3V2Size == id3V2Length)
                {
                    if (lyricsLength > 0)
                    {
                        if (lyricsLength < cachedPaddingSize)
                        {
                            needsRebuild = true;
                        }
                    }
                }
                else
                {
                    needsRebuild = true;
                }
            }
            // If the file has an ID3v1 tag and no new one is supplied, or clearId3V1 is set, a
            // rebuild is chosen as well.
            if (!needsRebuild && source.Id3V1Tag.Exists)
            {
                if (id3V1Length == 0 || clearId3V1)
                {
                    needsRebuild = true;
                }
            }
            // Times are taken before any write so they can be put back at the end when updating
            // them is switched off.
            DateTime fileMadeTime = File.GetCreationTime(filename);
            DateTime fileChangedTime = File.GetLastWriteTime(filename);
            if (needsRebuild)
            {
                byte[] audioData = null;
                // Audio larger than MAXIMUM_REBUILD_SIZE is streamed from the original into a
                // temporary file that later replaces it. Smaller audio is buffered in memory and
                // filename itself is recreated.
                bool canHoldAudio = source.AudioDataSize > MAXIMUM_REBUILD_SIZE;
                string targetfilename = filename;
                if (!canHoldAudio)
                {
                    var fs = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite) { Position = source.AudioStartPosition };
                    audioData = new byte[source.AudioDataSize];
                    fs.Read(audioData, 0, audioData.Length);
                    fs.Close();
                }
                else
                {
                    targetfilename = Path.GetTempFileName();
                }
                var fs1 = new FileStream(targetfilename, FileMode.Create);
                // Zero-fills 2,048 bytes, then writes the cache over them after
                // UpdateId3V2HeaderWithPaddingSize has set its header size to SizeOnDisc plus
                // 2,048. It then moves to the header's SizeOnDisc, where the audio is written
                // next.
                if (id3V2Length > 0 && id3V2Cache != null)
                {
                    var header = new Id3V2InternalHeader();
                    header.LoadFromBuffer(id3V2Cache);
                    var anotherCopy = new byte[2048];
                    header.UpdateHeaderSize(header.SizeOnDisc + 2048);
                    UpdateId3V2HeaderWithPaddingSize(id3V2Cache, header);
                    fs1.Write(anotherCopy, 0, anotherCopy.Length);
                    fs1.Position = 0;
                    fs1.Write(id3V2Cache, 0, id3V2Cache.Length);
                    fs1.Position = header.SizeOnDisc;
                }
                if (canHoldAudio)
                {
                    var fs2 = new FileStream(filename, FileMode.Open) { Position = source.AudioStartPosition };
                    CommonHelpers.CopyStream(fs2, fs1, source.AudioDataSize);
                    fs2.Close();
                }
                else
                {
                    fs1.Write(audioData, 0, audioData.Length);
                }
                // An existing APEv2 tag is written after the audio. Unless
                // DoNotClearApeTagsWhenSavingId3v2 is set, all its items except ReplayGain are
                // cleared first.
                if (source.APEv2Tag.Exists)
                {
                    if (source.TagSettings == null || !source.TagSettings.DoNotClearApeTagsWhenSavingId3v2)
                    {
                        source.APEv2Tag.ClearAllExceptReplayGain();
                    }
                    source.APEv2Tag.SaveToStream(fs1);
                }
                if (lyricsLength > 0 && lyrics3V2Cache != null)
                {
                    fs1.Write(lyrics3V2Cache, 0, lyrics3V2Cache.Length);
                }
                if (id3V1Length > 0 && id3V1Cache != null)
                {
                    fs1.Write(id3V1Cache, 0, id3V1Cache.Length);
                }
                fs1.Close();
                // Only the streaming path wrote to a temporary file, which now replaces the
                // original.
                if (canHoldAudio)
                {
                    File.Delete(filename);
                    File.Move(targetfilename, filename);
                }
            }
            else
            {
                // In place, the old tag area of id3V2TotalSize bytes is zeroed and the new image
                // written at its start, with a header that declares the whole area minus the
                // 10-byte header. Example: a 4,096-byte area and a 3,000-byte cache give a
                // declared size of 4,086 and 1,096 zero bytes after the cache. Without a new ID3v2
                // image, the old tag area is not touched.
                var fs = new FileStream(filename, FileMode.Open, FileAccess.Write, FileShare.ReadWrite);
                if (id3V2Length > 0 && id3V2Cache != null)
                {
                    var emptyTagBuffer = new byte[id3V2TotalSize];
                    fs.Write(emptyTagBuffer, 0, emptyTagBuffer.Length);
                    fs.Position = 0;
                    var header = new Id3V2InternalHeader();
                    header.LoadFromBuffer(id3V2Cache);
                    header.UpdateHeaderSize((int)id3V2TotalSize - 10);
                    UpdateId3V2HeaderWithPaddingSize(id3V2Cache, header);
                    fs.Write(id3V2Cache, 0, id3V2Cache.Length);
                }
                // Trailing tags are rewritten from the end of the audio in the order APEv2,
                // Lyrics3, ID3v1, and SetLength cuts off whatever remained of the old tail.
                fs.Position = source.AudioEndPosition;
                if (source.APEv2Tag.Exists)
                {
                    source.APEv2Tag.SaveToStream(fs);
                }
                if (lyricsLength > 0 && lyrics3V2Cache != null)
                {
                    fs.Write(lyrics3V2Cache, 0, lyrics3V2Cache.Length);
                }
                if (id3V1Length > 0 && id3V1Cache != null)
                {
                    fs.Write(id3V1Cache, 0, id3V1Cache.Length);
                }
                fs.SetLength(fs.Position);
                fs.Close();
            }

            if (!reuseTime)
            {
                File.SetCreationTime(filename, fileMadeTime);
                File.SetLastWriteTime(filename, fileChangedTime);
            }

            // The attribute is set again only when this method removed it.
            if (wasRemoved)
            {
                CommonHelpers.AddReadOnlyAttribute(filename);
            }
        }

        /// <summary>
        /// Serializes the updated header and copies its first 10 bytes over the start of
        /// id3V2Cache, so the image written to disk declares the new size. id3V2Cache is changed in
        /// place and must be at least 10 bytes long.
        /// </summary>
        private static void UpdateId3V2HeaderWithPaddingSize(byte[] id3V2Cache, Id3V2InternalHeader header)
        {
            using (var stream = new MemoryStream())
            {
                header.SaveToStream(stream);
                var headerBytes = new byte[10];
                stream.Position = 0;
                stream.Read(headerBytes, 0, headerBytes.Length);
                for (int i = 0; i < headerBytes.Length; i++)
                {
                    id3V2Cache[i] = headerBytes[i];
                }
            }
        }

        /// <summary>
        /// Stream form of the file-based overload. An empty stream means there is no cache for that
        /// tag, and non-empty streams are read from position 0. The streams are not closed here, so
        /// the caller keeps them.
        /// </summary>
        public static void WriteId3TagsForMpegFileFromId3v2Cache(this IMAudioFile source, string filename,
                                                             Stream id3V2CacheStream, Stream id3V1CacheStream,
                                                             Stream lyrics3CacheStream, bool clearId3V1 = false)
        {
            byte[] tempId3V2Tag = null;
            byte[] tempId3V1Tag = null;
            // The ID3v2 fallback to the source's own tag works as in the file-based overload.
            if (id3V2CacheStream.Length > 0)
            {
                id3V2CacheStream.Position = 0;
                tempId3V2Tag = new byte[id3V2CacheStream.Length];
                id3V2CacheStream.Read(tempId3V2Tag, 0, tempId3V2Tag.Length);
            }
            else if (source.Id3V2Tag.Exists)
            {
                var ms = new MemoryStream();
                source.SaveId3V2Cache(ms);
                ms.Position = 0;
                tempId3V2Tag = new byte[ms.Length];
                ms.Read(tempId3V2Tag, 0, tempId3V2Tag.Length);
                ms.Close();
            }
            byte[] tempLyrics3V2Tag = null;
            if (lyrics3CacheStream.Length > 0)
            {
                lyrics3CacheStream.Position = 0;
                tempLyrics3V2Tag = new byte[lyrics3CacheStream.Length];
                lyrics3CacheStream.Read(tempLyrics3V2Tag, 0, tempLyrics3V2Tag.Length);
            }
            if (id3V1CacheStream.Length > 0)
            {
                id3V1CacheStream.Position = 0;
                tempId3V1Tag = new byte[id3V1CacheStream.Length];
                id3V1CacheStream.Read(tempId3V1Tag, 0, tempId3V1Tag.Length);
                // As in the file-based overload, an empty ID3v1 image is dropped so no ID3v1 tag
                // is written.
                if (CommonHelpers.CheckEmptyId3V1Tag(tempId3V1Tag))
                {
                    tempId3V1Tag = null;
                }
            }
            else if (source.Id3V1Tag.Exists)
            {
                var ms = new MemoryStream();
                source.SaveId3V1Cache(ms);
                ms.Position = 0;
                tempId3V1Tag = new byte[ms.Length];
                ms.Read(tempId3V1Tag, 0, tempId3V1Tag.Length);
                ms.Close();
            }
            DoWriteId3TagsForMpegFileFromId3V2Cache(source, filename, tempId3V2Tag, tempId3V1Tag, tempLyrics3V2Tag, clearId3V1);
        }
    }
}
