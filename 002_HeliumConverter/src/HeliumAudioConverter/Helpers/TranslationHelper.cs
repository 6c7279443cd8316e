using System.Collections.Generic;
using Helium.Abstractions.Types;

namespace HeliumAudioConverter.Helpers
{
    public static class TranslationHelper
    {
        /// <summary>
        /// "ReversedTitleOptions" set to "no" keeps the mode-first title in EncoderOptions.
        /// </summary>
        private static readonly Dictionary<string, string> Strings = new Dictionary<string, string> {
            { "options", "Options" },
            { "ReversedTitleOptions", "no" },
        };

        /// <summary>
        /// The text for the key; the key itself when it has none.
        /// </summary>
        public static string GetString(string key, StringCasing casing)
        {
            // The casing argument is not used. An unknown key comes back unchanged, for example
            // "Mp3" gives "Mp3".
            return Strings.TryGetValue(key, out string text) ? text : key;
        }
    }
}
