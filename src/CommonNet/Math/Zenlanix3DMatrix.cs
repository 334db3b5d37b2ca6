/*
 * Builds and applies 3D rotations held in the upper-left 3x3 block of a 4x4 jagged array that
 * starts as identity. Set composes yaw, then pitch, then roll by post-multiplying elemental
 * rotations, and SetReverse composes the negated angles in the opposite order to get the inverse.
 * GetEulerAngles recovers the angles, so Transpose can rebuild the inverse from them. Rotate
 * applies the matrix to a column vector, and each axis getter and setter reads or writes one
 * column.
 */
using System;

namespace CommonNet.Math {
    internal class Zenlanix3DMatrix {
        private readonly double[][] mMatrix;

        public Zenlanix3DMatrix() {
            mMatrix = new double[4][];
            mMatrix[0] = new double[4];
            mMatrix[1] = new double[4];
            mMatrix[2] = new double[4];
            mMatrix[3] = new double[4];
            Reset();
        }

        /// <summary>
        /// reverse selects SetReverse, giving the inverse of the rotation these angles produce
        /// without it.
        /// </summary>
        public Zenlanix3DMatrix(double yaw_radians, double pitch_radians, double roll_radians, bool reverse = false)
            : this() {
            if (reverse) {
                SetReverse(yaw_radians, pitch_radians, roll_radians);
            } else {
                Set(yaw_radians, pitch_radians, roll_radians);
            }
        }

        public Zenlanix3DMatrix(Vector3D in_rotations, bool reverse = false)
            : this() {
            if (reverse) {
                SetReverse(in_rotations);
            } else {
                Set(in_rotations);
            }
        }

        public Vector3D GetXAxis() {
            return new Vector3D {X = mMatrix[0][0], Y = mMatrix[1][0], Z = mMatrix[2][0]};
        }

        public Vector3D GetYAxis() {
            return new Vector3D {X = mMatrix[0][1], Y = mMatrix[1][1], Z = mMatrix[2][1]};
        }

        public Vector3D GetZAxis() {
            return new Vector3D {X = mMatrix[0][2], Y = mMatrix[1][2], Z = mMatrix[2][2]};
        }

        public void SetXAxis(Vector3D axis) {
            mMatrix[0][0] = axis.X;
            mMatrix[1][0] = axis.Y;
            mMatrix[2][0] = axis.Z;
        }

        public void SetYAxis(Vector3D axis) {
            mMatrix[0][1] = axis.X;
            mMatrix[1][1] = axis.Y;
            mMatrix[2][1] = axis.Z;
        }

        public void SetZAxis(Vector3D axis) {
            mMatrix[0][2] = axis.X;
            mMatrix[1][2] = axis.Y;
            mMatrix[2][2] = axis.Z;
        }

        /// <summary>
        /// Inverts by round-tripping through Euler angles rather than swapping entries; this
        /// matches the true transpose only while the 3x3 block is a rotation, and the fourth row
        /// and column come back as identity.
        /// </summary>
        public Zenlanix3DMatrix Transposed() {
            return new Zenlanix3DMatrix(GetEulerAngles(), true);
        }

        public void Transpose() {
            SetReverse(GetEulerAngles());
        }

        /// <summary>
        /// SetYaw resets to a pure yaw rotation, then Pitch and Roll post-multiply, giving Yaw *
        /// Pitch * Roll.
        /// </summary>
        private void Set(double yaw_radians, double pitch_radians, double roll_radians) {
            SetYaw(yaw_radians);
            Pitch(pitch_radians);
            Roll(roll_radians);
        }

        /// <summary>
        /// Vector layout is X = pitch, Y = yaw, Z = roll.
        /// </summary>
        public void Set(Vector3D in_rotations) {
            Set(in_rotations.Y, in_rotations.X, in_rotations.Z);
        }

        /// <summary>
        /// Inverse of Set: (Y * P * R) inverted equals R(-roll) * P(-pitch) * Y(-yaw), since each
        /// elemental rotation is undone by its negated angle.
        /// </summary>
        private void SetReverse(double yaw_radians, double pitch_radians, double roll_radians) {
            SetRoll(-roll_radians);
            Pitch(-pitch_radians);
            Yaw(-yaw_radians);
        }

        public void SetReverse(Vector3D in_rotations) {
            SetReverse(in_rotations.Y, in_rotations.X, in_rotations.Z);
        }

        /// <summary>
        /// Loads the identity; the parameterless constructor calls it, so every instance starts as
        /// identity.
        /// </summary>
        private void Reset() {
            for (var row = 0; row < 4; row++) {
                for (var col = 0; col < 4; col++) {
                    if (col == row) {
                        mMatrix[row][row] = 1.0;
                    } else {
                        mMatrix[row][col] = 0.0;
                    }
                }
            }
        }

        /// <summary>
        /// All zeros, so Multiply's sums accumulate from nothing.
        /// </summary>
        private void Zero() {
            for (var row = 0; row < 4; row++) {
                for (var col = 0; col < 4; col++) {
                    mMatrix[row][col] = 0;
                }
            }
        }

        /// <summary>
        /// Computes M * v with v as a column, copying the input first because each output component
        /// needs all three original components.
        /// </summary>
        private void Rotate(ref Vector3D in_vector) {
            var origin = in_vector;
            in_vector.X = origin.X * mMatrix[0][0] + origin.Y * mMatrix[0][1] + origin.Z * mMatrix[0][2];
            in_vector.Y = origin.X * mMatrix[1][0] + origin.Y * mMatrix[1][1] + origin.Z * mMatrix[1][2];
            in_vector.Z = origin.X * mMatrix[2][0] + origin.Y * mMatrix[2][1] + origin.Z * mMatrix[2][2];
        }

        public Vector3D Rotate(Vector3D in_vector) {
            var work = in_vector;
            Rotate(ref work);
            return work;
        }

        /// <summary>
        /// Rotation about the X axis; Reset first leaves every other entry as identity.
        /// </summary>
        private void SetPitch(double pitch_radians) {
            Reset();

            double sin;
            double cos;
            MathExtensions.SinCos(pitch_radians, out sin, out cos);

            mMatrix[1][1] = cos;
            mMatrix[1][2] = -sin;
            mMatrix[2][1] = sin;
            mMatrix[2][2] = cos;
        }

        /// <summary>
        /// Rotation about the Y axis, with +sin in row 0 and -sin in row 2.
        /// </summary>
        private void SetYaw(double yaw_radians) {
            Reset();

            double sin;
            double cos;
            MathExtensions.SinCos(yaw_radians, out sin, out cos);

            mMatrix[0][0] = cos;
            mMatrix[0][2] = sin;
            mMatrix[2][0] = -sin;
            mMatrix[2][2] = cos;
        }

        private void SetRoll(double roll_radians) {
            Reset();

            double sin;
            double cos;
            MathExtensions.SinCos(roll_radians, out sin, out cos);

            mMatrix[0][0] = cos;
            mMatrix[0][1] = -sin;
            mMatrix[1][0] = sin;
            mMatrix[1][1] = cos;
        }

        private void Pitch(double pitch_radians) {
            var pitchMat = new Zenlanix3DMatrix();
            pitchMat.SetPitch(pitch_radians);
            Multiply(pitchMat);
        }

        private void Yaw(double yaw_radians) {
            var yawMat = new Zenlanix3DMatrix();
            yawMat.SetYaw(yaw_radians);
            Multiply(yawMat);
        }

        private void Roll(double roll_radians) {
            var rollMat = new Zenlanix3DMatrix();
            rollMat.SetRoll(roll_radians);
            Multiply(rollMat);
        }

        
        /// <summary>
        /// Post-multiplies in place (this = this * matrix) over all four rows and columns, writing
        /// into a separate result first so no entry is read after being overwritten.
        /// </summary>
        public void Multiply(Zenlanix3DMatrix matrix) {
            var result = new Zenlanix3DMatrix();
            result.Zero();
            for (var row = 0; row < 4; row++) {
                for (var col = 0; col < 4; col++) {
                    for (var inner = 0; inner < 4; inner++) {
                        result.mMatrix[row][col] += mMatrix[row][inner] * matrix.mMatrix[inner][col];
                    }
                }
            }
            for (var row = 0; row < 4; row++) {
                for (var col = 0; col < 4; col++) {
                    mMatrix[row][col] = result.mMatrix[row][col];
                }
            }
        }

        /// <summary>
        /// Inverts Set: for Yaw * Pitch * Roll, entry [1][2] is -sin(pitch), [0][2] and [2][2] are
        /// sin(yaw) and cos(yaw) scaled by cos(pitch), and [1][0] and [1][1] are sin(roll) and
        /// cos(roll) scaled likewise. Example: yaw 0.5 alone leaves [1][2] = 0, so pitch is 0 and
        /// yaw = atan2(sin 0.5, cos 0.5) = 0.5.
        /// </summary>
        public Vector3D GetEulerAngles() {
            var m11 = mMatrix[0][0];
            var m12 = mMatrix[1][0];
            var m13 = mMatrix[2][0];

            var m22 = mMatrix[1][1];

            var m31 = mMatrix[0][2];
            var m32 = mMatrix[1][2];
            var m33 = mMatrix[2][2];

            // Clamped to [-1, 1] because rounding can push the entry just past the range, where
            // Asin returns NaN.
            var pitch = System.Math.Asin(-(((m32 < -1.0) ? -1.0 : ((m32 > 1.0) ? 1.0 : m32))));
            double yaw;
            double roll;
            // Near a pitch of plus or minus 90 degrees cos(pitch) is almost zero, so yaw and roll
            // cannot be separated; roll is set to 0 and yaw is read from [2][0] and [0][0], which
            // then hold -sin(yaw) and cos(yaw).
            if (System.Math.Abs(m32) < 0.99999) {
                yaw = System.Math.Atan2(m31, m33);
                roll = System.Math.Atan2(m12, m22);
            } else {
                yaw = System.Math.Atan2(-m13, m11);
                roll = 0.0;
            }

            // Arguments go to the Vector3D constructor in the order pitch, yaw, roll.
            return new Vector3D(pitch, yaw, roll);
        }
    }
}
