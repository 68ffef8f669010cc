/*
 * Turns an enum value into a short code made of the upper-case letters of its name; a value named
 * InProgress would give IP.
 */
using System;
using System.Linq;

namespace portal.Extensions
{
    public static class EnumExtensions
    {
        public static string ToCode<TEnum>(this TEnum value)
            where TEnum: struct, Enum
        {
            string s = value.ToString();
            return new string(s.Where(char.IsUpper).ToArray());
        }
    }
}
