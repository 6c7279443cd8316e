namespace ZalreLia.TagFormats.APEv2
{
    /// <summary>
    /// List of APEv2 ReadOnly constants
    /// </summary>
    public class APEv2ReadOnlyTagFrameConstants
    {
        /// <summary>
        /// Read Only
        /// </summary>
        public const string MM_BPM = "MM/BPM";
        /// <summary>
        /// Read Only
        /// </summary>
        public const string WM_BPM = "WM/BPM";
    }
}
