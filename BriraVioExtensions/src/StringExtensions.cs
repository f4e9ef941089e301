/*
 * Extension null-or-empty string checks that can be called even on a null reference.
 */
using System;

namespace BriraVio.Extensions
{
    public static class StringExtensions
    {
        public static bool IsNotNullOrEmpty(this string str) => !IsNullOrEmpty(str);

        public static bool IsNullOrEmpty(this string str) => String.IsNullOrEmpty(str);
    }
}
