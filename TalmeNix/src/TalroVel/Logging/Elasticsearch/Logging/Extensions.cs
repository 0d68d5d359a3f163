/*
 * Formats name/value and cookie collections into newline-separated "key: value" text for log
 * fields, hiding secrets on the way. Keys named pw, password or logintoken, matched
 * case-insensitively, get a fixed mask. Other values that look like URLs or paths go through
 * Http.MaskPassword. The joined text is then cut by SafeRemove to the given length.
 */
using System;
using System.Collections.Specialized;
using System.Web;
using System.Linq;
using System.Collections.Generic;
using TalroVel.Communication;

namespace TalroVel.Logging.Elasticsearch.Logging
{
    public static class Extensions
    {
        /// <summary>
        /// Blank keys and the ALL_HTTP and ALL_RAW entries are dropped. GroupBy collapses repeated
        /// keys, so ToDictionary cannot throw on duplicates. A key holding the values 1 and 2
        /// becomes the line "a: 1|||2".
        /// </summary>
        public static string ToKvpEnterSeparatedString(this NameValueCollection values, int trimThreshold)
        {
            return values
                .AllKeys
                .Where(key => !ShouldHeaderBeSkipped(key))
                .GroupBy(key => key)
                .ToDictionary(
                    grouped => grouped.Key,
                    grouped => GetValues(values, grouped.Key)
                )
                .ToEnterSeparatedString()
                .SafeRemove(trimThreshold);
        }

        private static readonly string[] headersToBeSkipped = new string[] { "ALL_HTTP", "ALL_RAW" };

        private static bool ShouldHeaderBeSkipped(string headerName)
        {
            return string.IsNullOrWhiteSpace(headerName)
                || headersToBeSkipped.Any(h => h.Equals(headerName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// A value gets element-wise masking when its key is known to carry a URL, when it contains
        /// "://", or when it starts with "/".
        /// </summary>
        private static bool ShouldMaskValueElements(string key, string value)
        {
            return keysThatContainUrls.Contains(key) || value?.Contains("://") == true || value?.StartsWith("/") == true;
        }

        private static readonly HashSet<string> keysThatContainUrls = new HashSet<string>(new[] { "X-Original-URL" }, StringComparer.OrdinalIgnoreCase);

        private static readonly string[] keysToBeMasked = new string[] { "pw", "password", "logintoken" };
        private const string MaskedValue = "******";

        private static bool ShouldValueBeMasked(string key)
        {
            return keysToBeMasked.Any(skipKey => skipKey.Equals(key, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Masked keys return the fixed mask without their values ever being read. A key with no
        /// values yields an empty string.
        /// </summary>
        private static string GetValues(NameValueCollection collection, string key)
        {
            if (ShouldValueBeMasked(key))
            {
                return MaskedValue;
            }
            else
            {
                var values = collection.GetValues(key);
                if (values != null)
                {
                    return string.Join("|||", values.Select(x => ShouldMaskValueElements(key, x) ? Http.MaskPassword(x) : x));
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        private static string ToEnterSeparatedString(this IDictionary<string, string> dictionary)
        {
            return string.Join(Environment.NewLine, dictionary.Select(kvp => $"{kvp.Key}: {kvp.Value}"));
        }

        /// <summary>
        /// Cuts the string to startIndex characters and appends "...". For example, "abcdefghij"
        /// with limit 4 gives "abcd...", while strings at or under the limit come back unchanged. A
        /// null string throws, which is why callers use ?. before reaching it.
        /// </summary>
        public static string SafeRemove(this string value, int startIndex)
        {
            if (value.Length <= startIndex)
            {
                return value;
            }
            else
            {
                return value.Remove(startIndex) + "...";
            }
        }

        /// <summary>
        /// The cookie form applies no server-variable skip list and uses each cookie's single
        /// Value.
        /// </summary>
        public static string ToKvpEnterSeparatedString(this HttpCookieCollection cookies, int trimThreshold)
        {
            return cookies.AllKeys
                .Where(key => !string.IsNullOrWhiteSpace(key))
                .GroupBy(key => key)
                .ToDictionary(
                    grouped => grouped.Key,
                    grouped => GetValue(cookies, grouped.Key)
                )
                .ToEnterSeparatedString()
                .SafeRemove(trimThreshold);
        }

        /// <summary>
        /// Reads the cookie through the indexer on every access, using the same mask rules as
        /// name/value collections.
        /// </summary>
        private static string GetValue(HttpCookieCollection cookies, string key)
        {
            if (ShouldValueBeMasked(key))
            {
                return MaskedValue;
            }
            else
            {
                if (ShouldMaskValueElements(key, cookies[key].Value))
                {
                    return Http.MaskPassword(cookies[key].Value);
                }
                else
                {
                    return cookies[key].Value;
                }
            }
        }
    }
}
