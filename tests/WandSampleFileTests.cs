/*
 * Round-trips a WandSampleFile through a MemoryStream. One sample set holds one single-point
 * sample from camera 3 and one world point, and it is also set as the zero-azimuth set. The file
 * is saved, rewound and reopened, and the copy that is read back must keep the nested values and
 * the origin offset.
 */
using System.IO;
using CameraCalibrationNet.Calibration;
using CommonNet.Math;
using Xunit;

public class WandSampleFileTests
{
	[Fact]
	public void SaveThenOpenKeepsSetsSamplesAndWorldPoints()
	{
		var file = new WandSampleFile { Notes = "n", OriginToClosestPoint = new Vector3D(1, 2, 3) };
		var set = new WandSampleSet { FrameID = 7 };
		// The last constructor argument, 3, is the value that reads back as CameraID.
		set.Samples.Add(new WandSample(new System.Collections.Generic.List<ImagePoint> { new ImagePoint(10, 20) }, 7, 3));
		set.WorldPoints.Add(new Vector3D(-750, -2900, 5));
		file.SampleSets.Add(set);
		file.ZeroAzimuthSampleSet = set;

		var stream = new MemoryStream();
		file.Save(stream);
		// The rewind makes Open read from the start of what Save wrote.
		stream.Position = 0;
		var read = WandSampleFile.Open(stream);

		Assert.Equal(1, read.SampleSetCount);
		Assert.Equal(3, read.SampleSets[0].Samples[0].CameraID);
		Assert.Equal(20, read.SampleSets[0].Samples[0].Points[0].Y);
		Assert.Equal(-2900, read.ZeroAzimuthSampleSet.WorldPoints[0].Y);
		Assert.Equal(3, read.OriginToClosestPoint.Z);
	}
}
