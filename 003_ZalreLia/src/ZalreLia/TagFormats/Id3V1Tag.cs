/*
 * Reads and writes the fixed 128-byte ID3v1 block at the end of a stream, keeping each field in
 * its own frame object. LoadFromStream seeks to the last 128 bytes and checks for the "TAG"
 * marker. It then splits the rest into title, artist, album, year, comment, an optional track and
 * genre, choosing between versions 1.0 and 1.1 from the comment's 29th byte. SaveToStream writes
 * the same layout back at the stream's current position, padding or cutting each field to its
 * width. The other properties return empty, -1, null or default values, and their setters mostly
 * throw NotImplementedException.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using ZalreLia.Abstractions.Interfaces;
using ZalreLia.Abstractions.Structs;
using ZalreLia.Abstractions.Types;
using ZalreLia.Interfaces;

namespace ZalreLia.TagFormats
{
    public class Id3V1Tag : IBaseTag, ITagPropertyGetter, ITagPropertySetter, ITagDictionary
    {
        /// <summary>
        /// Each frame normalizes its own input. yearFrame and trackFrame hold ints where 0 or below
        /// means absent, with -1 after a reset. genreFrame keeps its text and byte index in step.
        /// </summary>
        private readonly Id3V1TextFrame titleFrame = new Id3V1TextFrame();
        private readonly Id3V1TextFrame artistFrame = new Id3V1TextFrame();
        private readonly Id3V1TextFrame albumFrame = new Id3V1TextFrame();
        private readonly Id3V1ValueFrame yearFrame = new Id3V1ValueFrame();
        private readonly Id3V1TextFrame commentFrame = new Id3V1TextFrame();
        private readonly Id3V1ValueFrame trackFrame = new Id3V1ValueFrame();
        private readonly Id3V1GenreFrame genreFrame = new Id3V1GenreFrame();


        #region Constants

        /// <summary>
        /// 3 marker bytes + 30 title + 30 artist + 30 album + 4 year + 30 comment + 1 genre = 128.
        /// LoadFromStream seeks back this far from the end, and SaveToStream writes exactly this
        /// many bytes.
        /// </summary>
        private const int TAG_SIZE = 128;
        private const string TAG_ID = "TAG";

        #endregion

        #region Private fields

        /// <summary>
        /// Both values are set only when LoadFromStream finds the marker. Major becomes 1, and
        /// minor becomes 1 when the comment slot carries a track and 0 otherwise. On a fresh
        /// instance both are 0, so Version reads "0.0".
        /// </summary>
        int majorVersion;
        int minorVersion;

        #endregion

        #region Private methods

        /// <summary>
        /// Always returns exactly length characters: source is copied over a run of NUL characters,
        /// so shorter input is NUL-padded and longer input is cut. For example, ("Abc", 5) gives
        /// "Abc" followed by two NULs, and ("abcdef", 4) gives "abcd".
        /// </summary>
        private string TrimToLength(string source, int length)
        {
            StringBuilder b = new StringBuilder();
            for (int i = 0; i < length; i++)
            {
                b.Append("\0");
            }
            // The break after index length - 1 stops the copy at the preset length, which is what
            // cuts long input.
            for (int i = 0; i < source.Length; i++)
            {
                b[i] = source[i];
                if (i == (length - 1))
                {
                    break;
                }
            }
            return b.ToString();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Resets the frames and then reads the last 128 bytes, so the stream must be seekable and
        /// at least 128 bytes long. When the marker is missing, the frames stay reset and Exists is
        /// false.
        /// </summary>
        public void LoadFromStream(Stream stream, string filename, SeekOrigin seekOrigin = SeekOrigin.Current, int offset = 0)
        {
            artistFrame.Content = String.Empty;
            titleFrame.Content = String.Empty;
            albumFrame.Content = String.Empty;
            // -1 is not positive, so BaseValueFrame reports year and track as absent until the tag
            // supplies real values.
            yearFrame.Content = -1;
            commentFrame.Content = String.Empty;
            trackFrame.Content = -1;
            genreFrame.Content = String.Empty;
            exists = false;

            // A tag can only sit in the final 128 bytes, so the read starts at length - 128
            // regardless of the stream's current position.
            stream.Seek(-TAG_SIZE, SeekOrigin.End);

            // leaveOpen is true, so disposing the reader leaves the caller's stream open. Latin-1
            // maps each byte to one char, so ReadChars(3) consumes exactly three bytes.
            using (BinaryReader reader = new BinaryReader(stream, Encoding.GetEncoding("iso-8859-1"), true))
            {
                // Check if the first 3 bytes is "TAG" otherwise this is not a v1 tag
                if (new string(reader.ReadChars(3)) != TAG_ID)
                {
                    exists = false;
                    return;
                }

                majorVersion = 1;

                // The three marker bytes have just been read, so the tag begins three bytes back,
                // at stream length - 128.
                offsetInStream = reader.BaseStream.Position - 3;
                exists = true;
                byte[] result = new byte[30]; // Declare array for results with max 30 length

                // Title, artist and album each fill 30 bytes. The text frames strip NUL padding
                // and trailing spaces, so a slot holding "Song" and 26 NULs becomes "Song".
                result = reader.ReadBytes(30); // Read next string with max length 30
                string text = Encoding.GetEncoding("iso-8859-1").GetString(result);  // Decode as Latin-1 string
                titleFrame.SetContent(text);

                result = reader.ReadBytes(30);
                text = Encoding.GetEncoding("iso-8859-1").GetString(result);
                artistFrame.SetContent(text);

                result = reader.ReadBytes(30);
                text = Encoding.GetEncoding("iso-8859-1").GetString(result);
                albumFrame.SetContent(text);

                // Four characters parsed by SetByString, so "1999" gives 1999, while an all-NUL
                // year fails to parse and stays -1 (absent).
                string yearVal = new string(reader.ReadChars(4));
                yearFrame.SetByString(yearVal);

                result = reader.ReadBytes(30);
                text = Encoding.GetEncoding("iso-8859-1").GetString(result);

                // A NUL at offset 28 of the comment slot marks the 1.1 layout, whose last byte is
                // a track number. For example, "Nice" padded with NULs to 28 bytes and then 0x07
                // gives comment "Nice", track 7 and version 1.1. A 1.0 comment shorter than 29
                // characters and NUL-padded also passes this test, and is read as 1.1 with no
                // track.
                if (text[28] == 0)
                {
                    string comment = text.Substring(0, 28);
                    commentFrame.SetContent(comment);
                    minorVersion = 1;
                    // Latin-1 chars range from 0 to 255, so the cast recovers the raw byte. A 0
                    // byte means no track and is stored as -1.
                    byte track = (byte)text[29];
                    if (track > 0)
                    {
                        trackFrame.Content = track;
                    }
                    else
                    {
                        trackFrame.Content = -1; 
                    }
                }
                else
                {
                    // Without the NUL at offset 28, all 30 bytes belong to the comment and no
                    // track is set.
                    minorVersion = 0;
                    trackFrame.Content = -1;
                    commentFrame.SetContent(text);
                }

                // The final byte goes through the GenreIndex setter, which also fills the genre
                // text; 0xff leaves the genre absent.
                genreFrame.GenreIndex = reader.ReadByte();
            }
        }

        /// <summary>
        /// Fills a slot of length zero bytes when its field is absent, so every later field still
        /// starts at its fixed offset.
        /// </summary>
        private void writeEmptyData(BinaryWriter writer, int length)
        {
            byte[] ret = new byte[length];
            for (int i = 0; i < length; i++)
            {
                ret[i] = 0;
            }
            writer.Write(ret);
        }

        /// <summary>
        /// Writes the 128-byte layout at the stream's current position, so the caller must position
        /// the stream first, for example at OffsetInStream to overwrite a loaded tag or at the end
        /// to append one. Absent fields become zero bytes, and present ones are NUL-padded or cut
        /// to their width. Exists, Size and OffsetInStream are not changed here.
        /// </summary>
        public void SaveToStream(Stream stream)
        {
            using (BinaryWriter writer = new BinaryWriter(stream, Encoding.ASCII, true))
            {
                writer.Write(Encoding.ASCII.GetBytes(TAG_ID));

                if (titleFrame.Exists)
                {
                    // TrimToLength fixes the text at 30 chars and Latin-1 uses one byte per char,
                    // which keeps this slot 30 bytes wide and keeps the later offsets aligned.
                    writer.Write(Encoding.GetEncoding("iso-8859-1").GetBytes(TrimToLength(titleFrame.Content, 30)));
                }
                else
                {
                    writeEmptyData(writer, 30);
                }

                if (artistFrame.Exists)
                {
                    writer.Write(Encoding.GetEncoding("iso-8859-1").GetBytes(TrimToLength(artistFrame.Content, 30)));
                }
                else
                {
                    writeEmptyData(writer, 30);
                }

                if (albumFrame.Exists)
                {
                    writer.Write(Encoding.GetEncoding("iso-8859-1").GetBytes(TrimToLength(albumFrame.Content, 30)));
                }
                else
                {
                    writeEmptyData(writer, 30);
                }

                if (yearFrame.Exists)
                {
                    // Written as up to four ASCII characters: 1999 becomes "1999", 99 becomes "99"
                    // plus two NULs, and 12345 is cut to "1234". Only a positive year exists, so
                    // -1 writes four zero bytes.
                    writer.Write(Encoding.ASCII.GetBytes(TrimToLength(yearFrame.Content.ToString(), 4)));
                }
                else
                {
                    writeEmptyData(writer, 4);
                }

                // A positive track selects the 1.1 layout: 28 comment bytes, a zero byte, then the
                // track byte. LoadFromStream recognizes this through its NUL test at offset 28.
                if (trackFrame.Exists)
                {
                    if (commentFrame.Exists)
                    {
                        writer.Write(Encoding.GetEncoding("iso-8859-1").GetBytes(TrimToLength(commentFrame.Content, 28)));
                    }
                    else
                    {
                        writeEmptyData(writer, 28);
                    }

                    writer.Write((byte)0);
                    // Only one byte holds the track, so numbers above 255 do not fit.
                    writer.Write((byte)trackFrame.Content);
                }
                else
                {
                    // Without a track, the comment takes the full 30 bytes of the 1.0 layout.
                    if (commentFrame.Exists)
                    {
                        writer.Write(Encoding.GetEncoding("iso-8859-1").GetBytes(TrimToLength(commentFrame.Content, 30)));
                    }
                    else
                    {
                        writeEmptyData(writer, 30);
                    }
                }

                // The genre byte ends the tag; a genre frame never given a value writes 0xff.
                writer.Write(genreFrame.GenreIndex);
            }
        }

        /// <summary>
        /// Set only when LoadFromStream finds the marker, to stream length - 128; it is 0 before
        /// any such load.
        /// </summary>
        public long OffsetInStream
        {
            get
            {
                return offsetInStream;
            }
        }

        long offsetInStream;

        bool exists = false;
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
                return "ID3v1";
            }
        }

        /// <summary>
        /// Gives "1.0" or "1.1" after a load that found a tag.
        /// </summary>
        public string Version
        {
            get
            {
                return String.Format("{0}.{1}", majorVersion, minorVersion);
            }
        }

        /// <summary>
        /// Reflects only whether the last load found a tag, not fields set afterwards: 128 if it
        /// did, 0 otherwise.
        /// </summary>
        public long Size
        {
            get
            {
                return (exists ? TAG_SIZE : 0);
            }
        }

        #endregion
  
        /// <summary>
        /// Resets the fields the same way LoadFromStream does before reading, and marks the tag
        /// absent so Size becomes 0.
        /// </summary>
        public void Clear()
        {
            exists = false;
            titleFrame.Content = String.Empty;
            artistFrame.Content = String.Empty;
            albumFrame.Content = String.Empty;
            yearFrame.Content = -1;
            commentFrame.Content = String.Empty;
            trackFrame.Content = -1;
            genreFrame.Content = String.Empty;
        }

        /// <summary>
        /// -1 makes the year absent, so SaveToStream writes four zero bytes and RecordingDate
        /// returns the default date.
        /// </summary>
        public void ClearYear()
        {
            yearFrame.Content = -1;
        }

        /// <summary>
        /// Each getter returns the frame text as stored, which is already free of NULs and trailing
        /// whitespace.
        /// </summary>
        public string Artist
        {
            get { return artistFrame.Content; }
        }

        public string Title
        {
            get { return titleFrame.Content; }
        }

        public string Album
        {
            get { return albumFrame.Content; }
        }

        public string Comment
        {
            get { return commentFrame.Content; }
        }

        public int CurrentTrack
        {
            get { return trackFrame.Content; }
        }

        public string Genre
        {
            get
            {
                // A null or empty genre text comes back as an empty string, so this getter never
                // returns null.
                var g = genreFrame.Content;
                if (string.IsNullOrEmpty(g))
                    g = string.Empty;
                return g;
            }
        }

        #region Unused Properties

        /// <summary>
        /// The 128-byte layout has no slot for these fields, so each one always returns an empty
        /// string.
        /// </summary>
        public string ISRC => string.Empty;
        public string Lyrics => string.Empty;
        public string Subtitle => string.Empty;
        public string AlbumArtist => string.Empty;
        public string Remix => string.Empty;
        public string ArtistSortOrder => string.Empty;
        public string AlbumSortOrder => string.Empty;
        public string TitleSortOrder => string.Empty;
        public string BandOrchestra => string.Empty;
        public string Biography => string.Empty;
        public string Bpm => string.Empty;
        public string Composer => string.Empty;
        public string Conductor => string.Empty;
        public string Copyright => string.Empty;
        public string EncodedBy => string.Empty;
        public string Lyricist => string.Empty;
        public string Mood => string.Empty;
        public string OriginalFilename => string.Empty;
        public string Preference => string.Empty;
        public string Publisher => string.Empty;
        public string Situation => string.Empty;
        public string Studio => string.Empty;
        public string Tempo => string.Empty;
        public string OriginalTitle => string.Empty;
        public string OriginalArtist => string.Empty;
        public string ArtistUrl => string.Empty;
        public string AudioFileUrl => string.Empty;
        public string OriginalLyricist => string.Empty;
        public string Language => string.Empty;
        public string PartOfSeries => string.Empty;
        public string Subtracks => string.Empty;

        #endregion

        public void SetArtist(string artist)
        {
            artistFrame.SetContent(artist);
        }

        public void SetTitle(string title)
        {
            titleFrame.SetContent(title);
        }

        public void SetAlbum(string album)
        {
            albumFrame.SetContent(album);
        }

        public void SetComment(string comment)
        {
            commentFrame.SetContent(comment);
        }

        public void SetReleaseYear(int year)
        {
        }

        /// <summary>
        /// Only the current number is kept. A value of 0 or below leaves the track absent, so the
        /// comment keeps all 30 bytes on save.
        /// </summary>
        public void SetTrack(IMTrackNumber track)
        {
            trackFrame.Content = track.Current;
        }

        /// <summary>
        /// This setter and the others below that throw NotImplementedException cover fields with no
        /// slot in the layout, so callers must not invoke them on this tag.
        /// </summary>
        public void SetCD(IMTrackNumber cd)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Goes through Id3V1GenreFrame.SetContent, which also recomputes the byte index that
        /// SaveToStream writes.
        /// </summary>
        public void SetGenre(string genre) => genreFrame.SetContent(genre);
        public void SetISRC(string isrc)
        {
            throw new NotImplementedException();
        }

        public void SetLyrics(string lyrics)
        {
            throw new NotImplementedException();
        }

        public void SetSubtitle(string subtitle)
        {
            throw new NotImplementedException();
        }

        public void SetAlbumArtist(string albumArtist)
        {
            throw new NotImplementedException();
        }

        public void SetRemix(string remix)
        {
            throw new NotImplementedException();
        }

        public void SetArtistSortOrder(string artistSortOrder)
        {
            throw new NotImplementedException();
        }

        public void SetAlbumSortOrder(string albumSortOrder)
        {
            throw new NotImplementedException();
        }

        public void SetTitleSortOrder(string titleSortOrder)
        {
            throw new NotImplementedException();
        }

        public void SetBandOrchestra(string bandOrchestra)
        {
            throw new NotImplementedException();
        }

        public void SetBiography(string biography)
        {
            throw new NotImplementedException();
        }

        public void SetBpm(string bpm)
        {
            throw new NotImplementedException();
        }

        public void SetComposer(string composer)
        {
            throw new NotImplementedException();
        }

        public void SetConductor(string conductor)
        {
            throw new NotImplementedException();
        }

        public void SetCopyright(string copyright)
        {
            throw new NotImplementedException();
        }

        public void SetEncodedBy(string encodedBy)
        {
            throw new NotImplementedException();
        }

        public void SetLyricist(string lyricist)
        {
            throw new NotImplementedException();
        }

        public void SetMood(string mood)
        {
            throw new NotImplementedException();
        }

        public void SetOriginalFilename(string originalFilename)
        {
            throw new NotImplementedException();
        }

        public void SetPreference(string preference)
        {
            throw new NotImplementedException();
        }

        public void SetPublisher(string publisher)
        {
            throw new NotImplementedException();
        }

        public void SetSituation(string situation)
        {
            throw new NotImplementedException();
        }

        public void SetStudio(string studio)
        {
            throw new NotImplementedException();
        }

        public void SetTempo(string tempo)
        {
            throw new NotImplementedException();
        }

        public void SetOriginalTitle(string originalTitle)
        {
            throw new NotImplementedException();
        }

        public void SetOriginalArtist(string originalArtist)
        {
            throw new NotImplementedException();
        }

        public void SetArtistUrl(string artistUrl)
        {
            throw new NotImplementedException();
        }

        public void SetAudioFileUrl(string audioFileUrl)
        {
            throw new NotImplementedException();
        }

        public void SetOriginalLyricist(string originalLyricist)
        {
            throw new NotImplementedException();
        }

        public void SetLanguage(string language)
        {
            throw new NotImplementedException();
        }

        public void SetPartOfSeries(string partOfSeries)
        {
            throw new NotImplementedException();
        }

        public void SetSubtracks(string subtracks)
        {
            throw new NotImplementedException();
        }

        public void SetRating(IEnumerable<IId3V2POPMFrame> ratings)
        {
            throw new NotImplementedException();
        }

        public void SetObscure(int obscure)
        {
            throw new NotImplementedException();
        }

        public void SetReleaseType(ReleaseTypes releaseType)
        {
            throw new NotImplementedException();
        }

        public void SetQuality(TrackQuality quality)
        {
            throw new NotImplementedException();
        }

        public void SetAlbumSubtitle(string albumSubtitle)
        {
            throw new NotImplementedException();
        }

        public void SetMedia(string media)
        {
            throw new NotImplementedException();
        }

        public void SetSoftwareSettings(string softwareSettings)
        {
            throw new NotImplementedException();
        }

        public void SetAlbumArtistSortOrder(string albumArtistSortOrder)
        {
            throw new NotImplementedException();
        }

        public void SetCustomTagField1(string customTagField1)
        {
            throw new NotImplementedException();
        }

        public void SetCustomTagField2(string customTagField2)
        {
            throw new NotImplementedException();
        }

        public void SetCustomTagField3(string customTagField3)
        {
            throw new NotImplementedException();
        }

        public void SetCustomTagField4(string customTagField4)
        {
            throw new NotImplementedException();
        }

        public void SetCustomTagField5(string customTagField5)
        {
            throw new NotImplementedException();
        }

        public void SetCustomTagField6(string customTagField6)
        {
            throw new NotImplementedException();
        }

        public void SetCustomTagField7(string customTagField7)
        {
            throw new NotImplementedException();
        }

        public void SetCustomTagField8(string customTagField8)
        {
            throw new NotImplementedException();
        }

        public void SetCustomTagField9(string customTagField9)
        {
            throw new NotImplementedException();
        }

        public void SetCustomTagField10(string customTagField10)
        {
            throw new NotImplementedException();
        }

        public void SetInitialKey(string initialKey)
        {
            throw new NotImplementedException();
        }

        public void SetAlbumversion(string albumversion)
        {
            throw new NotImplementedException();
        }

        public void SetContentGroupDescription(string contentGroupDescription)
        {
            throw new NotImplementedException();
        }

        public void SetCommercialUrl(string commercialUrl)
        {
            throw new NotImplementedException();
        }

        public void SetRadioStationUrl(string radioStationUrl)
        {
            throw new NotImplementedException();
        }

        public void SetPublisherUrl(string publisherUrl)
        {
            throw new NotImplementedException();
        }

        public void SetInvolvedPeoples(string involvedPeoples)
        {
            throw new NotImplementedException();
        }

        public void SetMusicianCreditsList(string musicianCreditsList)
        {
            throw new NotImplementedException();
        }

        public void SetOwner(string owner)
        {
            throw new NotImplementedException();
        }

        public void SetProducedNotice(string producedNotice)
        {
            throw new NotImplementedException();
        }

        public void SetCatalogNumber(string catalogNumber)
        {
            throw new NotImplementedException();
        }

        public void SetMultipleArtists(string multipleArtists)
        {
            throw new NotImplementedException();
        }

        public void SetOriginalRecordingDate(IMDate originalRecordingDate)
        {
            throw new NotImplementedException();
        }

        public void SetRecordingDate(IMDate recordingDate)
        {
            // Only the year of the date is kept, and it is written on save only when positive.
            yearFrame.Content = recordingDate.Year;
        }

        public void SetTaggingTime(IMDate taggingTime)
        {
            throw new NotImplementedException();
        }

        public void SetReleaseDate(IMDate releaseDate)
        {
            throw new NotImplementedException();
        }

        public void SetPuid(string puid)
        {
            throw new NotImplementedException();
        }

        public void SetMusicBrainzArtistId(string musicBrainzArtistId)
        {
            throw new NotImplementedException();
        }

        public void SetMusicBrainzAlbumId(string musicBrainzAlbumId)
        {
            throw new NotImplementedException();
        }

        public void SetDiscogsReleaseId(string id)
        {
            throw new NotImplementedException();
        }

        public void SetDiscogsArtistId(string id)
        {
            throw new NotImplementedException();
        }

        public void SetMusicBrainzRecordingId(string musicBrainzRecordingId)
        {
            throw new NotImplementedException();
        }

        public void SetAcoustIdFingerprint(string acoustIdFingerprint)
        {
            throw new NotImplementedException();
        }

        public void SetAcoustId(string acoustId)
        {
            throw new NotImplementedException();
        }

        public void SetAccurateRipId(string accurateRipId)
        {
            throw new NotImplementedException();
        }

        public void SetPictures(List<IMPictureFrame> pictures)
        {
            throw new NotImplementedException();
        }

        #region Unused Properties 2

        /// <summary>
        /// Fields the layout cannot hold return -1, empty or default values. Ratings and Pictures
        /// return null, so callers must check before iterating.
        /// </summary>
        public int TotalTracks => -1;
        public int CurrentCd => -1;
        public int TotalCds => -1;
        public int Rating => -1;
        public IEnumerable<IId3V2POPMFrame> Ratings => null;
        public int Obscure => -1;
        public ReleaseTypes ReleaseType => ReleaseTypes.None;
        public TrackQuality Quality => TrackQuality.None;
        public string AlbumSubtitle => string.Empty;
        public string AlbumId => string.Empty;
        public string Media => string.Empty;
        public string SoftwareSettings => string.Empty;
        public string AlbumArtistSortOrder => string.Empty;
        public string CustomTagField1 => string.Empty;
        public string CustomTagField2 => string.Empty;
        public string CustomTagField3 => string.Empty;
        public string CustomTagField4 => string.Empty;
        public string CustomTagField5 => string.Empty;
        public string CustomTagField6 => string.Empty;
        public string CustomTagField7 => string.Empty;
        public string CustomTagField8 => string.Empty;
        public string CustomTagField9 => string.Empty;
        public string CustomTagField10 => string.Empty;
        public string InitialKey => string.Empty;
        public string Albumversion => string.Empty;
        public string ContentGroupDescription => string.Empty;
        public string CommercialUrl => string.Empty;
        public string RadioStationUrl => string.Empty;
        public string PublisherUrl => string.Empty;
        public string InvolvedPeoples => string.Empty;
        public string MusicianCreditsList => string.Empty;
        public string Owner => string.Empty;
        public string ProducedNotice => string.Empty;
        public string CatalogNumber => string.Empty;
        public string MultipleArtists => string.Empty;
        public List<IMPictureFrame> Pictures => null;
        public IMDate OriginalRecordingDate => default(IMDate);
        /// <summary>
        /// Carries the year only when it is positive; otherwise it returns the default date.
        /// </summary>
        public IMDate RecordingDate => yearFrame.Exists ? new IMDate { Year = yearFrame.Content } : default(IMDate);
        public IMDate TaggingTime => default(IMDate);
        /// <summary>
        /// Unlike RecordingDate, this skips the Exists check, so an absent year comes back as Year
        /// -1.
        /// </summary>
        public IMDate ReleaseDate => new IMDate { Year = yearFrame.Content };
        public string Puid => string.Empty;
        public string MusicBrainzArtistId => string.Empty;
        public string MusicBrainzAlbumId => string.Empty;
        public string MusicBrainzRecordingId => string.Empty;
        public string DiscogsReleaseId => string.Empty;
        public string DiscogsArtistId => string.Empty;
        public string AcoustIdFingerprint => string.Empty;
        public string AcoustId => string.Empty;
        public string AccurateRipId => string.Empty;

        #endregion

        /// <summary>
        /// Builds a new list on every read, so changes to it never reach the frames. The year
        /// appears as its number text, which is "-1" when absent.
        /// </summary>
        public List<ZalreLia.Abstractions.Models.PlainTagFrame> Frames => new List<ZalreLia.Abstractions.Models.PlainTagFrame>
        {
            new ZalreLia.Abstractions.Models.PlainTagFrame("Title", titleFrame.Content, false),
            new ZalreLia.Abstractions.Models.PlainTagFrame("Artist", artistFrame.Content, false),
            new ZalreLia.Abstractions.Models.PlainTagFrame("Album", albumFrame.Content, false),
            new ZalreLia.Abstractions.Models.PlainTagFrame("Year", yearFrame.Content.ToString(), false),
            new ZalreLia.Abstractions.Models.PlainTagFrame("Comment", commentFrame.Content, false),
            new ZalreLia.Abstractions.Models.PlainTagFrame("Genre", genreFrame.Content, false)
        };
    }
}
