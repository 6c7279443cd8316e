/*
 * Lets TagLib read and write tags through a caller-supplied stream rather than a path; reads and
 * writes share that one stream, and TagLib's close call never disposes it.
 */
using System.IO;
using TagLib;

namespace ZalreLia.TagFormats.Vorbis
{
    public class SimpleFile
    {
        public string Name {get; set;}
        public Stream Stream {get; set;}

        public SimpleFile(string Name, Stream Stream)
        {
            this.Name = Name;
            this.Stream = Stream;
        }
    }

    public class SimpleFileAbstraction : TagLib.File.IFileAbstraction
    {
        private SimpleFile file;

        public SimpleFileAbstraction(SimpleFile file)
        {
            this.file = file;
        }

        public string Name
        {
            get { return file.Name; }
        }

        public Stream ReadStream
        {
            get { return file.Stream; }
        }

        public Stream WriteStream
        {
            get { return file.Stream; }
        }

        public void CloseStream(Stream stream)
        {
            // Closing only rewinds the stream, leaving it open so the caller can read the result
            // from the start.
            stream.Position = 0;
        }
    }
}
