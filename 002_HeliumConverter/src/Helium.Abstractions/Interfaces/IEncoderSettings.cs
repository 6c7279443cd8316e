namespace Helium.Abstractions.Interfaces
{
    /// <summary>
    /// Encoder settings shared by all option pages through ServiceLocator. LoadSettings and
    /// SaveSettings move them from and to a file.
    /// </summary>
    public interface IEncoderSettings
    {
        /// <summary>kbit/s, also used for M4A and MP4</summary>
        int AacBitrate { get; set; }

        /// <summary>kbit/s</summary>
        int Mp3Bitrate { get; set; }

        /// <summary>0 to 10</summary>
        int OggQuality { get; set; }

        /// <summary>0 to 8</summary>
        int FlacCompressionLevel { get; set; }

        /// <summary>kbit/s</summary>
        int WmaBitrate { get; set; }

        /// <summary>1 (fast) to 4 (very high)</summary>
        int WavPackCompressionLevel { get; set; }

        void LoadSettings(string filename);

        void SaveSettings(string filename);
    }
}
