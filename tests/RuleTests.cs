// The rules the app rests on: framing, formatters, versions, sample layouts, zone models and
// colours, routing, service settings and errors.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using CameraCalibrationNet.Calibration;
using CommonNet.Math;
using CydeRel;
using CydeRel.Services;
using CydeRel.ViewModels;
using DeviceNet.Channels.Net;
using DeviceNet.Data;
using DeviceNet.Data.Gch;
using DeviceNet.Messaging;
using UnityEngine;
using Xunit;

public class DeviceProtocolTests
{
	[Fact]
	public void FramingJoinsSplitReadsAndSplitsJoinedOnes()
	{
		// The processor receives raw reads and must cut them into whole messages. App.Until pumps
		// player frames while polling, giving up after 2 seconds.
		var processor = new NetworkMessageProcessor();
		var received = new List<Message>();
		using (processor.NetworkMessageObservable.Subscribe(m => { lock (received) received.Add(m.Message); }))
		{
			new Message(60, new byte[] { 1, 2, 3 }).Serialize(out var first);
			new Message(61, new byte[] { 9, 8, 7, 6 }).Serialize(out var second);
			var remote = new System.Net.IPEndPoint(System.Net.IPAddress.Loopback, 1);
			// The first read holds only the first 4 bytes of the first frame. The second holds the
			// rest of that frame followed by the whole second frame, so it has to yield two
			// messages.
			processor.Post(null, remote, first.Take(4).ToArray(), false);
			processor.Post(null, remote, first.Skip(4).Concat(second).ToArray(), false);
			new Message(62, new byte[0]).Serialize(out var empty);
			// A frame with an empty payload must still come out as a message of its own.
			processor.Post(null, remote, empty, false);
			Assert.True(App.Until(() => { lock (received) return received.Count == 3; }, 2));
		}
		// Order is kept across the split reads, and the second payload arrives byte for byte.
		Assert.Equal(new ushort[] { 60, 61, 62 }, received.Select(m => m.ID));
		Assert.Equal(new byte[] { 9, 8, 7, 6 }, received[1].Payload);
	}

	[Fact]
	public void UdpChannelStillReceivesAfterReconnectingWhileWaiting()
	{
		using (var channel = new DeviceUdpChannel())
		{
			var loopback = new System.Net.IPEndPoint(System.Net.IPAddress.Loopback, 0);
			// Port 0 lets the system choose the local port, and the remote ends (ports 9 and 10)
			// are never read from.
			channel.ConnectionInfo = new NetworkConnectionInfo(loopback, new System.Net.IPEndPoint(System.Net.IPAddress.Loopback, 9));
			channel.Connect();
			var received = new List<ushort>();
			using (channel.NetworkMessageObservable.Subscribe(m => { lock (received) received.Add(m.Message.ID); }))
			{
				App.Frames(0.2);
				// The channel is reconnected after it has been waiting for 0.2 seconds. The
				// datagram goes to whatever local endpoint the channel holds afterwards, and it
				// must still be delivered.
				channel.ConnectionInfo = new NetworkConnectionInfo(loopback, new System.Net.IPEndPoint(System.Net.IPAddress.Loopback, 10));
				channel.Connect();
				new Message(34, new byte[] { 1 }).Serialize(out var data);
				using (var sender = new System.Net.Sockets.UdpClient())
					sender.Send(data, data.Length, (System.Net.IPEndPoint)channel.Client.Client.LocalEndPoint);
				Assert.True(App.Until(() => { lock (received) return received.Count == 1; }, 2));
			}
		}
	}

	[Fact]
	public void DisposingTheDeviceManagerClosesItsDevices()
	{
		using (StandIn.Device(StandIn.Hawk))
		{
			var manager = new DeviceNet.Devices.DeviceManager(new DeviceNet.Devices.NetDeviceFinder(System.Net.IPAddress.Loopback, new System.Net.IPEndPoint(System.Net.IPAddress.Any, 0)));
			// Refresh is called on every polled frame until some device's TCP link is up, for at
			// most 5 seconds. Disposing the manager must then have closed every device's link.
			Assert.True(App.Until(() => { manager.Refresh(); return manager.Devices.Any(d => d.Tcp.IsConnected); }, 5));
			manager.Dispose();
			Assert.All(manager.Devices, d => Assert.False(d.Tcp.IsConnected));
		}
	}

	[Fact]
	public void RoundTripStringsParseBackToTheSameValue()
	{
		var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
		// Under de-DE the current culture uses a comma as the decimal separator. Parsing with the
		// invariant culture therefore passes only if ToRoundTripString ignores the current culture
		// and keeps every digit, so values such as 0.1 and 1e-20 come back exactly equal.
		System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
		try
		{
			var inv = System.Globalization.CultureInfo.InvariantCulture;
			foreach (var d in new[] { 1e-20, 0.1, 2900.5 })
				Assert.Equal(d, double.Parse(d.ToRoundTripString(), inv));
			foreach (var f in new[] { 1e-12f, 0.1f })
				Assert.Equal(f, float.Parse(f.ToRoundTripString(), inv));
		}
		finally { System.Threading.Thread.CurrentThread.CurrentCulture = culture; }
	}

	[Fact]
	public void DeviceAliveLayoutRoundTripsAndShortPayloadsAreRefused()
	{
		var data = new DeviceAliveMessageData { ProductName = "Falcon", SerialNumber = "F2001", ModelNumber = "FF100", ChannelType = 1, PortCount = 1 };
		data.PortsAvailable[0] = 40000;
		var message = MessageSerializer.Default.Serialize(data);
		Assert.Equal(MessageID.DeviceAlive, message.ID);
		// The asserts fix the DeviceAlive payload at 83 bytes. One byte fewer (82) must throw
		// ArgumentException rather than read past the end, and so must a 7-byte PingResponse.
		Assert.Equal(83, message.PayloadSize);
		var back = MessageSerializer.Default.Deserialize<DeviceAliveMessageData>(message);
		Assert.Equal(("Falcon", "F2001", "FF100", (ushort)40000), (back.ProductName, back.SerialNumber, back.ModelNumber, back.PortsAvailable[0]));
		Assert.Throws<ArgumentException>(() => MessageSerializer.Default.Deserialize<DeviceAliveMessageData>(new Message(MessageID.DeviceAlive, new byte[82])));
		Assert.Throws<ArgumentException>(() => MessageSerializer.Default.Deserialize<PingResponseData>(new Message(MessageID.PingResponse, new byte[7])));
		Assert.Equal(49, MessageSerializer.Default.Serialize(new HostAliveMessageData()).PayloadSize);
	}

	[Fact]
	public void TivaVersionParsesAndComparesPartByPart()
	{
		var version = new GchVersionData { TivaVersion = "1.7.0.0" };
		Assert.Equal(0x01070000u, version.TivaFirmwareVersion);
		Assert.True(new GchVersionData { TivaVersion = "1.6.99.9" }.TivaVersionCompareTo(version) < 0);
		Assert.True(new GchVersionData { TivaVersion = "1.7.0.1" }.TivaVersionCompareTo(version) > 0);
		// A two-part version is padded with zeros to four parts.
		Assert.Equal("1.2.0.0", new GchVersionData { TivaVersion = "1.2" }.TivaVersion);
	}

	[Fact]
	public void FloorWandLayoutReadsResultThenTheSet()
	{
		var ms = new MemoryStream();
		var w = new BinaryWriter(ms);
		w.Write(4u); w.Write(7u); w.Write((byte)1); w.Write((byte)1);
		w.Write(7u); w.Write((byte)3); w.Write((byte)1); w.Write(10f); w.Write(20f);
		w.Write(-750f); w.Write(-2900f); w.Write(5f);
		ms.Position = 0;
		// The asserts show where the written values land: the 3 byte becomes the sample's camera
		// ID, 20f the first point's Y, and -2900f the Y of the set's only world point.
		var set = WandSampleProcessor.ProcessFloorWand(new BinaryReader(ms), out var result);
		Assert.Equal(WandSampleProcessor.WandSampleResult.WandDetectionFailure, result);
		Assert.Equal((byte)3, set.Samples.Single().CameraID);
		Assert.Equal(20, set.Samples[0].Points[0].Y);
		Assert.Equal(-2900, set.WorldPoints.Single().Y);
		// Cutting off two bytes leaves the last float incomplete, so reading has to throw
		// EndOfStreamException instead of returning a partial set.
		ms.SetLength(ms.Length - 2);
		ms.Position = 0;
		Assert.Throws<EndOfStreamException>(() => WandSampleProcessor.ProcessFloorWand(new BinaryReader(ms), out result));
	}
}

public class SampleAndZoneModelTests
{
	/// <summary>
	/// Builds one set holding an empty sample for each listed camera, all sharing the same frame
	/// ID.
	/// </summary>
	static WandSampleSet Set(uint frame, params byte[] cameras) =>
		new WandSampleSet(cameras.Select(c => new WandSample(new List<ImagePoint>(), frame, c)).ToList(), new List<Vector3D>());

	[Fact]
	public void SharedSamplesKeepOnlySetsSeenByEveryCamera()
	{
		var file = new WandSampleFile();
		// Cameras 0 and 3 both appear only in frames 1 and 3, because frame 2 has no camera 3. The
		// result therefore holds frames 1 and 3, one list per requested camera, in the order
		// requested.
		file.SampleSets.AddRange(new[] { Set(1, 0, 3), Set(2, 0), Set(3, 3, 0, 1) });
		var shared = file.CreateSharedSamples(0, 3);
		Assert.Equal(new uint[] { 1, 3 }, shared[0].Select(s => s.FrameID));
		Assert.All(shared[1], s => Assert.Equal(3, s.CameraID));
		Assert.Empty(file.CreateSharedSamples(0));
		// The static overload works on loose samples grouped by frame. Only frame 3 has both
		// camera 0 and camera 1.
		var byFrame = WandSampleFile.CreateSharedSamples(file.SampleSets.SelectMany(s => s.Samples).ToList(), 0, 1);
		Assert.Equal(new uint[] { 3 }, byFrame[0].Select(s => s.FrameID));
	}

	[Fact]
	public void CameraToWorldLandsOnTheRequestedPlane()
	{
		// Both image points are projected onto the plane at Y = -2900 and must land on it to six
		// decimals. They must also lie more than 100 apart in X, so the projection does not
		// collapse the image onto one point.
		var centre = CameraToWorldProcessor.Hawk.LeftInboard(new ImagePoint(1298, 1024), -2900);
		var corner = CameraToWorldProcessor.Hawk.LeftInboard(new ImagePoint(0, 0), -2900);
		Assert.Equal(-2900, centre.Y, 6);
		Assert.Equal(-2900, corner.Y, 6);
		Assert.True(Math.Abs(centre.X - corner.X) > 100);
	}

	[Fact]
	public void ZoneModelsGiveTheirGrids()
	{
		// The Hawk inboard grid has 20 subzones and the Falcon grid 15. Zone 7 of the Hawk
		// outboard grid starts 275 mm to the right of zone 0.
		Assert.Equal(20, new InboardZoneDataModel(CameraToWorldProcessor.Hawk.RightInboard, false).InboardSubZonePolygons.Count);
		Assert.Equal(15, new InboardZoneDataModel(CameraToWorldProcessor.Falcon.RightInboard, true).InboardSubZonePolygons.Count);
		var hawk = new OutboardZoneDataModel(false).GetOutboardSubZones;
		Assert.Equal(56, hawk.Count);
		Assert.Equal((-1350, -900), (hawk[0].StartPositionMillimeter.X, hawk[0].StartPositionMillimeter.Y));
		Assert.Equal(275, hawk[7].StartPositionMillimeter.X - hawk[0].StartPositionMillimeter.X, 6);
		var falcon = new OutboardZoneDataModel(true).GetOutboardSubZones;
		Assert.Equal(20, falcon.Count);
		Assert.Equal(411.2, falcon[0].WidthMillimeter, 6);
	}

	[Fact]
	public void DisplayViewModelsGiveTheirZones()
	{
		var inboard = new CalibrationInboardDisplayViewModel(false).GetInboardWandCaptureZones();
		Assert.Equal(20, inboard.left.CaptureZones.Count);
		Assert.Equal(new ImagePoint(2591, 2047), inboard.right.BottomRight);
		var offset = new CalibrationDisplayViewModelBase.WandCaptureZone(100, 50, 500, 400, true, CameraToWorldProcessor.Hawk.LeftInboard, 10);
		Assert.Equal(new ImagePoint(500, 50), offset.CaptureZones[4].TopLeft);
		var outboard = new CalibrationOutboardDisplayViewModel();
		Assert.Equal(192, outboard.GetOutboardWandWorldCaptureZone().CaptureZones.Count);
		// The outboard view model has no inboard zones, and asking it for them throws.
		Assert.Throws<NotSupportedException>(() => outboard.GetInboardWandCaptureZones());
		Assert.Equal("Outboard Cameras", outboard.DisplayName);
	}
}

public class SceneRuleTests
{
	[Fact]
	public void ZoneDeepensItsColourAndCompletesAtItsThreshold()
	{
		using (new App())
		{
			// The zone prefab is read from the facade's private field by reflection. Instantiate
			// then makes a working copy through the player's clone.
			var prefab = (InboardCalibrationZoneComponent)typeof(CalibrationFacade)
				.GetField("inboardZonePrefab", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
				.GetValue(App.Get<CalibrationFacade>("CalibrationFacade"));
			var zone = UnityEngine.Object.Instantiate(prefab);
			zone.IsFalcon = false;
			zone.InitializePooledObject(true);
			int completions = 0;
			CalibrationMediator.OnHittingAreaSubzoneCompleted += () => completions++;
			var alphas = new List<byte>();
			// Each round sends one sample message and then two ray hits. After 7 rounds the count
			// is 5, not 14, and the completion event fires once.
			for (int i = 0; i < 7; i++)
			{
				CalibrationMediator.TriggerOnNetworkWandSampleMessage();
				zone.HandleRayIntersection();
				zone.HandleRayIntersection();
				alphas.Add(((Color32)zone.GetComponent<MeshRenderer>().sharedMaterial.color).a);
			}
			// The static event is cleared so the counter lambda does not outlive this test.
			CalibrationMediator.OnHittingAreaSubzoneCompleted = null;
			// Alpha climbs by 41 per round (50, 91, 132, 173), then holds at 204 once the zone is
			// complete.
			Assert.Equal(new byte[] { 50, 91, 132, 173, 204, 204, 204 }, alphas);
			Assert.Equal(5, zone.GetCalibrationSampleCount);
			Assert.Equal(1, completions);
			Assert.Equal("ZoneComplete", zone.GetComponent<MeshRenderer>().sharedMaterial.name);
		}
	}

	[Fact]
	public void RoutingSkipsMeasurementsAndRedirectsBack()
	{
		using (new App())
		{
			var controller = App.Get<CalibrationController>("CalibrationController");
			// Asking for ChooseMeasurements leads to SetCenterLine, so the measurement step is
			// skipped.
			controller.RequestUpdateToCurrentPanelIndex(CalibrationController.CalibrationPanel.ChooseMeasurements);
			App.WaitFor("SetCenterLine");
			controller.InitiateNext(0.3f);
			controller.HandlePrevious();
			App.WaitFor("EnterRoomMeasurements");
			// The 0.6 seconds of frames outlast the 0.3 passed to InitiateNext, and
			// EnterRoomMeasurements must still be shown afterwards.
			App.Frames(0.6);
			Assert.True(App.Visible("EnterRoomMeasurements"));
			controller.HandlePrevious();
			App.WaitFor("ImpactScreen");
			// Answering no on the impact screen leads to SetCenterLine.
			controller.ForkOnImpactScreenSelection(false);
			App.WaitFor("SetCenterLine");
			controller.RequestUpdateToCurrentPanelIndex(CalibrationController.CalibrationPanel.MainMenu);
			controller.HandlePrevious();
			App.WaitFor("MainMenu");
		}
	}
}

public class ServiceRuleTests
{
	/// <summary>
	/// Replaces the Config.json that Env.Ensure copied into persistentDataPath with one holding
	/// only ServerEndpoint.
	/// </summary>
	static void WriteConfig(string endpoint) =>
		File.WriteAllText(Path.Combine(Application.persistentDataPath, "Config.json"), $"{{\"ServerEndpoint\": \"{endpoint}\"}}");

	[Fact]
	public void EndpointComesFromTheConfigFile()
	{
		Env.Ensure();
		try
		{
			// The spaced, capitalised " Prod " must still select the production URL. Any other
			// value, and a missing file, select staging.
			WriteConfig(" Prod ");
			Assert.Equal("https://calibration.example/", new HttpServiceConfiguration().ServiceBaseUrl);
			WriteConfig("other");
			Assert.Equal("https://calibration-staging.example/", new HttpServiceConfiguration().ServiceBaseUrl);
			File.Delete(Path.Combine(Application.persistentDataPath, "Config.json"));
			Assert.Equal("https://calibration-staging.example/", new HttpServiceConfiguration().ServiceBaseUrl);
		}
		finally { WriteConfig("dev"); }
	}

	[Fact]
	public void ServiceErrorsBecomeApiExceptions()
	{
		Env.Ensure();
		var service = new HawkService(new HttpServiceConfiguration());
		var unreachable = Assert.ThrowsAsync<ApiException>(() => service.Ping()).Result;
		Assert.Equal("An unexpected error occurred within the Data-Manager service.", unreachable.Message);
		Assert.ThrowsAsync<ApiException>(() => service.StartCalibration(new CalibrationInfo())).Wait();
		using (StandIn.Server())
		{
			Assert.True(service.Ping().Result > 0);
			var notFound = Assert.ThrowsAsync<ApiException>(() => service.GetCalibration("x")).Result;
			// A server error keeps its status code, and the body is kept as it came, quotes
			// included.
			Assert.Equal(System.Net.HttpStatusCode.InternalServerError, notFound.HttpStatusCode);
			Assert.Equal("\"not found\"", notFound.ApiDetails);
			// When no calibration exists, the height call must return a result with a null height
			// and an error text instead of throwing.
			var height = service.GetMostRecentSuccessfulCalibrationHeight("GCH100", "NONE").Result;
			Assert.Null(height.HeightMM);
			Assert.Contains("No calibration found", height.Error);
		}
	}
}
