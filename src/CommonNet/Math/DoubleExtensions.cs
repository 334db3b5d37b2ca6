namespace CommonNet.Math {
    internal static class DoubleExtensions {
        private const string doubleFormat = "F17";

        public static string ToRoundTripString(this double d)
        {
            return d.ToString(doubleFormat);
        }
    }
}
