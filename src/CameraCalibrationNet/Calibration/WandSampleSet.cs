using System.Collections.Generic;
using CommonNet.Math;

namespace CameraCalibrationNet.Calibration
{
    /// <summary>
    /// Represents a collection of wand point samples.
    /// </summary>
    internal class WandSampleSet
    {
        /// <summary>
        /// Gets the time stamp of this wand sample set.
        /// </summary>
        public uint FrameID { get; set; }

        /// <summary>
        /// Gets the list of synchronous wand samples for this sample set.
        /// </summary>
        public List<WandSample> Samples { get; }

        /// <summary>
        /// Gets the list of corresponding canonical wand points in world space for the respective samples.
        /// </summary>
        public List<Vector3D> WorldPoints { get; }

        /// <summary>
        /// Initializes a <see cref="WandSampleSet"/> object.
        /// </summary>
        public WandSampleSet() : this(new List<WandSample>(), new List<Vector3D>())
        { }

        /// <summary>
        /// Initializes a <see cref="WandSampleSet"/> object.
        /// </summary>
        /// <param name="samples">The list of synchronous wand samples for this sample set.</param>
        /// <param name="worldPoints">The list of corresponding canonical wand points in world space for the respective samples.</param>
        public WandSampleSet(List<WandSample> samples, List<Vector3D> worldPoints)
        {
            // Both lists are kept by reference. Nothing here checks that WorldPoints has the same
            // count as Samples, even though their entries correspond by index.
            Samples = samples;
            WorldPoints = worldPoints;
        }
    }
}
