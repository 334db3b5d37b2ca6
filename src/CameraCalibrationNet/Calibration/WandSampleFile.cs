using System;
using System.Collections.Generic;
using System.IO;
using CommonNet.Math;
using Newtonsoft.Json;
using System.Linq;

namespace CameraCalibrationNet.Calibration
{
    /// <summary>
    /// Represents a wand sample collection written to file.
    /// </summary>
    internal class WandSampleFile
    {
        /// <summary>
        /// Gets or sets a description of the experiment that was performed to create this sample.
        /// </summary>
        public string Notes { get; set; }

        /// <summary>
        /// Gets or sets the device info of the camera array that this sample was collected from.
        /// </summary>
        public WandSampleFileDeviceInfo DeviceInfo { get; set; }

        /// <summary>
        /// Gets the total number of sample sets collected.
        /// </summary>
        public int SampleSetCount => SampleSets?.Count ?? 0;

        /// <summary>
        /// Gets or sets the intended separation of the two ends of a wand, which should remain constant throughout the autofit process.
        /// </summary>
        public Vector3D OriginToClosestPoint { get; set; }

        /// <summary>
        /// Gets or sets a list of offsets of the auto-fitted wand points from the idealized, intended positions along the wand centerline.
        /// </summary>
        public List<double> WandPointSeparations { get; set; }

        /// <summary>
        /// Gets or sets a list of one or more sample sets collected using the autofit apparatus. Each set should contain samples only for cameras
        /// in which the wand was visible at a given moment in time.
        /// </summary>
        public List<WandSampleSet> SampleSets { get; set; }

        /// <summary>
        /// Gets or sets a sample set containing the samples with the wand perpendicular to the zero azimuth rotation ray.  This sample set
        /// should contain samples from exactly two cameras.
        /// </summary>
        public WandSampleSet ZeroAzimuthSampleSet { get; set; }

        /// <summary>
        /// Gets or sets the sample set containing the samples with the wand orthogonal to the zero azimuth rotation ray.  This sample set
        /// should contain samples from exactly two cameras.
        /// </summary>
        public WandSampleSet OrthogonalSampleSet { get; set; }

        /// <summary>
        /// Every member starts non-null. When a file is read, properties whose JSON value is null
        /// are skipped and keep these defaults.
        /// </summary>
        public WandSampleFile()
        {
            Notes = string.Empty;
            DeviceInfo = new WandSampleFileDeviceInfo();
            OriginToClosestPoint = default(Vector3D);
            WandPointSeparations = new List<double>();
            SampleSets = new List<WandSampleSet>();
            ZeroAzimuthSampleSet = new WandSampleSet();
            OrthogonalSampleSet = new WandSampleSet();
        }

        public static WandSampleFile Open(string filename)
        {
            using (FileStream fileStream = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
                return Open(fileStream);
        }

        public static WandSampleFile Open(Stream stream)
        {
            // leaveOpen keeps the caller's stream open after reading. A byte order mark, if
            // present, overrides the UTF-8 default.
            using (StreamReader streamReader = new StreamReader(stream, System.Text.Encoding.UTF8, true, 1024, leaveOpen: true))
            using (JsonReader jsonReader = new JsonTextReader(streamReader))
                return Open(jsonReader);
        }

        public static WandSampleFile Open(JsonReader reader)
        {
            // With nulls ignored, a null in the file never replaces a constructor default.
            // Formatting has no effect on reading.
            JsonSerializer serializer = new JsonSerializer()
            {
                NullValueHandling = NullValueHandling.Ignore,
                Formatting = Newtonsoft.Json.Formatting.None,
            };
            return serializer.Deserialize<WandSampleFile>(reader);
        }

        public void Save(string filename)
        {
            // FileMode.Create truncates an existing file before writing.
            using (FileStream fileStream = File.Open(filename, FileMode.Create, FileAccess.Write, FileShare.Read))
                Save(fileStream);
        }

        public void Save(Stream stream)
        {
            using (StreamWriter streamWriter = new StreamWriter(stream, System.Text.Encoding.UTF8, 1024, leaveOpen: true))
            using (JsonWriter jsonWriter = new JsonTextWriter(streamWriter))
                Save(jsonWriter);
        }

        public void Save(JsonWriter writer)
        {
            // Nulls are written out explicitly. Reading them back leaves the defaults in place.
            JsonSerializer serializer = new JsonSerializer()
            {
                NullValueHandling = NullValueHandling.Include,
                Formatting = Newtonsoft.Json.Formatting.None,
            };
            serializer.Serialize(writer, this);
        }

        /// <summary>
        /// Returns one list per camera ID, where list i belongs to camIDs[i]. Entries at the same
        /// position across the lists come from one frame. With fewer than two IDs, the result is an
        /// empty array.
        /// </summary>
        public static List<WandSample>[] CreateSharedSamples(List<WandSample> samples, params byte[] camIDs)
        {
            if (camIDs.Length <= 1)
                return Array.Empty<List<WandSample>>();

            // Sorting makes each frame's samples contiguous and leaves the caller's list
            // unchanged.
            samples = samples
                .OrderBy(x => x.FrameID)
                .ToList();

            // This is only a capacity guess. For example, 10 samples reserve 6 slots per list.
            int halfFrameCount = (samples.Count / 2) + 1;

            List<WandSample>[] sharedSamples = new List<WandSample>[camIDs.Length];
            for (int i = 0; i < camIDs.Length; i++)
                sharedSamples[i] = new List<WandSample>(halfFrameCount);

            WandSample[] currentFrameSamples = new WandSample[camIDs.Length];
            uint currentFrameID = 0;
            foreach (WandSample sample in samples)
            {
                // A new frame drops any partial group left over from the previous one.
                if (sample.FrameID != currentFrameID)
                {
                    for (int i = 0; i < camIDs.Length; i++)
                        currentFrameSamples[i] = null;
                    currentFrameID = sample.FrameID;
                }

                // Samples from cameras not in camIDs are ignored. A second sample from the same
                // camera in one frame replaces the first. If an ID is repeated, only its first
                // slot is ever filled, so no group completes.
                int camIndex = Array.IndexOf(camIDs, sample.CameraID);
                if (camIndex != -1)
                    currentFrameSamples[camIndex] = sample;

                // A group is emitted once every slot is filled. For example, with IDs {1,2}, frame
                // 5 seen by both adds one entry to each list, while frame 6 seen only by camera 1
                // adds nothing.
                if (currentFrameSamples.Count(x => x == null) == 0)
                {
                    for (int i = 0; i < camIDs.Length; i++)
                    {
                        sharedSamples[i].Add(currentFrameSamples[i]);
                        currentFrameSamples[i] = null;
                    }
                }
            }

            return sharedSamples;
        }

        /// <summary>
        /// A set counts only if it has a sample from every requested camera. All of its samples
        /// from those cameras are then added, so a camera with two samples in one set makes the
        /// lists differ in length.
        /// </summary>
        public static List<WandSample>[] CreateSharedSamples(List<WandSampleSet> sampleSets, params byte[] camIDs)
        {
            if (camIDs.Length <= 1)
                return Array.Empty<List<WandSample>>();

            List<WandSample>[] sharedSamples = new List<WandSample>[camIDs.Length];
            for (int i = 0; i < camIDs.Length; i++)
                sharedSamples[i] = new List<WandSample>(sampleSets.Count / 2 + 1);

            foreach (WandSampleSet sampleSet in sampleSets)
            {
                bool containsAll = true;
                foreach (byte camID in camIDs)
                {
                    // Stops at the first camera that is missing.
                    containsAll &= sampleSet.Samples.Exists(x => x.CameraID == camID);
                    if (!containsAll)
                        break;
                }

                if (containsAll)
                    foreach (WandSample sample in sampleSet.Samples)
                    {
                        int camIndex = Array.IndexOf(camIDs, sample.CameraID);
                        if (camIndex != -1)
                            sharedSamples[camIndex].Add(sample);
                    }
            }

            return sharedSamples;
        }

        public List<WandSample>[] CreateSharedSamples(params byte[] camIDs)
        {
            return CreateSharedSamples(SampleSets, camIDs);
        }
    }

    /// <summary>
    /// Device details stored with the samples. Each field defaults to an empty string.
    /// </summary>
    internal class WandSampleFileDeviceInfo
    {
        /// <summary>
        /// Gets or sets the model number of the camera array.
        /// </summary>
        public string ModelNumber { get; set; }

        /// <summary>
        /// Gets or sets the serial number of the camera array.
        /// </summary>
        public string SerialNumber { get; set; }

        /// <summary>
        /// Gets or sets the hardware version of the camera array.
        /// </summary>
        public string HWVersion { get; set; }

        /// <summary>
        /// Gets or sets the firmware version of the camera array.
        /// </summary>
        public string FirmwareVersion { get; set; }

        /// <summary>
        /// Gets or sets the DSP version of the camera array.
        /// </summary>
        public string DspVersion { get; set; }

        /// <summary>
        /// Gets or sets the FPGA version of the camera array.
        /// </summary>
        public string FpgaVersion { get; set; }

        public WandSampleFileDeviceInfo()
        {
            ModelNumber = string.Empty;
            SerialNumber = string.Empty;
            HWVersion = string.Empty;
            FirmwareVersion = string.Empty;
            DspVersion = string.Empty;
            FpgaVersion = string.Empty;
        }
    }
}
