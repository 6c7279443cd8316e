/*
 * Stores text with null turned into empty, every NUL removed and trailing whitespace trimmed, so
 * zero-padded fixed-width fields read back without padding.
 */
using System;

namespace ZalreLia.TagFormats
{
    public class Id3V1TextFrame : BaseTextFrame
    {
        #region public methods

        public override void SetContent(string content)
        {
            if (content == null)
            {
                base.SetContent(String.Empty);
                return;
            }

            base.SetContent(content.Replace("\0", "").TrimEnd());
        }

        #endregion
    }
}
