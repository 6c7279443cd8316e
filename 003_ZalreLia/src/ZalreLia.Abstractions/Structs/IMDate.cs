/*
 * Holds a date with an optional time, parsed from text such as 2023, 2023-05, 2023/05/06 or
 * 2023-05-06T14:30:15. Populate clears every field, then fills year, month, day and time in that
 * order. It stops at the first missing or out-of-range part, so the fields it sets always form a
 * valid leading part of the date. IsEmpty reports whether a year was obtained.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace ZalreLia.Abstractions.Structs
{
	public struct IMDate
	{
		/// <summary>
		/// Each (?![0-9]) rejects over-long digit runs, so 20231 does not match; with no end
		/// anchor, text after the last valid part is ignored.
		/// </summary>
		private static readonly Regex DatePattern = new Regex(
			@"^(?<year>[0-9]{4})(?![0-9])(?:[-/](?<month>[0-9]{1,2})(?![0-9])(?:[-/](?<day>[0-9]{1,2})(?![0-9])(?:(?:[Tt]|\s+)(?<hours>[0-9]{1,2}):(?<minutes>[0-9]{1,2})(?![0-9])(?::(?<seconds>[0-9]{1,2})(?![0-9]))?)?)?)?",
			RegexOptions.CultureInvariant);

		public int Year { get; set; }
		public int Month { get; private set; }
		public int Day { get; private set; }
		public int Hours { get; private set; }
		public int Minutes { get; private set; }
		public int Seconds { get; private set; }

		public bool IsEmpty => Year <= 0;

		/// <summary>
		/// Sets only the date parts; Hours, Minutes and Seconds keep whatever they held before.
		/// </summary>
		public void Assign(int year, int month, int day)
		{
			Year = year;
			Month = month;
			Day = day;
		}

		public void Populate(string value)
		{
			// Clearing first means each early return below leaves an empty or partial result,
			// never values from an earlier parse.
			Year = 0;
			Month = 0;
			Day = 0;
			Hours = 0;
			Minutes = 0;
			Seconds = 0;

			if (string.IsNullOrEmpty(value))
			{
				return;
			}

			Match match = DatePattern.Match(value.Trim('\0', ' ', '\t', '\r', '\n'));
			if (!match.Success)
			{
				return;
			}

			int year = GetNumber(match, "year");
			if (year <= 0)
			{
				return;
			}

			Year = year;

			// A missing group yields -1 and fails the range test, so "2023" ends as Year 2023,
			// Month 0, Day 0.
			int month = GetNumber(match, "month");
			if (month < 1 || month > 12)
			{
				return;
			}

			Month = month;

			int day = GetNumber(match, "day");
			// Year is 1 to 9999 here, so DaysInMonth accepts it; "2024-02-30" keeps year and month
			// but leaves Day 0.
			if (day < 1 || day > DateTime.DaysInMonth(year, month))
			{
				return;
			}

			Day = day;

			int hours = GetNumber(match, "hours");
			int minutes = GetNumber(match, "minutes");
			// Seconds may be absent and default to 0, but missing hours or minutes give -1 and
			// drop the whole time part, as does 25:00.
			int seconds = match.Groups["seconds"].Success ? GetNumber(match, "seconds") : 0;
			if (hours < 0 || hours > 23 || minutes < 0 || minutes > 59 || seconds < 0 || seconds > 59)
			{
				return;
			}

			Hours = hours;
			Minutes = minutes;
			Seconds = seconds;
		}

		private static int GetNumber(Match match, string group)
		{
			Group found = match.Groups[group];
			if (!found.Success)
			{
				return -1;
			}

			// Groups hold at most four ASCII digits, so parsing with NumberStyles.None cannot fail
			// or overflow here.
			return int.Parse(found.Value, NumberStyles.None, CultureInfo.InvariantCulture);
		}
	}
}
