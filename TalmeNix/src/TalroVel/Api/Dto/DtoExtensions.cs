/*
 * Substring tests that take a StringComparison: the string overload uses IndexOf, and the list
 * overload is true when any element passes that test.
 */
using System;
using System.Collections.Generic;

namespace TalroVel.Api.Dto
{
    public static class DtoExtensions
    {
        public static bool Contains(this string source, string toCheck, StringComparison comp)
        {
            return source.IndexOf(toCheck, comp) >= 0;
        }

        public static bool Contains(this List<string> source, string toCheck, StringComparison  comp)
        {
            return source.FindAll(s => s.Contains(toCheck, comp)).Count > 0;
        }
    }

}
