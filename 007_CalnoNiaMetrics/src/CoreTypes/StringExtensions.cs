using System;

namespace CalnoNia.Metrics.CoreTypes
{
    /// <summary>
    /// String helpers that .NET Framework 4.8 lacks.
    /// </summary>
    internal static class StringExtensions
    {
        /// <summary>
        /// True when value occurs in text under the given comparison.
        /// </summary>
        internal static bool Contains(this string text, string value, StringComparison comparisonType)
        {
            return text.IndexOf(value, comparisonType) >= 0;
        }
    }
}
