/*
 * Adds Contains overloads that take a StringComparison, for a single string and for a list of
 * strings.
 */
using System;
using System.Collections.Generic;

namespace TalmeNix.Api.Dto
{
    public static class DtoExtensions
    {
        public static bool Contains(this string source, string toCheck, StringComparison comp)
        {
            return source.IndexOf(toCheck, comp) >= 0;
        }

        public static bool Contains(this List<string> source, string toCheck, StringComparison comp)
        {
            // True when at least one item holds toCheck; an empty list gives false, and a null
            // item throws.
            return source.FindAll(s => s.Contains(toCheck, comp)).Count > 0;
        }
    }
}
