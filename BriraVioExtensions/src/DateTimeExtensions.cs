/*
 * Converts DateTime values to invariant-culture 'yyyy-MM-dd HH:mm:ss' text and back; parsing
 * accepts only that exact pattern, so other text throws.
 */
using System;

namespace BriraVio.Extensions
{
    public static class DateTimeExtensions
    {
        public static string StandardDate(this DateTime dat) =>
            dat.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);

        public static DateTime DateFromStandardDate(this string stringDate) =>
            DateTime.ParseExact(stringDate, "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
    }
}
