/*
 * Base class for the M4A tag atom types. It holds shared value slots: a text value, a 16-bit value
 * and a current/total pair. It also caches `frameSize`, which subclasses set in their size
 * override. Its load only records the start offset and its save writes nothing, so subclasses do
 * the real parsing and writing.
 */
using System.IO;
using ZalreLia.Abstractions.Interfaces;

namespace ZalreLia.TagFormats.M4A {
    public class M4ABaseTagAtom : BaseTagField {
        protected long frameSize;

        public string Content { get; set; }

        public short Int16Value { get; set; }

        public short Current { get; set; }
        public short Total { get; set; }

        protected virtual void updateTagSize() {
        }

        protected override long getFrameSize() { return frameSize; }

        /// <summary>
        /// Returns the cached field without recomputing it, so it reflects the last size
        /// calculation.
        /// </summary>
        public long TotalFrameSize => frameSize;

        public override void LoadFromStream(Stream stream, bool unsynchroization = false) {
            offsetInStream = stream.Position;
        }

        public virtual void SaveToStream(Stream stream, IIMTagSettings session) {
        }
        public M4ABaseTagAtom() { }

        public M4ABaseTagAtom(string key) { Key = key; }

    }
}
