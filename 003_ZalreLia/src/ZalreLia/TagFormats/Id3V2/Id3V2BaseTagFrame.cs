/*
 * Serves as the base for ID3v2 frames. Loading only records the stream position where the frame
 * body starts. Saving first calls the updateTagSize hook so a subclass can recompute frameSize. It
 * then writes the ten-byte frame header: the key's ASCII bytes, the size (syncsafe when SaveId3V24
 * is set, plain otherwise) and two zero flag bytes. Subclasses write their body after calling
 * base.SaveToStream.
 */
using System;
using System.IO;
using System.Text;
using ZalreLia.Abstractions.Interfaces;

namespace ZalreLia.TagFormats {
	public class Id3V2BaseTagFrame : BaseTagField {
		public bool IsMp3File { get; set; }
		protected long frameSize;
		private readonly bool dataLengthIndicator;

		protected virtual void updateTagSize( Id3V2TagModes modes ) {
		}

		protected override long getFrameSize() {
			return frameSize;
		}

		public long TotalFrameSize {
			get {
				// Adds the ten header bytes to the body size, so a 20-byte body gives 30.
				return frameSize + 10;
			}
		}

		public override void LoadFromStream( Stream stream, bool unsynchroization = false ) {
			offsetInStream = stream.Position;
		}

		public virtual void SaveToStream( Stream stream, Id3V2TagModes modes, IIMTagSettings session ) {
			updateTagSize ( modes );
			byte tempByte = 0;
			byte[] tempBytes = Encoding.ASCII.GetBytes ( Key );
			stream.Write ( tempBytes, 0, Key.Length );
			// write size here
			if( modes.SaveId3V24 ) {
				CommonHelpers.WriteSyncSafeInteger ( stream, (int) frameSize );
			}
			else {
				CommonHelpers.WriteSize ( stream, (int) frameSize );
			}

			// oh yeah just 2 flags..
			stream.WriteByte ( tempByte );
			stream.WriteByte ( tempByte );
		}

		public Id3V2BaseTagFrame() : base () { }

		public Id3V2BaseTagFrame( string key ) {
			Key = key;
		}

		/// <summary>
		/// When key is empty the header's key is used, so header must not be null in that case; a
		/// supplied key overrides it.
		/// </summary>
		public Id3V2BaseTagFrame( Id3V2FrameHeader header, string key = "" ) {
			if( String.IsNullOrEmpty ( key ) ) {
				Key = header.Key;
			}
			else {
				Key = key;
			}
			if( header != null ) {
				frameSize = header.Size;

				this.dataLengthIndicator = header.DataLengthIndicator;
			}
		}

		public bool DataLengthIndicator {
			get {
				return dataLengthIndicator;
			}
		}
	}
}
