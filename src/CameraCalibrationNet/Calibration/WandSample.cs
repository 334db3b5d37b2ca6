using CommonNet.Math;
using System.Collections.Generic;

namespace CameraCalibrationNet.Calibration
{
    /// <summary>
    /// Represents a single sample of a wand point as seen by a single camera.
    /// </summary>
    internal class WandSample
    {
        /// <summary>
        /// Gets the time stamp of this wand sample.
        /// </summary>
        public uint FrameID { get; set; }

        /// <summary>
        /// Gets the camera ID of the source camera.
        /// </summary>
        public byte CameraID { get; set; }

        /// <summary>
        /// Gets a list of points that make up this wand sample.  There should really only be one point, but sometimes multiple blobs are detected.
        /// </summary>
        public List<ImagePoint> Points { get; }

        /// <summary>
        /// Initializes a <see cref="WandSample"/> object.
        /// </summary>
        public WandSample() : this(new List<ImagePoint>(), 0, 0)
        { }

        /// <summary>
        /// Initializes a <see cref="WandSample"/> object.
        /// </summary>
        /// <param name="points">The two-dimensional wand points of the sample.</param>
        /// <param name="frameID">The frame at which this wand point was captured.</param>
        /// <param name="cameraID">The camera ID associated with this sample.</param>
        public WandSample(List<ImagePoint> points, uint frameID, byte cameraID)
        {
            // The list is kept by reference, not copied, so later changes to it by the caller show
            // through Points. The parameterless constructor gives an empty list, so Points starts
            // out non-null.
            FrameID = frameID;
            CameraID = cameraID;
            Points = points;
        }
    }
}
