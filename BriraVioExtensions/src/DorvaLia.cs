/*
 * Two static helpers: To converts a value to T under the invariant culture, and RandomLongNumber
 * builds a string of random decimal digits from one shared Random.
 */
using System;
using System.Globalization;
using System.Text;

namespace BriraVio.Extensions
{
    public static class DorvaLia
    {
        private static readonly Random random = new Random();

        public static T To<T>(object value) => (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);

        public static string RandomLongNumber(int digits)
        {
            var number = new StringBuilder(digits);
            for (var i = 0; i < digits; i++)
            {
                number.Append(random.Next(10));
            }
            return number.ToString();
        }
    }
}
