using System;
using System.Security.Cryptography;
using System.Text;

namespace SlamCms.Common
{
    public static class StringExtensionMethods
    {
        /// <summary>
        /// Shorthand for string.Format(format, args).
        /// </summary>
        public static string F(this string format, params object[] args)
        {
            return string.Format(format, args);
        }

        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        public static bool IsGuid(this string value)
        {
            Guid guid;
            return Guid.TryParse(value, out guid);
        }

        /// <summary>
        /// Lowercase hexadecimal MD5 of the UTF-8 bytes, e.g. for file or folder names.
        /// </summary>
        public static string GetMD5Hash(this string value)
        {
            using (var md5 = MD5.Create())
            {
                var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(value ?? string.Empty));
                return BitConverter.ToString(hash).Replace("-", string.Empty).ToLowerInvariant();
            }
        }

        /// <summary>
        /// Appends suffix unless value already ends with it; a null value gives the suffix alone.
        /// </summary>
        public static string EnsureEndsWith(this string value, string suffix)
        {
            value = value ?? string.Empty;
            return value.EndsWith(suffix, StringComparison.Ordinal) ? value : value + suffix;
        }

        /// <summary>
        /// Cuts value to at most maxLength characters, ending the shortened text with "...".
        /// </summary>
        public static string TruncateWithEllipsis(this string value, int maxLength)
        {
            const string ellipsis = "...";
            if (value == null || value.Length <= maxLength)
            {
                return value;
            }
            if (maxLength <= ellipsis.Length)
            {
                return value.Substring(0, maxLength);
            }
            return value.Substring(0, maxLength - ellipsis.Length).TrimEnd() + ellipsis;
        }
    }
}
