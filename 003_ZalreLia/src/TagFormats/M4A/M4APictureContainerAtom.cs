/*
 * Groups the picture "data" children of one cover-art atom. Loading parses child atoms until this
 * atom's body or the stream ends, keeping only valid ones. Saving writes the key header, then each
 * kept picture. Its size is 8 plus the children's sizes.
 */
using System.Collections.Generic;
using System.IO;
using ZalreLia.Abstractions.Interfaces;
using ZalreLia.AudioFormats.M4A;

namespace ZalreLia.TagFormats.M4A {
    public class M4APictureContainerAtom : M4ABaseTagAtom {
        private readonly List<M4APictureAtom> atomList = new List<M4APictureAtom>();

        public M4APictureContainerAtom(string key) : base(key) { }

        public List<M4APictureAtom> AtomList => atomList;

        public int Size { get; set; }

        protected override bool getExists() {
            return atomList.Count > 0;
        }

        protected override long getFrameSize() {
            int totalSizeOfPictures = 0;
            foreach (M4APictureAtom atom in atomList) {
                totalSizeOfPictures += (int)atom.FrameSize;
            }

            frameSize = 8 + totalSizeOfPictures;

            return frameSize;
        }

        private void addPictureAtom(Stream stream) {
            M4APictureAtom picAtom = new M4APictureAtom();
            picAtom.LoadFromStream(stream);
            if (picAtom.Valid) {
                atomList.Add(picAtom);
            }
        }

        public override void LoadFromStream(Stream stream, bool unsynchroization = false) {
            //there can be more than one picture...
            long frameOffset = stream.Position;
            // `Size` must be set to the whole atom size before loading; the body ends `Size` - 8
            // bytes past the start, e.g. `Size` 1000 gives a 992-byte window.
            while (stream.Position < (frameOffset + Size - 8) && stream.Position < stream.Length) {
                addPictureAtom(stream);
            }
        }

        public override void SaveToStream(Stream stream, IIMTagSettings session) {
            M4AHelpers.WriteAtomHeader(stream, Key, (int)FrameSize);

            foreach (M4APictureAtom pic in atomList) {
                pic.SaveToStream(stream, session);
            }
        }
    }
}
