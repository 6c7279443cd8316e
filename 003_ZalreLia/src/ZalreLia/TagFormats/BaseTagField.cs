using System.IO;

namespace ZalreLia.TagFormats
{
    /// <summary>
    /// Base for tag fields. Subclasses override loading, saving, size and presence; the defaults
    /// here load and save nothing.
    /// </summary>
    public class BaseTagField
    {
        protected virtual void Clear()
        {
        }

        /// <summary>
        /// FrameSize reads through this hook, so a field that does not override it reports size 0.
        /// </summary>
        protected virtual long getFrameSize() { return 0; }
        /// <summary>
        /// Exists reads through this hook. By default it returns the flag passed to the
        /// constructor, which is false otherwise.
        /// </summary>
        protected virtual bool getExists() { return exists; }

        private string key = string.Empty;
        private bool exists = false;

        public virtual void LoadFromStream(Stream stream, bool unsynchroization = false) { }
        public virtual void SaveToStream(Stream stream) { }

        public BaseTagField() { }

        public BaseTagField(string key, bool exists)
        {
            this.key = key;
            this.exists = exists;
        }

        /// <summary>
        /// Property to get the position of the field in the stream
        /// </summary>
        public long OffsetInStream
        {
            get
            {
                return offsetInStream;
            }
        }

        protected long offsetInStream;

        /// <summary>
        /// Property to get the size of the frame
        /// </summary>
        /// <value>The size of the frame.</value>
        public long FrameSize
        {
            get
            {
                return getFrameSize();
            }
        }

        /// <summary>
        /// Property to get or set the non localized key for the field
        /// </summary>
        public string Key
        {
            get
            {
                return key;
            }
            set
            {
                key = value;
            }
        }


        // Property to get the return value of the field exists
        public bool Exists
        {
            get
            {
                return getExists();
            }
        }

    }
}
