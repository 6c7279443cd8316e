/*
 * Reads and writes an ID3v2 text frame. Loading reads an encoding byte, optionally routes the body
 * through UnsynchronizeData into a memory stream first, and decodes the rest by encoding. It then
 * applies key-specific cleanup: separator handling for TCON, TIPL, TMCL, IPLS and TPE1, and
 * normalisation of TBPM numbers. Saving may swap the key or extend a BPM value for that one write,
 * and lets updateTagSize set frameSize. It writes the base header, then the encoding byte and the
 * encoded text, and finally restores Key and Content.
 */
using System;
using System.IO;
using ZalreLia;
using ZalreLia.Abstractions.Interfaces;

namespace ZalreLia.TagFormats {

    public class Id3V2TextFrame : Id3V2BaseTagFrame {

        private Id3V2TextEncoding textEncoding;

        public string Content { get; set; }

        public Id3V2TextFrame() : base() { }

        public Id3V2TextFrame( string key ) : base ( key ) { }

        public Id3V2TextFrame( Id3V2FrameHeader header, string key = "" ) : base ( header, key ) {
            Content = string.Empty;
        }

        public override void LoadFromStream( Stream stream, bool unsynchroization = false ) {
            base.LoadFromStream ( stream, unsynchroization );
            // An empty frame has no encoding byte, so nothing is read and Content stays as it was.
            if( frameSize == 0 ) { return; }
            long newSize = 0;
            MemoryStream tempStream = new MemoryStream ();
            if( unsynchroization ) {
                byte[] buffer;
                int tempSize = 0;
                // With the data length indicator set, four fewer bytes are read, so a 20-byte
                // frame reads 16. Afterwards the stream is the UnsynchronizeData output and
                // frameSize its length, so the steps below work unchanged.
                tempSize = this.DataLengthIndicator ? 4 : 0;
                buffer = new byte[frameSize - tempSize];
                stream.Read ( buffer, 0, buffer.Length );
                var unsynched = Id3V2Helpers.UnsynchronizeData ( buffer, out newSize );
                tempStream.Write ( unsynched, 0, (int) newSize );
                stream = tempStream;
                stream.Position = 0;
                frameSize = newSize;
            }
            var encByte = stream.ReadByte ();
            textEncoding = Id3V2Helpers.GetTextEncoding ( (byte) encByte );
            // frameSize - 1 below is the body length left after this encoding byte.
            long afterEncPos = stream.Position;
            switch ( textEncoding ) {
            case Id3V2TextEncoding.Undefined:
                // Undefined encoding just skips the body; Content is not set.
                stream.Seek ( frameSize - 1, SeekOrigin.Current );
                break;
            case Id3V2TextEncoding.ASCII:
            case Id3V2TextEncoding.UTF8:
                if( textEncoding == Id3V2TextEncoding.UTF8 ) {
                    Content = CommonHelpers.GetFixedSizeStringUtf8 ( stream, (int) frameSize - 1 );
                }
                else {
                    Content = CommonHelpers.GetFixedSizeString ( stream, (int) frameSize - 1 );

                }
                string untrimmed = Content;
                Content = Content.Trim ( '\0', ' ' );
                if( !string.IsNullOrEmpty ( Content ) && Content != "\0" ) {
                    // When the leading characters match this pattern, the text is read again from
                    // four bytes past the encoding byte. It is passed through UnsynchronizeData
                    // and decoded with the Unicode reader, replacing the first result.
                    if( untrimmed.Length > 6 && untrimmed[0] == 0 && untrimmed[1] == 0 && untrimmed[3] == 1 && untrimmed[4] == 255
                        && untrimmed[5] == 0 && untrimmed[6] == 254 ) {
                        stream.Position = afterEncPos + 4;
                        var buffer = new byte[frameSize - 1];
                        stream.Read ( buffer, 0, (int) frameSize - 1 - 4 );

                        var unsynched = Id3V2Helpers.UnsynchronizeData ( buffer, out newSize );
                        MemoryStream tempStream2 = new MemoryStream ();
                        tempStream2.Write ( unsynched, 0, (int) newSize );

                        tempStream2.Position = 0;
                        Content = CommonHelpers.GetFixedSizeStringUnicode ( tempStream2, (int) newSize );
                    }
                    if( Key == "TCON" ) {
                        // Inner nulls in a genre list become semicolons, so Rock\0Pop reads as
                        // Rock;Pop.
                        Content = Content.Replace ( '\0', ';' );
                    }
                }
                // These four keys keep inner nulls as value separators; in this branch every other
                // key has them removed.
                if( Key != "TMCL" && Key != "IPLS" && Key != "TPE1" && Key != "TIPL" && Content.IndexOf ( '\0' ) > -1 ) {
                    Content = Content.Replace ( "\0", "" );
                }
                break;
            case Id3V2TextEncoding.Unicode:
                // Peeks one byte and steps back, so the reader below starts at the same place.
                encByte = stream.ReadByte ();
                stream.Position -= 1;
                // A frame of size 1 holds only the encoding byte.
                if( frameSize == 1 ) {
                    Content = string.Empty;
                }
                else if( encByte == 0xFF ) {
                    if( Key == "TIPL" || Key == "TMCL" ) {
                        // For these two list keys the nulls between entries become line breaks.
                        string tempStr = CommonHelpers.GetFixedSizeStringUnicodeReplaceNullsWithBr ( stream, (int) frameSize - 1 );
                        Content = tempStr.Replace ( "\0", Environment.NewLine );
                    }
                    else {
                        Content = CommonHelpers.GetFixedSizeStringUnicode ( stream, (int) frameSize - 1 );
                    }
                }
                else {
                    // Without a leading 0xFF the body is read with the plain string reader, then
                    // ExtendedNullReplace is applied.
                    Content = CommonHelpers.GetFixedSizeString ( stream, (int) frameSize - 1 );
                    Content = CommonHelpers.ExtendedNullReplace ( Content );
                }
                Content = Content.Trim ( '\0', ' ' );
                break;
            }
            // Removes any U+FEFF characters still left in the text.
            Content = Content.Replace ( "\xFEFF", "" );
            // First BPM pass, for values without a point. An integer longer than three characters
            // is cut to three, so 1280 becomes 128, and a non-number becomes 000.
            if( Key == "TBPM" ) {
                if( Content.IndexOf ( '.' ) == -1 ) {
                    if( int.TryParse ( Content, out int tempBPM ) ) {
                        if( Content.Trim ().Length > 3 ) {
                            Content = Content.Substring ( 0, 3 );
                        }
                    }
                    else {

                        Content = "000";
                    }
                }
            }
            if( Key == "TBPM" ) {
                // Second pass: a value of at least 700 ending in 0 loses its last digit, so 800
                // becomes 80.
                if( Content.Length >= 3 && Content.EndsWith ( "0" ) && int.TryParse ( Content, out int fixedBPM ) ) {
                    if( fixedBPM >= 700 ) {
                        Content = Content.Substring ( 0, Content.Length - 1 );
                    }
                }
            }
            if( Key == "TBPM" ) {
                // Third pass: a decimal keeps its integer part when that part is above zero, so
                // 128.5 becomes 128 while 0.5 stays as is.
                int indexPoint = Content.IndexOf ( '.' );
                if( indexPoint != -1 ) {
                    var value = Content.Substring ( 0, indexPoint );
                    if( int.TryParse ( value, out int tempTest ) ) {
                        if( tempTest > 0 ) {
                            Content = value;
                        }
                    }
                }
            }
            Content = Content.Trim ();
        }

        public override void SaveToStream( Stream stream, Id3V2TagModes modes, IIMTagSettings session ) {
            // Key and Content are saved here and restored after writing, so the swaps below affect
            // only the bytes written.
            string savedKey = Key;
            string savedContent = Content;
            // save to id3v23 frame version, for this save only
            if( Key == "TDRC" && !modes.SaveId3V24 && IsMp3File ) {
                Key = "TYER";
            }
            else if( Key == "TIPL" && !modes.SaveId3V24 ) {
                Key = "IPLS";
            }
            else if( Key == "TBPM" ) {
                // on a save cd dj bpm profile
                if( modes.SavePCDJBPM ) {
                    // With SavePCDJBPM the value gets two zeros appended, so 128 is written as
                    // 12800.
                    SetContent ( this.Content + "00" );
                }
                else if( session != null && session.StoreITunesTags ) {
                    // Otherwise, when session.StoreITunesTags is set, a trailing null is appended.
                    SetContent ( this.Content + '\0' );
                }
            }
            base.SaveToStream ( stream, modes, session );
            // Makes the same choice as updateTagSize, so the size already written in the header
            // matches the encoding used here: Unicode when SaveId3V24 is off or SaveInUnicode is
            // set, UTF-8 otherwise.
            if( modes.SaveInUnicode || !modes.SaveId3V24 ) {
                this.textEncoding = Id3V2TextEncoding.Unicode;
            }
            else {
                this.textEncoding = Id3V2TextEncoding.UTF8;
            }
            stream.WriteByte ( (byte) this.textEncoding );
            Id3V2Helpers.WriteEncodedString ( stream, this.Content, this.textEncoding );
            Key = savedKey;
            SetContent ( savedContent );
        }

        protected override void updateTagSize( Id3V2TagModes modes ) {
            if( modes.SaveInUnicode || !modes.SaveId3V24 ) {
                // One byte for the encoding plus the encoded text length.
                frameSize = 1 + CommonHelpers.GetLengthOfUnicodeBOMString ( Content, false );
            }
            else {
                frameSize = 1 + Id3V2Helpers.LengthOfUtf8String ( this.Content );
            }
        }

        public void SetContent( string data ) {
            this.Content = data;
        }

        protected override bool getExists() {
            // A BPM frame counts only when it parses to a positive integer. 128 counts, but 0 or
            // 12.5 does not, since a failed parse yields 0.
            if( this.Key == "TBPM" ) {
                if( String.IsNullOrEmpty ( this.Content ) ) { return false; }
                int size = -1;
                int.TryParse ( this.Content, out size );
                if( size <= 0 ) { return false; }
                return true;
            }
            return !String.IsNullOrEmpty ( this.Content );
        }
    }
}
