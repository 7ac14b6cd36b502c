using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;

namespace SlamCms.Common
{
    /// <summary>
    /// <para>Provides methods for ensuring the value of a variable is set in accordance to specific criteria.</para>
    /// </summary>
    [DebuggerStepThrough]
    public static class Ensure
    {
        /// <summary>
        /// Formats the specified value.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <param name="args">The arguments.</param>
        /// <returns>The formatted string.</returns>
        public static string Format(string format, params object[] args)
        {
            // Uses the current culture, so numbers and dates in messages follow the thread's
            // culture.
            return string.Format(CultureInfo.CurrentCulture, format, args);
        }

        /// <summary>
        /// Ensures the argument value is not <see cref="System.String.IsNullOrEmpty"/>, <para>otherwise throws <see cref="System.ArgumentNullException"/>.</para>
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="parameterName">Name of the parameter.</param>
        /// <param name="message">The message.</param>
        /// <exception cref="System.ArgumentNullException">Thrown if <paramref name="value"/> is <see cref="System.String.IsNullOrEmpty"/>, <paramref name="parameterName"/> is used to populate the ArgumentNullException. TMessage specifical details regarding the ArgumentNullException.</exception>
        public static void ArgumentNotNullOrEmpty(string value, string parameterName, string message = "")
        {
            // An empty string also throws ArgumentNullException, not ArgumentException.
            if (value.IsNullOrEmpty())
            {
                throw new ArgumentNullException(parameterName, message);
            }
        }

        /// <summary>
        /// Ensures the argument value is not null, otherwise throws <see cref="System.ArgumentNullException"/>.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="parameterName">Name of the parameter.</param>
        /// <param name="message">The message.</param>
        /// <exception cref="System.ArgumentNullException">Thrown if <paramref name="value"/> is null, <paramref name="parameterName"/> is used to populate the ArgumentNullException. The specified message specifical details regarding the ArgumentNullException.</exception>
        public static void ArgumentNotNull(object value, string parameterName, string message = "")
        {
            if (value == null)
            {
                throw new ArgumentNullException(parameterName, message);
            }
        }

        /// <summary>
        /// Ensures the collection is not null, otherwise throws <see cref="System.ArgumentNullException"/>, and not empty, otherwise throws <see cref="System.ArgumentOutOfRangeException"/>.
        /// </summary>
        public static void ArgumentNotEmpty<T>(IEnumerable<T> collection, string parameterName, string message = "")
        {
            // Null and empty are reported with different exception types.
            if (collection == null)
            {
                throw new ArgumentNullException(parameterName, message);
            }
            // Any stops at the first element, but this check still consumes a sequence that can
            // only be enumerated once.
            if (!collection.Any())
            {
                throw new ArgumentOutOfRangeException(parameterName, message);
            }
        }

        /// <summary>
        /// Ensures that <paramref name="value"/> is within the range of <paramref name="minValue"/> and <paramref name="maxValue"/>, inclusively - otherwise throws <see cref="ArgumentOutOfRangeException"/>.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="minValue">The min value.</param>
        /// <param name="maxValue">The max value.</param>
        /// <param name="parameterName">Name of the parameter.</param>
        /// <param name="message">The message.</param>
        public static void ArgumentNotOutOfRangeExclusive(int value, int minValue, int maxValue, string parameterName, string message = "")
        {
            // Both bounds are accepted: with min 1 and max 10, values 1 and 10 pass while 0 and 11
            // throw. The exception carries the rejected value as ActualValue.
            if (value < minValue || value > maxValue)
            {
                throw new ArgumentOutOfRangeException(parameterName, value, message);
            }
        }

        /// <summary>
        /// Ensures the property value is not null.
        /// </summary>
        public static void PropertyNotNull(object value)
        {
            if (value == null)
            {
                // Always reports the parameter name "value", whatever property was checked.
                throw new ArgumentNullException("value");
            }
        }
    }
}
