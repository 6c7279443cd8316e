/*
 * Holds an integer field that counts as present only when positive, so 0 and -1 mean absent;
 * SetByString leaves the old value when the text does not parse.
 */
namespace ZalreLia.TagFormats
{
    public class BaseValueFrame : BaseTagField
    {
        #region Public properties

        public int Content
        {
            get;
            set;
        }

        #endregion

        #region methods

        protected override bool getExists()
        {
            return (Content > 0);
        }

        public void SetByString(string value)
        {
            int myVal;
            if (int.TryParse(value, out myVal))
            {
                Content = myVal;
            }
        }

        #endregion

    }
}
