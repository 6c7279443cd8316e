/*
 * Parses one ten-byte ID3v2 frame header from a BinaryReader. It reads a four-character key, then
 * a size that is syncsafe when TrueId3V24 is set and a plain integer otherwise, then two flag
 * bytes unpacked into booleans. The size helper also hands back the same four size bytes as a
 * string. Invalidate returns the object to a not-found state, and IsPadding recognises an all-zero
 * header.
 */
using System;
using System.IO;

namespace ZalreLia.TagFormats {
    public class Id3V2FrameHeader {
        private bool exists;
        private string key;
        private long size;

        private bool tagAlterPreservation;
        private bool fileAlterPreservation;
        private bool readOnly;
        private bool compression;
        private bool encryption;
        private bool groupingIdentity;
        /// <summary>
        /// Set by the size helper as an out value during LoadFromStream; Invalidate leaves it
        /// untouched.
        /// </summary>
        private string firstFourBytesAsString;
        private bool unsynchronization;
        private bool dataLengthIndicator;
        public bool DataLengthIndicator {
            get {
                return dataLengthIndicator;
            }
        }

        public bool Compression {
            get {
                return compression;
            }
        }
        public bool Unsynchronization {
            get {
                return unsynchronization;
            }
        }

        public void LoadFromStream( BinaryReader reader,Id3V2TagModes tagModes ) {
            exists = true;
            key = new string ( reader.ReadChars ( 4 ) );
            if( tagModes.TrueId3V24 ) {
                size = Id3V2Helpers.GetId3V2SyncSafeSizeFromStream ( reader.BaseStream, out firstFourBytesAsString );
            }
            else {
                size = Id3V2Helpers.GetId3V2SizeFromStream ( reader.BaseStream, out firstFourBytesAsString );
            }
            // The first flag byte supplies bits 7, 6 and 5, and the second byte supplies bits 6,
            // 3, 2, 1 and 0; other bits are ignored.
            byte tempFlags = reader.ReadByte ();
            tagAlterPreservation = CommonHelpers.GetBit ( tempFlags, 7 );
            fileAlterPreservation = CommonHelpers.GetBit ( tempFlags, 6 );
            readOnly = CommonHelpers.GetBit ( tempFlags, 5 );
            tempFlags = reader.ReadByte ();
            groupingIdentity = CommonHelpers.GetBit ( tempFlags, 6 );
            compression = CommonHelpers.GetBit ( tempFlags, 3 );
            encryption = CommonHelpers.GetBit ( tempFlags, 2 );
            unsynchronization = CommonHelpers.GetBit ( tempFlags, 1 );
            dataLengthIndicator = CommonHelpers.GetBit ( tempFlags, 0 );
        }

        public bool IsPadding {
            get {
                // An all-zero key with size zero marks where frames end and tag padding begins.
                return key == "\0\0\0\0" && size == 0;
            }
        }


        public void Invalidate() {
            exists = false;
            key = String.Empty;
            // Size -1 tells an invalidated header apart from a real frame whose size is zero.
            size = -1;
            tagAlterPreservation = false;
            fileAlterPreservation = false;
            readOnly = false;
            compression = false;
            encryption = false;
            groupingIdentity = false;
            unsynchronization = false;
            dataLengthIndicator = false;
        }

        public bool Exists {
            get {
                return exists;
            }
        }
        public string Key {
            get {
                return key;
            }
            set {
                key = value;
            }
        }

        public long Size {
            get {
                return size;
            }
        }

        public string FirstFourBytesAsString {
            get {
                return firstFourBytesAsString;
            }
        }
    }
}
