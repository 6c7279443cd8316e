/*
 * Handles ID3v2 URL link frames, whose whole body after the header is the URL text. Loading reads
 * frameSize bytes and trims padding. Saving writes ASCII, with updateTagSize sized to match.
 */
using System.IO;
using System.Text;
using ZalreLia.Abstractions.Interfaces;

namespace ZalreLia.TagFormats.ID3v2
{
    public class Id3V2WebFrame : Id3V2BaseTagFrame
    {
        public string URL { get; set; }
        public Id3V2WebFrame(string key)
        {
            Key = key;
        }
        public Id3V2WebFrame(Id3V2FrameHeader header, string key = "") : base(header, key) { }
        public override void LoadFromStream(Stream stream, bool unsynchroization = false)
        {
            base.LoadFromStream(stream, unsynchroization);
            // The body has no encoding byte or terminator, so all frameSize bytes are the URL.
            URL = CommonHelpers.GetFixedSizeString(stream, (int)frameSize);
            URL = URL.Trim('\0', ' ');
        }
        public override void SaveToStream(Stream stream, Id3V2TagModes modes, IIMTagSettings session)
        {
            base.SaveToStream(stream, modes, session);
            byte[] buff = Encoding.ASCII.GetBytes(URL);
            stream.Write(buff, 0, buff.Length);
        }
        protected override void updateTagSize(Id3V2TagModes modes)
        {
            // Encoding.ASCII emits one byte per character, including replaced non-ASCII ones, so
            // the length in characters equals the bytes written.
            frameSize = URL.Length;
        }

        protected override void Clear()
        {
            URL = string.Empty;
        }

        protected override bool getExists() {
            return !string.IsNullOrEmpty(URL);
        }
    }
}
