/*
 * Writes one Lyrics3 v2 field as ASCII: the key, a five-digit zero-padded length, then the
 * content. Lyrics3Tag calls it for every frame except IND.
 */
using System.IO;
using System.Linq;
using System.Text;

namespace ZalreLia.TagFormats.Lyrics3
{
    public class Lyrics3Frame
    {
        public string Key { get; set; }
        public string Content { get; set; }

        public void SaveToStream(Stream stream)
        {
            // The key's ASCII bytes are written with no length check; Lyrics3Tag reads keys back
            // as three bytes.
            byte[] buffer = new byte[Key.Length];
            buffer = Encoding.ASCII.GetBytes(Key);
            stream.Write(buffer, 0, buffer.Length);

            //Write content
            string content = this.Content;
            //if exceeds max size go ahead and truncate it
            if (this.Content.Length > 99999)
            {
                // Five length digits hold at most 99999, so longer content is cut to that many
                // characters.
                content = Content.Substring(0, 99999);
            }

            //Ignore al leading '?' on content
            int startIndex = 0;
            // Only the first byte is tested, so at most one leading '?' is dropped, and the
            // written length is reduced by the same one: "?abc" writes "00003" followed by "abc".
            buffer = Encoding.ASCII.GetBytes(content);
            if (buffer.Length > 0)
            {
                if (buffer[0] == '?')
                {
                    startIndex = 1;
                }
            }
            //write content length
            string contentLength = CommonHelpers.ZeroPadString(content.Length - startIndex, 5);
            buffer = Encoding.ASCII.GetBytes(contentLength);
            stream.Write(buffer, 0, buffer.Length);

            //and write content
            buffer = Encoding.ASCII.GetBytes(content);
            if (buffer.Length > 0)
            {
                if (buffer[0] == '?')
                {
                    byte[] result = buffer.Skip(1).Take(buffer.Length - 1).ToArray();
                    stream.Write(result, 0, result.Length);
                    return;
                }
            }
            stream.Write(buffer, 0, buffer.Length);
        }
    }
}
