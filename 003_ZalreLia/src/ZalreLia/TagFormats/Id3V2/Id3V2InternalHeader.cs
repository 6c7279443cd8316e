/*
 * Holds the ten-byte ID3v2 tag header: the ID3 marker, major and minor version bytes, a flag byte
 * and a syncsafe tag size that excludes these ten bytes. LoadFromStream and LoadFromBuffer fill it
 * from existing data. Update and the size setters prepare it for writing, and SaveToStream writes
 * the same layout back. SizeOnDisc and ValidTag are derived from whether the marker was found, the
 * version and the size.
 */
using System.IO;
using System.Text;

namespace ZalreLia.TagFormats {
    public class Id3V2InternalHeader {
        private bool exists;
        private byte majorVersion;
        private byte minorVersion;
        private int tagSize;
        private bool unsynchronization;
        private bool extendedHeader;
        private bool experimental;
        private bool footerPresent;
        /// <summary>
        /// Set when the stored size cannot fit in the stream; it forces ValidTag to false.
        /// </summary>
        private bool brokenHeader;

        private bool validVersion {
            get {
                return majorVersion >= 2 && majorVersion <= 4;
            }
        }

        /// <summary>
        /// Starts with size -1 and no marker, so ValidTag and Exists stay false until a load finds
        /// a tag.
        /// </summary>
        public Id3V2InternalHeader() {
            exists = false;
            majorVersion = 4;
            minorVersion = 0;
            tagSize = -1;
            unsynchronization = false;
            extendedHeader = false;
            experimental = false;
            footerPresent = false;
        }

        /// <summary>
        /// Prepares the header for a save: it picks major version 4 or 3 from SaveId3V24 and clears
        /// every flag, so no extended header or footer is announced.
        /// </summary>
        public void Update( int newTagSize, Id3V2TagModes tagModes ) {
            tagSize = newTagSize;
            if( tagModes.SaveId3V24 ) {
                majorVersion = 4;
            }
            else {
                majorVersion = 3;
            }
            minorVersion = 0;
            unsynchronization = false;
            extendedHeader = false;
            experimental = false;
            footerPresent = false;
        }

        public void UpdateHeaderSize(int newTagSize) {
            tagSize = newTagSize;
        }

        public void LoadFromBuffer( byte[] buffer ) {
            // Copies only the first ten bytes, so buffer needs at least ten. checkEnd is off
            // because a ten-byte stream cannot bound the tag size.
            using( MemoryStream tempStream = new MemoryStream () ) {
                tempStream.Write ( buffer, 0, 10 );
                tempStream.Position = 0;
                LoadFromStream ( tempStream, false );
            }
        }

        public void LoadFromStream( Stream stream, bool checkEnd = true ) {
            this.brokenHeader = false;
            // leaveOpen is true so disposing the reader does not close the caller's stream.
            using( var reader = new BinaryReader(stream, Encoding.ASCII, true) ) {
                string tmpString = new string ( reader.ReadChars ( 3 ) );
                // On a missing marker only exists changes; other fields keep earlier values, and
                // SizeOnDisc reports 0.
                exists = tmpString == "ID3";
                if( exists ) {
                    this.majorVersion = reader.ReadByte();
                    this.minorVersion = reader.ReadByte();
                    byte tempByte = reader.ReadByte();
                    this.unsynchronization = CommonHelpers.GetBit ( tempByte, 7 );
                    this.extendedHeader = CommonHelpers.GetBit ( tempByte, 6 );
                    this.experimental = CommonHelpers.GetBit ( tempByte, 5 );
                    this.footerPresent = CommonHelpers.GetBit ( tempByte, 4 );
                    byte[] buffer = new byte[4];
                    buffer = reader.ReadBytes ( 4 );
                    // The size is syncsafe, seven bits per byte, so bytes 00 00 02 01 give 257.
                    this.tagSize = Id3V2Helpers.ConvertToSyncSafeInteger ( buffer );
                    // A size at or above the stream length cannot be real. For a 1,000-byte stream
                    // claiming 2,000, the size drops to 0 and the header is marked broken.
                    if( checkEnd && this.tagSize >= stream.Length ) {
                        this.tagSize = 0;
                        this.brokenHeader = true;
                    }
                }
            }
        }

        public void SaveToStream( Stream stream ) {
            byte[] buffer = Encoding.ASCII.GetBytes ( "ID3" );
            stream.Write ( buffer, 0, buffer.Length );
            stream.WriteByte ( this.majorVersion );
            stream.WriteByte ( this.minorVersion );
            byte construct = 0;
            // Flag masks 128, 64, 32 and 16 mirror bits 7 to 4 as read in LoadFromStream.
            if( unsynchronization ) { construct += 128; }
            if( extendedHeader ) { construct += 64; }
            if( experimental ) { construct += 32; }
            if( footerPresent ) { construct += 16; }
            stream.WriteByte ( construct );
            CommonHelpers.WriteSyncSafeInteger ( stream, tagSize );
        }

        public int SizeOnDisc {
            get {
                if( exists ) {
                    return this.tagSize + 10;
                }
                else {
                    return 0;
                }
            }
        }

        public bool ValidTag {
            get {
                return exists && validVersion && tagSize > 0 && !brokenHeader;
            }
        }

        /// <summary>
        /// Has the same effect as UpdateHeaderSize; neither touches version or flags.
        /// </summary>
        public void AdjustTagSize( int newSize ) {
            tagSize = newSize;
        }

        public bool Exists {
            get {
                return exists;
            }
        }
        public int MajorVersion {
            get {
                return majorVersion;
            }
        }

        public int MinorVersion {
            get {
                return minorVersion;
            }
        }

        public bool Unsynchronization {
            get {
                return unsynchronization;
            }
        }

        public bool ExtendedHeader {
            get {
                return extendedHeader;
            }
        }

        public bool Experimental {
            get {
                return experimental;
            }
        }

        public bool FooterPresent {
            get {
                return footerPresent;
            }
        }

        public bool BrokenHeader {
            get {
                return brokenHeader;
            }
        }

        public int TagSize {
            get {
                return tagSize;
            }
        }

    }
}
