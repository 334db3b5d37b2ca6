/*
 * View model for the left and right inboard cameras. Each camera gets a zone covering the full
 * image, projected to the world by the Falcon or Hawk camera mapping.
 */
using System.Collections.Generic;
using System.Linq;
using CameraCalibrationNet.Calibration;
using CommonNet.Math;
using CydeRel;

namespace CydeRel.ViewModels
{
    internal class CalibrationInboardDisplayViewModel : CalibrationDisplayViewModelBase
    {
        protected readonly WandCaptureZone LeftInboardCaptureZone;
        protected readonly WandCaptureZone RightInboardCaptureZone;

        public CalibrationInboardDisplayViewModel(bool isFalcon)
        {
            // Assigning DisplayName raises PropertyChanged through the base setter.
            DisplayName = "Inboard Cameras";
            // Both zones cover the whole 2592 x 2048 image from (0, 0), use threshold 10 and take
            // the fixed 5 × 4 split, giving 20 sub-zones each. Only the mapping functions differ
            // between Falcon and Hawk.
            if (isFalcon)
            {
                // The static mapping methods convert to the Func<ImagePoint, double, Vector3D>
                // parameter, which is called once for each corner while the zones are built.
                LeftInboardCaptureZone  = new WandCaptureZone(0, 0, 2592, 2048, true, CameraToWorldProcessor.Falcon.LeftInboard,  10);
                RightInboardCaptureZone = new WandCaptureZone(0, 0, 2592, 2048, true, CameraToWorldProcessor.Falcon.RightInboard, 10);
            }
            else
            {
                LeftInboardCaptureZone  = new WandCaptureZone(0, 0, 2592, 2048, true, CameraToWorldProcessor.Hawk.LeftInboard,  10);
                RightInboardCaptureZone = new WandCaptureZone(0, 0, 2592, 2048, true, CameraToWorldProcessor.Hawk.RightInboard, 10);
            }

            // Zones go into the shared base list in left-then-right order.
            captureZones.Add(LeftInboardCaptureZone);
            captureZones.Add(RightInboardCaptureZone);
        }

        /// <summary>
        /// There is no outboard zone here, so callers must use GetInboardWandCaptureZones.
        /// </summary>
        public override WandWorldCaptureZone GetOutboardWandWorldCaptureZone()
        {
            throw new System.NotSupportedException();
        }

        public override (WandCaptureZone left, WandCaptureZone right) GetInboardWandCaptureZones()
        {
            return (LeftInboardCaptureZone, RightInboardCaptureZone);
        }

        protected override List<Vector3D> CalculateDrawPoints(WandSampleSet sampleSet)
        {
            var left  = sampleSet.Samples.Any((x) => { return x.CameraID == (int)InboardCameraID.LeftInboardCameraID; }) && sampleSet.Samples.Any((x) => { return x.CameraID == (int)OutboardCameraID.MiddleOutboardCameraID; });
            var right = sampleSet.Samples.Any((x) => { return x.CameraID == (int)InboardCameraID.RightInboardCameraID; });
            var mid   = sampleSet.Samples.Any((x) => { return x.CameraID == (int)OutboardCameraID.RightOutboardCameraID; });

            return new List<Vector3D>();
        }
    }
}
