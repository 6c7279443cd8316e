using System.IO;
using Helium.Abstractions.Interfaces;
using Newtonsoft.Json;

namespace HeliumAudioConverter.Classes
{
    /// <summary>
    /// The encoders' settings, kept as JSON in the file given to LoadSettings and SaveSettings.
    /// </summary>
    public class EncoderSettings : IEncoderSettings
    {
        /// <summary>
        /// These defaults apply until a file is loaded. PopulateObject overwrites only the
        /// properties present in the JSON, so a key missing from the file keeps its current value.
        /// </summary>
        public int AacBitrate { get; set; } = 192;
        public int Mp3Bitrate { get; set; } = 192;
        public int OggQuality { get; set; } = 5;
        public int FlacCompressionLevel { get; set; } = 5;
        public int WmaBitrate { get; set; } = 192;
        public int WavPackCompressionLevel { get; set; } = 2;

        /// <summary>
        /// Reads the settings from the file; a missing file leaves them as they are.
        /// </summary>
        public void LoadSettings(string filename)
        {
            if (File.Exists(filename))
            {
                JsonConvert.PopulateObject(File.ReadAllText(filename), this);
            }
        }

        public void SaveSettings(string filename)
        {
            // Replaces the whole file with the indented JSON of all six values.
            File.WriteAllText(filename, JsonConvert.SerializeObject(this, Formatting.Indented));
        }
    }
}
