/*
 * Finds a Lyrics3 v2 block by reading the 15 bytes before a given position, which must hold six
 * size digits and "LYRICS200". It then walks back to LYRICSBEGIN and parses the fields into an
 * in-memory frame list. Six properties map to Lyrics3 keys through getString and setString, and
 * all other interface members return fixed empty values or ignore their input. SaveToStream
 * rebuilds a whole block, with its own IND field and size footer, from the list at the stream's
 * current position. Exists, Size and OffsetInStream only mean something after LoadFromStream.
 */
using ZalreLia.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace ZalreLia.TagFormats.Lyrics3
{
    public class Lyrics3Tag : IBaseTag, ZalreLia.Abstractions.Interfaces.ITagPropertyGetter, ZalreLia.Abstractions.Interfaces.ITagPropertySetter, ZalreLia.Abstractions.Interfaces.ITagDictionary
    {
        /// <summary>
        /// Set by LoadFromStream when a footer was found and its size parsed; Clear resets it.
        /// </summary>
        private bool exists;
        /// <summary>
        /// After a successful load this counts the whole block, from LYRICSBEGIN through the
        /// 15-byte footer.
        /// </summary>
        private int tagSize;
        /// <summary>
        /// Stream position of LYRICSBEGIN, where decoding starts.
        /// </summary>
        private int offsetInStream;

        private string getFrameName(Stream stream)
        {
            // Bytes not filled by a short read stay zero, so a key cut off at the end of the
            // stream decodes with '\0' characters and fails isValidFrame.
            byte[] bytes = new byte[3];
            stream.Read(bytes, 0, bytes.Length);
            return Encoding.ASCII.GetString(bytes);
        }

        private int getFrameSize(Stream stream)
        {
            byte[] sizeBytes = new byte[5];
            stream.Read(sizeBytes, 0, sizeBytes.Length);
            string sizeStr = Encoding.ASCII.GetString(sizeBytes);
            int size = 0;
            // TryParse leaves size at 0 for non-digit text, and the caller skips sizes that are
            // not positive; "00012" gives 12.
            int.TryParse(sizeStr, out size);
            return size;
        }

        private bool isValidFrame(string key)
        {
            // Exact, case-sensitive match against these eight keys, so "lyr" is rejected.
            List<string> validKeys = new List<string> { "IND", "LYR", "INF", "AUT", "EAL", "EAR", "ETT", "IMG" };
            if (validKeys.IndexOf(key) != -1)
            {
                return true;
            }
            return false;
        }

        private void internalDecode(Stream stream)
        {
            // Frames from an earlier load or from setters are discarded first.
            frames.Clear();
            string beginOfStream = "LYRICSBEGIN";
            //move to after LYRICSBEGIN
            stream.Seek(beginOfStream.Length, SeekOrigin.Current);
            // Reads up to the 15-byte footer, which starts at offsetInStream + tagSize - 15. An
            // unknown key consumes only its three bytes and the loop tries the next three; a known
            // key with size 0 consumes eight bytes and adds nothing.
            while (stream.Position < offsetInStream + tagSize - 15)
            {
                string key = getFrameName(stream);
                if (isValidFrame(key) == true)
                {
                    int size = getFrameSize(stream);
                    if (size > 0)
                    {
                        byte[] bytes = new byte[size];
                        stream.Read(bytes, 0, bytes.Length);
                        // Encoding.ASCII turns bytes above 127 into '?'. IND is stored like any
                        // other field: "IND00002" followed by "10" gives an IND frame with content
                        // "10".
                        string str = Encoding.ASCII.GetString(bytes);
                        Lyrics3Frame frame = new Lyrics3Frame();
                        frame.Key = key;
                        frame.Content = str;
                        frames.Add(frame);
                    }
                }
            }
        }

        //From Base Tag

        public void LoadFromStream(Stream stream, string filename, SeekOrigin seekOrigin = SeekOrigin.Current, int offset = 0)
        {
            // With the default arguments, the current position is taken as the end of the tag.
            stream.Seek(offset, seekOrigin);
            stream.Seek(-15, SeekOrigin.Current);

            byte[] buffer = new byte[15];
            stream.Read(buffer, 0, buffer.Length);
            string filetag = Encoding.ASCII.GetString(buffer);

            // LYRICS200 may appear anywhere in the 15 bytes, but the size is always read from the
            // first six characters.
            exists = (filetag.IndexOf("LYRICS200") != -1);

            if (exists)
            {
                bool result = int.TryParse(filetag.Substring(0, 6), out tagSize);
                if (result)
                {
                    // The stored size covers LYRICSBEGIN up to the footer, so adding 15 and
                    // seeking back from the footer's end lands on LYRICSBEGIN. A footer
                    // "000123LYRICS200" ending at 1000 gives tagSize 138 and offsetInStream 862,
                    // and decoding stops at 985.
                    tagSize += 15; //Compensate for ending
                    stream.Seek(-tagSize, SeekOrigin.Current);
                    offsetInStream = (int)stream.Position;
                    internalDecode(stream);
                }
                // A failed size parse leaves exists false and tagSize 0. The stream is left
                // wherever reading stopped and is not restored.
                exists = result;
            }
        }

        private bool containsLyrics
        {
            get
            {
                Lyrics3Frame frame = frames.FirstOrDefault(k => k.Key == "LYR");
                // Feeds the first IND flag in SaveToStream.
                if (frame != null && !string.IsNullOrEmpty(frame.Content))
                {
                    return true;
                }
                return false;
            }
        }

        public void SaveToStream(Stream stream)
        {
            // An empty frame list writes nothing at all, not even an empty block.
            if (frames.Count == 0)
            {
                return;
            }

            MemoryStream fileMemory = new MemoryStream();

            byte[] buffer = new byte["LYRICSBEGININD00002".Length];
            buffer = Encoding.ASCII.GetBytes("LYRICSBEGININD00002");
            fileMemory.Write(buffer, 0, buffer.Length);
            // The IND field written here always has length 2: first '1' when an LYR frame with
            // text exists, otherwise '0', then always '0'.
            fileMemory.WriteByte(containsLyrics ? (byte)'1' : (byte)'0');
            fileMemory.WriteByte((byte)'0');

            foreach (Lyrics3Frame frame in frames)
            {
                try
                {
                    // IND frames from the list are skipped because the header above already wrote
                    // one. An exception while writing a frame is swallowed, and the loop goes on
                    // with the next frame.
                    if (frame.Key != "IND")
                    {
                        frame.SaveToStream(fileMemory);
                    }
                }
                catch
                {
                }
            }

            //frames done, finalize the rest
            string tagSize = CommonHelpers.ZeroPadString((int)fileMemory.Length, 6);
            // Six digits counting every byte so far, LYRICSBEGIN and the IND field included; 123
            // becomes "000123". LoadFromStream relies on this count when it seeks back.
            buffer = Encoding.ASCII.GetBytes(tagSize);
            fileMemory.Write(buffer, 0, buffer.Length);
            //LYRICS200
            buffer = Encoding.ASCII.GetBytes("LYRICS200");
            fileMemory.Write(buffer, 0, buffer.Length);

            //copy back our memory stream
            fileMemory.Position = 0;
            // The block is built in memory first so its size is known. It is then written at the
            // target stream's current position, and nothing already there is removed.
            buffer = new byte[fileMemory.Length];
            fileMemory.Read(buffer, 0, buffer.Length);
            stream.Write(buffer, 0, buffer.Length);
        }

        public long OffsetInStream
        {
            get
            {
                // Zero before any successful load; a failed load leaves the previous value.
                return offsetInStream;
            }
        }

        public bool Exists
        {
            get
            {
                return exists;
            }
        }

        public string Name
        {
            get
            {
                return ("Lyrics3v2");
            }
        }

        public string Version
        {
            get
            {
                return "2.0";
            }
        }

        public long Size
        {
            get
            {
                // Includes the 15-byte footer after a successful load.
                return tagSize;
            }
        }

        public void Clear()
        {
            // Only the frames and exists are reset; Size and OffsetInStream keep their last
            // values.
            frames.Clear();
            exists = false;
        }

        //Tag Getters

        private string getString(string key)
        {
            // Takes the first frame with the key, so after loading duplicate keys the later ones
            // are never read. A missing key gives an empty string, not null.
            Lyrics3Frame frame = frames.FirstOrDefault(k => k.Key == key);
            if (frame == null)
            {
                return string.Empty;
            }
            return frame.Content;
        }

        /// <summary>
        /// Only six properties map to Lyrics3 keys: Artist EAR, Title ETT, Album EAL, Comment INF,
        /// Lyrics LYR and Lyricist AUT. Each has a setter that writes the same key.
        /// </summary>
        public string Artist
        {
            get
            {
                return getString("EAR");
            }
        }

        public string Title
        {
            get
            {
                return getString("ETT");
            }
        }

        public string Album
        {
            get
            {
                return getString("EAL");
            }
        }

        public string Comment
        {
            get
            {
                return getString("INF");
            }
        }

        /// <summary>
        /// Properties without a Lyrics3 key return an empty string on every call. Their setters
        /// below have empty bodies, so values set through them are neither stored nor saved.
        /// </summary>
        public string Genre
        {
            get
            {
                return string.Empty;
            }
        }

        public string ISRC
        {
            get
            {
                return string.Empty;
            }
        }

        public string Lyrics
        {
            get
            {
                return getString("LYR");
            }
        }

        public string Subtitle
        {
            get
            {
                return string.Empty;
            }
        }

        public string AlbumArtist
        {
            get
            {
                return string.Empty;
            }
        }

        public string Remix
        {
            get
            {
                return string.Empty;
            }
        }

        public string ArtistSortOrder
        {
            get
            {
                return string.Empty;
            }
        }

        public string AlbumSortOrder
        {
            get
            {
                return string.Empty;
            }
        }

        public string TitleSortOrder
        {
            get
            {
                return string.Empty;
            }
        }

        public string BandOrchestra
        {
            get
            {
                return string.Empty;
            }
        }

        public string Biography
        {
            get
            {
                return string.Empty;
            }
        }

        public string Bpm
        {
            get
            {
                return string.Empty;
            }
        }

        public string Composer
        {
            get
            {
                return string.Empty;
            }
        }

        public string Conductor
        {
            get
            {
                return string.Empty;
            }
        }

        public string Copyright
        {
            get
            {
                return string.Empty;
            }
        }

        public string EncodedBy
        {
            get
            {
                return string.Empty;
            }
        }

        public string Lyricist
        {
            get
            {
                return getString("AUT");
            }
        }

        public string Mood
        {
            get
            {
                return string.Empty;
            }
        }

        public string OriginalFilename
        {
            get
            {
                return string.Empty;
            }
        }

        public string Preference
        {
            get
            {
                return string.Empty;
            }
        }

        public string Publisher
        {
            get
            {
                return string.Empty;
            }
        }

        public string Situation
        {
            get
            {
                return string.Empty;
            }
        }

        public string Studio
        {
            get
            {
                return string.Empty;
            }
        }

        public string Tempo
        {
            get
            {
                return string.Empty;
            }
        }

        public string OriginalTitle
        {
            get
            {
                return string.Empty;
            }
        }

        public string OriginalArtist
        {
            get
            {
                return string.Empty;
            }
        }

        public string ArtistUrl
        {
            get
            {
                return string.Empty;
            }
        }

        public string AudioFileUrl
        {
            get
            {
                return string.Empty;
            }
        }

        public string OriginalLyricist
        {
            get
            {
                return string.Empty;
            }
        }

        public string Language
        {
            get
            {
                return string.Empty;
            }
        }

        public string PartOfSeries
        {
            get
            {
                return string.Empty;
            }
        }

        public string Subtracks
        {
            get
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Numeric fields without a Lyrics3 key report -1.
        /// </summary>
        public int CurrentTrack
        {
            get
            {
                return -1;
            }
        }

        public int TotalTracks
        {
            get
            {
                return -1;
            }
        }

        public int CurrentCd
        {
            get
            {
                return -1;
            }
        }

        public int TotalCds
        {
            get
            {
                return -1;
            }
        }

        public int Rating
        {
            get
            {
                return -1;
            }
        }

        /// <summary>
        /// Returns null, not an empty sequence, so callers must check before enumerating; SetRating
        /// ignores its argument.
        /// </summary>
        public IEnumerable<ZalreLia.Abstractions.Interfaces.IId3V2POPMFrame> Ratings
        {
            get
            {
                return null;
            }
        }

        public int Obscure
        {
            get
            {
                return -1;
            }
        }

        /// <summary>
        /// Always ReleaseTypes.None; SetReleaseType stores nothing.
        /// </summary>
        public ZalreLia.Abstractions.Types.ReleaseTypes ReleaseType
        {
            get
            {
                return ZalreLia.Abstractions.Types.ReleaseTypes.None;
            }
        }

        public ZalreLia.Abstractions.Types.TrackQuality Quality
        {
            get
            {
                return ZalreLia.Abstractions.Types.TrackQuality.NotAssigned;
            }
        }

        public string AlbumSubtitle
        {
            get
            {
                return string.Empty;
            }
        }

        public string Media
        {
            get
            {
                return string.Empty;
            }
        }

        public string SoftwareSettings
        {
            get
            {
                return string.Empty;
            }
        }

        public string AlbumArtistSortOrder
        {
            get
            {
                return string.Empty;
            }
        }

        public string CustomTagField1
        {
            get
            {
                return string.Empty;
            }
        }

        public string CustomTagField2
        {
            get
            {
                return string.Empty;
            }
        }

        public string CustomTagField3
        {
            get
            {
                return string.Empty;
            }
        }

        public string CustomTagField4
        {
            get
            {
                return string.Empty;
            }
        }

        public string CustomTagField5
        {
            get
            {
                return string.Empty;
            }
        }

        public string CustomTagField6
        {
            get
            {
                return string.Empty;
            }
        }

        public string CustomTagField7
        {
            get
            {
                return string.Empty;
            }
        }

        public string CustomTagField8
        {
            get
            {
                return string.Empty;
            }
        }

        public string CustomTagField9
        {
            get
            {
                return string.Empty;
            }
        }

        public string CustomTagField10
        {
            get
            {
                return string.Empty;
            }
        }

        public string InitialKey
        {
            get
            {
                return string.Empty;
            }
        }

        public string Albumversion
        {
            get
            {
                return string.Empty;
            }
        }

        public string ContentGroupDescription
        {
            get
            {
                return string.Empty;
            }
        }

        public string CommercialUrl
        {
            get
            {
                return string.Empty;
            }
        }

        public string RadioStationUrl
        {
            get
            {
                return string.Empty;
            }
        }

        public string PublisherUrl
        {
            get
            {
                return string.Empty;
            }
        }

        public string InvolvedPeoples
        {
            get
            {
                return string.Empty;
            }
        }

        public string MusicianCreditsList
        {
            get
            {
                return string.Empty;
            }
        }

        public string Owner
        {
            get
            {
                return string.Empty;
            }
        }

        public string ProducedNotice
        {
            get
            {
                return string.Empty;
            }
        }

        public string CatalogNumber
        {
            get
            {
                return string.Empty;
            }
        }

        public string MultipleArtists
        {
            get
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Each date getter builds a new default IMDate on every call; the date setters store
        /// nothing.
        /// </summary>
        public ZalreLia.Abstractions.Structs.IMDate OriginalRecordingDate
        {
            get
            {
                return new ZalreLia.Abstractions.Structs.IMDate();
            }
        }

        public ZalreLia.Abstractions.Structs.IMDate RecordingDate
        {
            get
            {
                return new ZalreLia.Abstractions.Structs.IMDate();
            }
        }

        public ZalreLia.Abstractions.Structs.IMDate TaggingTime
        {
            get
            {
                return new ZalreLia.Abstractions.Structs.IMDate();
            }
        }

        public ZalreLia.Abstractions.Structs.IMDate ReleaseDate
        {
            get
            {
                return new ZalreLia.Abstractions.Structs.IMDate();
            }
        }

        public string Puid
        {
            get
            {
                return string.Empty;
            }
        }

        public string MusicBrainzArtistId
        {
            get
            {
                return string.Empty;
            }
        }

        public string MusicBrainzAlbumId
        {
            get
            {
                return string.Empty;
            }
        }

        public string MusicBrainzRecordingId
        {
            get
            {
                return string.Empty;
            }
        }

        public string DiscogsReleaseId
        {
            get
            {
                return string.Empty;
            }
        }

        public string DiscogsArtistId
        {
            get
            {
                return string.Empty;
            }
        }

        public string AcoustIdFingerprint
        {
            get
            {
                return string.Empty;
            }
        }

        public string AcoustId
        {
            get
            {
                return string.Empty;
            }
        }

        public string AccurateRipId
        {
            get
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Null, not an empty list; SetPictures ignores what it is given.
        /// </summary>
        public List<ZalreLia.Abstractions.Types.IMPictureFrame> Pictures
        {
            get
            {
                return null;
            }
        }

        //Tag Setters

        private void setString(string key, string content)
        {
            // Updates only the first frame with the key, or appends a new frame at the end, so a
            // new key is saved after the existing frames. Content is stored as given, null
            // included.
            Lyrics3Frame frame = frames.FirstOrDefault(k => k.Key == key);
            if (frame != null)
            {
                frame.Content = content;
            }
            else
            {
                frame = new Lyrics3Frame();
                frame.Key = key;
                frame.Content = content;
                frames.Add(frame);
            }
        }

        public void SetArtist(string artist)
        {
            setString("EAR", artist);
        }

        public void SetTitle(string title)
        {
            setString("ETT", title);
        }

        public void SetAlbum(string album)
        {
            setString("EAL", album);
        }

        public void SetComment(string comment)
        {
            setString("INF", comment);
        }

        /// <summary>
        /// Empty body: no genre key is among those isValidFrame accepts, so the value is dropped.
        /// </summary>
        public void SetGenre(string genre)
        {

        }

        public void SetISRC(string isrc)
        {

        }

        public void SetLyrics(string lyrics)
        {
            setString("LYR", lyrics);
        }

        public void SetSubtitle(string subtitle)
        {

        }

        public void SetAlbumArtist(string albumArtist)
        {

        }

        public void SetRemix(string remix)
        {

        }

        public void SetArtistSortOrder(string artistSortOrder)
        {

        }

        public void SetAlbumSortOrder(string albumSortOrder)
        {

        }

        public void SetTitleSortOrder(string titleSortOrder)
        {

        }

        public void SetBandOrchestra(string bandOrchestra)
        {

        }

        public void SetBiography(string biography)
        {

        }

        public void SetBpm(string bpm)
        {

        }

        public void SetComposer(string composer)
        {

        }

        public void SetConductor(string conductor)
        {

        }

        public void SetCopyright(string copyright)
        {

        }

        public void SetEncodedBy(string encodedBy)
        {

        }

        public void SetLyricist(string lyricist)
        {
            setString("AUT", lyricist);
        }

        public void SetMood(string mood)
        {

        }

        public void SetOriginalFilename(string originalFilename)
        {

        }

        public void SetPreference(string preference)
        {

        }

        public void SetPublisher(string publisher)
        {

        }

        public void SetSituation(string situation)
        {

        }

        public void SetStudio(string studio)
        {

        }

        public void SetTempo(string tempo)
        {

        }

        public void SetOriginalTitle(string originalTitle)
        {

        }

        public void SetOriginalArtist(string originalArtist)
        {

        }

        public void SetArtistUrl(string artistUrl)
        {

        }

        public void SetAudioFileUrl(string audioFileUrl)
        {

        }

        public void SetOriginalLyricist(string originalLyricist)
        {

        }

        public void SetLanguage(string language)
        {

        }

        public void SetPartOfSeries(string partOfSeries)
        {

        }

        public void SetSubtracks(string subtracks)
        {

        }

        /// <summary>
        /// Track and disc numbers are dropped, which matches the -1 reported by CurrentTrack and
        /// CurrentCd.
        /// </summary>
        public void SetTrack(ZalreLia.Abstractions.Structs.IMTrackNumber track)
        {

        }

        public void SetCD(ZalreLia.Abstractions.Structs.IMTrackNumber cd)
        {

        }

        public void SetRating(IEnumerable<ZalreLia.Abstractions.Interfaces.IId3V2POPMFrame> ratings)
        {

        }

        public void SetObscure(int obscure)
        {

        }

        public void SetReleaseType(ZalreLia.Abstractions.Types.ReleaseTypes releaseType)
        {

        }

        public void SetQuality(ZalreLia.Abstractions.Types.TrackQuality quality)
        {

        }

        public void SetAlbumSubtitle(string albumSubtitle)
        {

        }

        public void SetMedia(string media)
        {

        }

        public void SetSoftwareSettings(string softwareSettings)
        {

        }

        public void SetAlbumArtistSortOrder(string albumArtistSortOrder)
        {

        }

        public void SetCustomTagField1(string customTagField1)
        {

        }

        public void SetCustomTagField2(string customTagField2)
        {

        }

        public void SetCustomTagField3(string customTagField3)
        {

        }

        public void SetCustomTagField4(string customTagField4)
        {

        }

        public void SetCustomTagField5(string customTagField5)
        {

        }

        public void SetCustomTagField6(string customTagField6)
        {

        }

        public void SetCustomTagField7(string customTagField7)
        {

        }

        public void SetCustomTagField8(string customTagField8)
        {

        }

        public void SetCustomTagField9(string customTagField9)
        {

        }

        public void SetCustomTagField10(string customTagField10)
        {

        }

        public void SetInitialKey(string initialKey)
        {

        }

        public void SetAlbumversion(string albumversion)
        {

        }

        public void SetContentGroupDescription(string contentGroupDescription)
        {

        }

        public void SetCommercialUrl(string commercialUrl)
        {

        }

        public void SetRadioStationUrl(string radioStationUrl)
        {

        }

        public void SetPublisherUrl(string publisherUrl)
        {

        }

        public void SetInvolvedPeoples(string involvedPeoples)
        {

        }

        public void SetMusicianCreditsList(string musicianCreditsList)
        {

        }

        public void SetOwner(string owner)
        {

        }

        public void SetProducedNotice(string producedNotice)
        {

        }

        public void SetCatalogNumber(string catalogNumber)
        {

        }

        public void SetMultipleArtists(string multipleArtists)
        {

        }

        public void SetOriginalRecordingDate(ZalreLia.Abstractions.Structs.IMDate originalRecordingDate)
        {

        }

        public void SetRecordingDate(ZalreLia.Abstractions.Structs.IMDate recordingDate)
        {

        }

        public void SetTaggingTime(ZalreLia.Abstractions.Structs.IMDate taggingTime)
        {

        }

        public void SetReleaseDate(ZalreLia.Abstractions.Structs.IMDate releaseDate)
        {

        }

        public void SetPuid(string puid)
        {

        }

        public void SetMusicBrainzArtistId(string musicBrainzArtistId)
        {

        }

        public void SetMusicBrainzAlbumId(string musicBrainzAlbumId)
        {

        }

        public void SetDiscogsReleaseId(string id)
        {

        }

        public void SetDiscogsArtistId(string id)
        {

        }

        public void SetMusicBrainzRecordingId(string musicBrainzRecordingId)
        {

        }

        public void SetAcoustIdFingerprint(string acoustIdFingerprint)
        {

        }

        public void SetAcoustId(string acoustId)
        {

        }

        public void SetAccurateRipId(string accurateRipId)
        {

        }

        public void SetPictures(List<ZalreLia.Abstractions.Types.IMPictureFrame> pictures)
        {

        }

        /// <summary>
        /// Builds a new list of new PlainTagFrame objects on each call, in list order and including
        /// any loaded IND or IMG frame; changes to the result do not reach the tag.
        /// </summary>
        public List<ZalreLia.Abstractions.Models.PlainTagFrame> Frames
        {
            get
            {
                List<ZalreLia.Abstractions.Models.PlainTagFrame> results = new List<ZalreLia.Abstractions.Models.PlainTagFrame>();
                foreach (Lyrics3Frame frame in frames)
                {
                    results.Add(new ZalreLia.Abstractions.Models.PlainTagFrame(frame.Key, frame.Content, false));
                }
                return results;
            }
        }

        /// <summary>
        /// The only store of tag data: LoadFromStream fills it, setters add to it, and SaveToStream
        /// and the getters read it.
        /// </summary>
        private List<Lyrics3Frame> frames = new List<Lyrics3Frame>();

        public Lyrics3Tag()
        {

        }
    }
}
