using System;
using System.Globalization;

namespace SlamCms.Common
{
    /// <summary>
    /// Builds the exceptions that the library throws, so callers can write "throw Error.X(...)".
    /// </summary>
    internal static class Error
    {
        public static ArgumentNullException ArgumentNull(string parameterName)
        {
            return new ArgumentNullException(parameterName);
        }

        public static InvalidOperationException InvalidOperation(string messageFormat, params object[] messageArgs)
        {
            return new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, messageFormat, messageArgs));
        }
    }
}
