/*
 * Holds the wand sample file being worked on and the sample set currently selected, which callers
 * replace through the setters and read back through the properties.
 */
using CameraCalibrationNet.Calibration;
using DeviceNet.Data.Gch;
using System.Collections.Generic;

namespace CydeRel
{
    internal class CalibrationDataModel
    {
        private WandSampleFile wandSampleFile;
        private WandSampleSet currentWandSampleSet;

        public static readonly GchVersionData TargetVersion = new GchVersionData { TivaVersion = "1.0.6.0" };

        /// <summary>
        /// Reads through to the stored file, so SetWandSampleFile must be called first.
        /// </summary>
        public List<WandSampleSet> GetWandSampleSets => wandSampleFile.SampleSets;
        public WandSampleSet GetCurrentWandSampleSet => currentWandSampleSet;
        public WandSampleFile GetWandSampleFile => wandSampleFile;

        public void SetWandSampleFile(WandSampleFile newWandSampleFile)
        {
            this.wandSampleFile = newWandSampleFile;
        }

        public void SetCurrentWandSampleSet(WandSampleSet wandSampleSet)
        {
            this.currentWandSampleSet = wandSampleSet;
        }
    }
}
