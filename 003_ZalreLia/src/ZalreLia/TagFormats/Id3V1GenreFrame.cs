/*
 * Keeps a genre as both text and a byte index, and updating either one recomputes the other
 * through Id3V1GenreObject; the field counts as present only while the index is not 0xff, whatever
 * the text holds.
 */
namespace ZalreLia.TagFormats
{
    public class Id3V1GenreFrame : Id3V1TextFrame
    {
        protected override bool getExists() { return genreIndex != 0xff; }

        byte genreIndex = 0xff;

        public byte GenreIndex
        {
            get
            {
                return genreIndex;
            }
            set
            {
                genreIndex = value;
                Id3V1GenreObject genObject = new Id3V1GenreObject();
                base.SetContent(genObject.Genre(genreIndex));
            }
        }

        public override void SetContent(string genre)
        {
            base.SetContent(genre);
            Id3V1GenreObject genObject = new Id3V1GenreObject();
            genreIndex = genObject.Index(genre);
        }
    }
}
