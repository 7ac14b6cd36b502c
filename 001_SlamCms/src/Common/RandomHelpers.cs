/*
 * Builds random digit strings from one shared Random, locked during each draw so concurrent
 * callers never use it at once.
 */
using System;
using System.Text;

namespace SlamCms.Common
{
    public enum CharacterType
    {
        Digits
    }

    /// <summary>
    /// Random strings, e.g. short ids that group related trace entries.
    /// </summary>
    public static class RandomHelpers
    {
        private static readonly Random _random = new Random();

        public static string Generate(int length, CharacterType characterType)
        {
            const string characters = "0123456789";
            var result = new StringBuilder(length);
            lock (_random)
            {
                // Each character is an index 0-9 into the digits; length 0 gives an empty string.
                for (int i = 0; i < length; i++)
                    result.Append(characters[_random.Next(characters.Length)]);
            }
            return result.ToString();
        }
    }
}
