/*
 * Maps a pixel in a camera image to a world point on a plane of chosen Y, using a fixed
 * pinhole-style model for each camera. ToWorld centers the pixel on the sensor and scales it to
 * sensor units. It then builds a camera-space ray, rotates the ray into world axes, stretches it
 * until its Y span reaches the requested plane, and adds the camera translation. The nested Hawk
 * and Falcon classes hold per-camera constants: public methods bind a fixed rotation and
 * translation, and private Inboard and Outboard helpers add the focal length and sensor
 * resolution.
 */
using System;
using CommonNet.Math;

namespace CydeRel
{
    internal static class CameraToWorldProcessor
    {
        static Vector3D ToWorld(ImagePoint point, double y_value, Vector3D rotation, Vector3D translation,
            double focalLength,
            ImagePoint sensorResolution)
        {
            double ySensorOffset = 1000;

            // With distortion at zero the radial term drops out, so theta is simply atan(alpha0 /
            // focalLength).
            double distortion = 0;

            var reversedRotationMatrix = new Zenlanix3DMatrix();

            reversedRotationMatrix.SetReverse(rotation);

            // Both axes use the same 0.0048 scale, so the sensor offset keeps the direction of the
            // pixel offset.
            var sensorPixelSize = new ImagePoint(0.0048, 0.0048);
            // Offset coordinates to optical center
            var sensorCenter = sensorResolution / 2.0;

            // Example: a 2596 x 2048 sensor has its center at (1298, 1024). Pixel (2596, 2048)
            // gives an offset of (1298, 1024), which scales to about (6.230, 4.915) with length
            // alpha0 ≈ 7.936.
            var sensorPoint = sensorPixelSize * (point - sensorCenter); 

            var alpha0 = sensorPoint.Length(); 
            // theta is the ray's angle off the optical axis; with focalLength 29 and alpha0 7.936
            // it is atan(0.2737), about 0.267 rad.
            var theta = Math.Atan( alpha0 * (1 + Math.Pow(alpha0, 2) * distortion) / focalLength); 

            var absYOffset = Math.Abs(ySensorOffset);
            // Because tan undoes atan when distortion is zero, zOffset / alpha0 equals absYOffset
            // / focalLength, for example 1000 / 29 ≈ 34.48.
            var zOffset = absYOffset *
                          Math.Tan(theta); // This output is return as Dc. Distance from sensor on camera  

            var betta = new Vector3D(-sensorPoint.X, -sensorPoint.Y, 0);// Vector C
            // At the optical center alpha0 and zOffset are both zero, so the division is skipped
            // and the ray becomes (0, 0, absYOffset), straight down the camera axis.
            if (alpha0 != 0)
            {
                betta = betta * zOffset / alpha0;
            }

            betta.Z = absYOffset;// Dp

            // The rotation is applied only after the depth is set, so the whole camera-space ray
            // is turned into world axes.
            var rVec = reversedRotationMatrix.Rotate(betta);// Dw 
            // A ray with zero Y can't be scaled to meet the plane, so it stays unscaled and the
            // result is just the ray plus the translation.
            if (rVec.Y != 0)
            {
                // The factor is absolute, so the ray keeps its direction; the result lands on Y =
                // y_value only when rVec.Y has the same sign as y_value minus translation.Y.
                rVec *= Math.Abs((y_value - translation.Y) / rVec.Y); //Normalize to world coordinate point + translation.Y
            }

            rVec += translation;
            return rVec;
        }

        internal static class Hawk
        {
            static Vector3D Inboard(ImagePoint point, double y_value, Vector3D rotation, Vector3D translation)
            {
                // Every Hawk camera uses a 2596 x 2048 sensor; Inboard and Outboard differ only in
                // focal length, 29 against 7.
                ImagePoint sensor_resolution = new ImagePoint(2596.0, 2048.0);
                var        focalLength       = 29;
                return ToWorld(point, y_value, rotation, translation, focalLength, sensor_resolution);
            }

            static Vector3D Outboard(ImagePoint point, double y_value, Vector3D rotation, Vector3D translation)
            {
                ImagePoint sensor_resolution = new ImagePoint(2596.0, 2048.0);
                var        focalLength       = 7;
                return ToWorld(point, y_value, rotation, translation, focalLength, sensor_resolution);
            }

            /// <summary>
            /// Each right/left pair binds its own rotation; the two translations differ only in the
            /// sign of Z.
            /// </summary>
            public static Vector3D RightInboard(ImagePoint point, double y_value)
            {
                return Inboard(point, y_value, new Vector3D(1.387903112, 3.111183679, 0.292309951),
                    new Vector3D(89.7123, -57.7476, 152.8728));
            }

            public static Vector3D LeftInboard(ImagePoint point, double y_value)
            {
                return Inboard(point, y_value, new Vector3D(1.387897444, -0.030299067, -2.849177405),
                    new Vector3D(89.7123, -57.7476, -152.8728));
            }

            public static Vector3D RightOutboard(ImagePoint point, double y_value)
            {
                return Outboard(point, y_value, new Vector3D(-0.325805004, -2.221097048, 1.809615487),
                    new Vector3D(88.900, -107.829, 1021.6954));
            }

            public static Vector3D LeftOutboard(ImagePoint point, double y_value)
            {
                return Outboard(point, y_value, new Vector3D(0.325805004, -0.920492848, 1.809615487),
                    new Vector3D(88.900, -107.829, -1021.6954));
            }
        }
        
        internal static class Falcon
        {
            static Vector3D Inboard(ImagePoint point,double y_value,Vector3D rotation,Vector3D translation)
            {
                ImagePoint sensor_resolution = new ImagePoint(2596.0, 2048.0);
                return ToWorld(point, y_value, rotation, translation, 28.9622, sensor_resolution);
            }
            
            static Vector3D Outboard(ImagePoint point,double y_value,Vector3D rotation,Vector3D translation)
            {
                // Falcon outboard cameras use a 1280 x 1024 sensor, so ToWorld centers pixels on
                // (640, 512) instead of (1298, 1024).
                ImagePoint sensor_resolution = new ImagePoint(1280.0,1024.0);
                return ToWorld(point, y_value, rotation, translation, 9.0439, sensor_resolution);
            }
           
            public static Vector3D RightInboard(ImagePoint point,double y_value)
            {
                return Inboard(point, y_value, new Vector3D(1.3770678387343143, -3.1415443685680513, 0.30528678771163914), new Vector3D(55.2349, -67.7158, 158.9767));
            }

            public static Vector3D LeftInboard(ImagePoint point, double y_value)
            {
                return Inboard(point, y_value, new Vector3D(1.3770266978018313, 1.541109109577873E-05, -2.8363458152155223), new Vector3D(55.2349, -67.7158, -158.9767));
            }

            public static Vector3D RightOutboard(ImagePoint point, double y_value)
            {
                return Outboard(point, y_value, new Vector3D(-0.017223878019238414, -1.7177719722881482, 1.9294052871895038), new Vector3D(114.8991, -60.8689, 448.7887));
            }

            public static Vector3D LeftOutboard(ImagePoint point, double y_value)
            {
                return Outboard(point, y_value, new Vector3D(0.01725872750669244, -1.4237711858974647, 1.9293759616057644), new Vector3D(114.8991, -60.8689, -448.7887));
            }
        }
    }
}
