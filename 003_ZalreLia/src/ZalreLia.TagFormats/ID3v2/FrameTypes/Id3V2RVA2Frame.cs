/*
 * Loads the header through the base class, then only the leading null-terminated identification
 * text of a relative volume adjustment frame into a private property; the rest of the body is not
 * read here.
 */
using System.Text;

using System.IO;

namespace ZalreLia.TagFormats.ID3v2
{
    public class Id3V2RVA2Frame : Id3V2BaseTagFrame
    {
        private string Identification { get; set; }

        public Id3V2RVA2Frame(Id3V2FrameHeader header, string key = "")
                : base(header, key)
        {
            // Starts empty, so the property is non-null before any load.
            Identification = string.Empty;
        }

        public override void LoadFromStream(Stream stream, bool unsynchroization = false)
        {
            base.LoadFromStream(stream, unsynchroization);

            using (BinaryReader reader = new BinaryReader(stream, Encoding.ASCII, true))
            {
                Identification = CommonHelpers.GetNullTerminatedString(stream);
            }
        }

        public override void SaveToStream(Stream stream, Id3V2TagModes modes, Abstractions.Interfaces.IIMTagSettings session)
        {

        }
    }
}
