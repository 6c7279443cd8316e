/*
 * Packs a DateTime's date, without its time, into a 16-bit DOS date.
 */
using System;
namespace ZalreLia.Helpers
{
    public static class DateTimeExtensions
    {

        public static UInt16 ToDosDateTime(this DateTime dateTime)
        {
            uint day = (uint)dateTime.Day;
            uint month = (uint)dateTime.Month;
            uint year;

            year = (uint)(dateTime.Year - 1980);

            // Years before 1980 go negative, wrap to a huge uint and also throw, so only 1980 to
            // 2107 pass.
            if (year > 127) { throw new ArgumentOutOfRangeException("Cannot represent the year."); }

            // Day fills bits 0-4, month 5-8, years since 1980 9-15: 2000-03-15 gives 15 | 96 |
            // 10240 = 10351.
            return (UInt16)(day | (month << 5) | (year << 9));
        }
    }
}
