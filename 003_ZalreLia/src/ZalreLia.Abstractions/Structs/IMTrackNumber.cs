/*
 * Parses track or disc text of the form n or n/m into Current and Total, and formats it back.
 * Missing or unparseable parts become -1. ContentAsString writes only positive parts, so 3/12
 * round-trips, 3 gives "3" and a total alone gives "/12".
 */
using System.Globalization;
using ZalreLia.Abstractions.Interfaces;

namespace ZalreLia.Abstractions.Structs
{
	public struct IMTrackNumber
	{
		private static readonly char[] TrimCharacters = { '\0', ' ', '\t', '\r', '\n' };

		public int Current { get; set; }
		public int Total { get; set; }

		public void Populate(string value)
		{
			// -1 marks an absent number; null or empty input leaves both at -1.
			Current = -1;
			Total = -1;

			if (string.IsNullOrEmpty(value))
			{
				return;
			}

			string text = value.Trim(TrimCharacters);
			// Only the first slash splits: in "3/12/1" the total text "12/1" fails to parse and
			// Total becomes -1.
			int slash = text.IndexOf('/');
			if (slash < 0)
			{
				Current = ParseNumber(text);
				return;
			}

			Current = ParseNumber(text.Substring(0, slash));
			Total = ParseNumber(text.Substring(slash + 1));
		}

		public string ContentAsString(IIMTagSettings settings)
		{
			if (Current > 0 && Total > 0)
			{
				return string.Format(CultureInfo.InvariantCulture, "{0}/{1}", Current, Total);
			}

			if (Current > 0)
			{
				return Current.ToString(CultureInfo.InvariantCulture);
			}

			if (Total > 0)
			{
				return string.Format(CultureInfo.InvariantCulture, "/{0}", Total);
			}

			return string.Empty;
		}

		private static int ParseNumber(string text)
		{
			int number;
			// NumberStyles.None rejects signs and inner spaces, so "-2" or "1 2" give -1, as does
			// a number beyond int range.
			if (int.TryParse(text.Trim(TrimCharacters), NumberStyles.None, CultureInfo.InvariantCulture, out number))
			{
				return number;
			}

			return -1;
		}
	}
}
