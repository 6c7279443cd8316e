/*
 * Holds the IAudioFile passed to its constructor, unchecked and unchanged, and exposes it through
 * the read-only AudioFile property.
 */
using ZalreLia.Abstractions.Interfaces;

namespace ZalreLia
{
    public class BaseAudioFile
    {
        private readonly IAudioFile audioFile;

        public IAudioFile AudioFile
        {
            get
            {
                return this.audioFile;
            }
        }

        public BaseAudioFile(IAudioFile audioFile)
        {
            this.audioFile = audioFile;
        }
    }
}
