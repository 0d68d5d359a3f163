using System;
using Newtonsoft.Json;

namespace TalroVel
{
    /// <summary>
    /// Helpers shared by the connectors, the HTTP classes and the uploader.
    /// </summary>
    public static class PublicCommonUtil
    {
        public static T DeserializeJson<T>(this string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        /// <summary>
        /// The base64 text of the data's MD5 hash.
        /// </summary>
        public static string MD5(byte[] data)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                return Convert.ToBase64String(md5.ComputeHash(data));
            }
        }

        /// <summary>
        /// Accepts a null receiver, which equals only a null value.
        /// </summary>
        public static bool EqualsIgnoreCase(this string value, string other)
        {
            return string.Equals(value, other, StringComparison.OrdinalIgnoreCase);
        }
    }
}
