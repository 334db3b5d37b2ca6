/*
 * Gives the sine and cosine of an angle in radians as two outputs.
 */
namespace CommonNet.Math {
    internal static class MathExtensions {
        public static void SinCos(double radians, out double sin, out double cos) {
            sin = System.Math.Sin(radians);
            cos = System.Math.Cos(radians);
        }
    }
}
