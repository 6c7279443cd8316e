/*
 * Holds a fixed list of ID3v2 frame keys; IsUnhandledFrame reports whether a key is on it by
 * exact, case-sensitive comparison, so "priv" does not match.
 */
using System;
using System.Collections.Generic;

namespace ZalreLia.TagFormats
{
    public static class Id3V2UnhandledFrames
    {
        private static readonly List<String> Frames = new List<string>
        {
            "AENC",
            "ASPI",
            "COMR",
            "ENCR",
            "EQU2",
            "GEOB",
            "GRID",
            "LINK",
            "MCDI",
            "PRIV",
            "SEEK",
            "SIGN",
            "SYLT",
            "UFID",
            "USER"
        };

        public static bool IsUnhandledFrame(String key)
        {
            return Frames.IndexOf(key) > -1;
        }
    }
}
