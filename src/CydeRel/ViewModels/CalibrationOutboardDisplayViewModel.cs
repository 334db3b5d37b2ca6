/*
 * View model for the outboard cameras: one floor zone split into sub-zones, plus a draw step that
 * passes world points through only when the expected cameras supplied samples.
 */
using System.Collections.Generic;
using System.Linq;
using CameraCalibrationNet.Calibration;
using CommonNet.Math;

namespace CydeRel.ViewModels
{
    internal class CalibrationOutboardDisplayViewModel : CalibrationDisplayViewModelBase
    {
        protected readonly WandWorldCaptureZone OutboardCaptureZone;

        public CalibrationOutboardDisplayViewModel()
        {
            DisplayName     = "Outboard Cameras";
            // The zone starts at Z -900, X -1350 and is 1800 wide along Z and 2400 high along X.
            // Split 12 by 16, it gives 192 sub-zones of 150 × 150 with threshold 5.
            OutboardCaptureZone = new WandWorldCaptureZone(-900, -1350, 1800, 2400, 12, 16, 5);
                    
            captureZones.Add(OutboardCaptureZone);
        }

        public override WandWorldCaptureZone GetOutboardWandWorldCaptureZone()
        {
            return OutboardCaptureZone;
        }

        public override (WandCaptureZone left, WandCaptureZone right) GetInboardWandCaptureZones()
        {
            throw new System.NotSupportedException();
        }

        protected override List<Vector3D> CalculateDrawPoints(WandSampleSet sampleSet)
        {
            // World points are drawn only if the set has samples from both the left and middle
            // outboard cameras; otherwise a new empty list is returned.
            var left  = sampleSet.Samples.Any((x) => { return x.CameraID == (int)OutboardCameraID.LeftOutboardCameraID; }) && sampleSet.Samples.Any((x) => { return x.CameraID == (int)OutboardCameraID.MiddleOutboardCameraID; });

            var samples= left ? sampleSet.WorldPoints : new ();
            return samples;
        }
    }
}
