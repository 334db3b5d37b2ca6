/*
 * A three-part double vector with component-wise sum and scaling by one number; ToString writes
 * each component with six decimals, right-aligned in a 15-character column and in the invariant
 * culture, so 1.5 always prints as "1.500000" padded to 15.
 */
using System;
using System.Globalization;

namespace CommonNet.Math {
    internal struct Vector3D {
        public double X { get; set; }

        public double Y { get; set; }

        public double Z { get; set; }

        public Vector3D(double x, double y, double z) {
            X = x;
            Y = y;
            Z = z;
        }

        public static Vector3D operator +(Vector3D v1, Vector3D v2) {
            return new Vector3D(v1.X + v2.X, v1.Y + v2.Y, v1.Z + v2.Z);
        }

        public static Vector3D operator *(Vector3D v1, double v2) {
            return new Vector3D(v1.X * v2, v1.Y * v2, v1.Z * v2);
        }

        /// <summary>
        /// Dividing by zero does not throw; the components become infinity or NaN.
        /// </summary>
        public static Vector3D operator /(Vector3D v1, double v2) {
            return new Vector3D(v1.X / v2, v1.Y / v2, v1.Z / v2);
        }

        public override string ToString() {
            return String.Format(CultureInfo.InvariantCulture, "{0,15:0.000000} {1,15:0.000000} {2,15:0.000000}", X, Y, Z);
        }
    }
}
