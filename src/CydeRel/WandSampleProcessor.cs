/*
 * Parses wand sample sets from a binary stream, reading little-endian values through BinaryReader.
 * A set is a uint32 frame ID, a byte sample count and a byte world-point count, followed by each
 * sample and then each world point as three float32 values. A sample is a uint32 frame ID, a byte
 * camera ID, a byte point count, then that many X, Y float32 pairs.
 */
using System.IO;
using CameraCalibrationNet.Calibration;
using CommonNet.Math;

namespace CydeRel
{
    internal static class WandSampleProcessor
    {
        /// <summary>
        /// The floor-wand form prefixes the set with a uint32 result code, and the set is read
        /// whatever that code is.
        /// </summary>
        public static WandSampleSet ProcessFloorWand(BinaryReader reader, out WandSampleResult result)
        {
            // A value outside 0–4 is kept as an unnamed enum value, not rejected.
            result = (WandSampleResult)reader.ReadUInt32();
            return ProcessWandSampleSet(reader);
        }

        public enum WandSampleResult : uint
        {
            Success              = 0,
            MemoryFailure        = 1,
            ImagingFailure       = 2,
            BlobDetectFailure    = 3,
            WandDetectionFailure = 4
        }

        public static WandSampleSet ProcessWandSampleSet(BinaryReader reader)
        {
            var fs = new WandSampleSet();

            fs.FrameID = reader.ReadUInt32();
            // Byte counts cap a set at 255 samples and 255 world points.
            var numWand     = reader.ReadByte();
            var numWandPts = reader.ReadByte();

            for (int i = 0; i < numWand; i++)
            {
                // All samples are read before any world point, matching their order in the stream.
                fs.Samples.Add(ProcessWandSample(reader));
            }

            for (int i = 0; i < numWandPts; i++)
            {
                var wp = new Vector3D();
                wp.X = reader.ReadSingle();
                wp.Y = reader.ReadSingle();
                wp.Z = reader.ReadSingle();
                fs.WorldPoints.Add(wp);
            }

            return fs;
        }

        private static WandSample ProcessWandSample(BinaryReader reader)
        {
            var s = new WandSample();

            s.FrameID = reader.ReadUInt32();
            s.CameraID = reader.ReadByte();

            // If the stream ends early, BinaryReader throws EndOfStreamException and nothing is
            // returned.
            var numPts = reader.ReadByte();
            for (int i = 0; i < numPts; i++)
            {
                var pt = new ImagePoint();
                pt.X = reader.ReadSingle();
                pt.Y = reader.ReadSingle();
                s.Points.Add(pt);
            }

            return s;
        }
    }
}
