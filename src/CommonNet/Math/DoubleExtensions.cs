/*
 * Formats a double with the round-trip "R" specifier under invariant culture, so the decimal
 * separator is always a period.
 */
using System.Globalization;

namespace CommonNet.Math {
    internal static class DoubleExtensions {
        private const string doubleFormat = "R";

        public static string ToRoundTripString(this double d)
        {
            return d.ToString(doubleFormat, CultureInfo.InvariantCulture);
        }
    }
}
