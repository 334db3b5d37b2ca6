// The wizard from the app's start to the finished calibration, run through the example's scene
// on the player with the stand-ins.
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class StartTests
{
	static string DataPath => Application.persistentDataPath;

	/// <summary>
	/// On start the log carries the player name and the version. VersionText shows the version with
	/// a "v" prefix and Value shows it without one. The main menu shows Exit but not Next.
	/// </summary>
	[Fact]
	public void AppStartShowsVersionsAndTheMainMenu()
	{
		using (new App())
		{
			App.Frames(0.2);
			Assert.Contains("Overhead Calibration Tool: LinuxPlayer 1.4.2", Env.Log.ToString());
			Assert.Contains("GCHAWKSETUP INITIALIZING... Version = v1.4.2", Env.Log.ToString());
			Assert.Equal("v1.4.2", App.Text("VersionText"));
			Assert.Equal("1.4.2", App.Text("Value"));
			Assert.True(App.Visible("MainMenu") && App.Visible("ExitButton"));
			Assert.False(App.Visible("NextButton"));
		}
	}

	/// <summary>
	/// With StandIn.Server running, Start leads straight to DeviceConnection. Without it,
	/// InitialInternetCheck appears, and ContinueOfflineButton moves on to DeviceConnection.
	/// </summary>
	[Fact]
	public void InternetCheckGoesOnlineOrToTheOfflineScreen()
	{
		using (new App())
		using (StandIn.Server())
		{
			// The five seconds give the online check time to finish before Start is clicked.
			App.Frames(5);
			App.Click("StartButton");
			App.WaitFor("DeviceConnection");
		}
		using (new App())
		{
			App.Frames(2);
			App.Click("StartButton");
			App.WaitFor("InitialInternetCheck");
			App.Click("ContinueOfflineButton");
			App.WaitFor("DeviceConnection");
		}
	}

	[Fact]
	public void FindDevicesShowsOneButtonPerDeviceAndNoneWithoutDevices()
	{
		using (var app = new App())
		using (StandIn.Device())
		{
			App.OpenDeviceList();
			// Device buttons are named "Device" plus the serial and labelled with the model name
			// and serial. The test waits for F2001's button because the list fills in after the
			// search begins.
			Assert.True(App.Until(() => Player.Find("DeviceF2001") != null, 10));
			Assert.Equal("GCHawk H1001", App.Find("DeviceH1001").GetComponentInChildren<UnityEngine.UI.Text>().text);
			Assert.Equal("Falcon F2001", App.Find("DeviceF2001").GetComponentInChildren<UnityEngine.UI.Text>().text);
			// Refresh asked for again while it runs: the later requests are dropped and the list is
			// redrawn once, when the refresh ends.
			var facade = App.Get<CalibrationFacade>("CalibrationFacade");
			facade.Refresh();
			facade.Refresh();
			facade.Refresh();
			App.Frames(0.5);
			// The list is counted half a second in and again three seconds later. Both times it
			// must hold two buttons, so the repeated Refresh calls add no duplicates.
			Assert.Equal(2, App.Find("DeviceList").transform.Cast<Transform>().Count());
			App.Frames(3);
			Assert.Equal(2, App.Find("DeviceList").transform.Cast<Transform>().Count());
		}
		using (new App())
		{
			App.OpenDeviceList();
			App.Frames(3);
			// Without StandIn.Device, the list is still empty after three seconds.
			Assert.Empty(App.Find("DeviceList").transform.Cast<Transform>());
		}
	}
}

public class WizardTests
{
	[Fact]
	public void SelectAndConnectChoosesTheDeviceAndMovesOnOnlyWithOne()
	{
		using (var app = new App())
		using (StandIn.Device())
		{
			App.OpenDeviceList();
			// Pressing Connect with no device chosen leaves the app on DeviceConnection.
			App.Click("ConnectButton");
			App.Frames(0.5);
			Assert.True(App.Visible("DeviceConnection"));
			Assert.True(App.Until(() => Player.Find("DeviceF2001") != null, 10));
			App.Click("DeviceF2001");
			App.Click("ConnectButton");
			// Once F2001 is picked, the wizard moves to MapHittingArea, names the Falcon, and
			// swaps the GCHawk model for the Falcon image.
			App.WaitFor("MapHittingArea");
			Assert.Equal("Falcon F2001", App.Text("ConnectedDeviceText"));
			Assert.False(App.Find("GCHawk").activeSelf);
			Assert.True(App.Get<SpriteRenderer>("FalconImage").enabled);
		}
	}

	[Fact]
	public void LosingTheDeviceReconnectsOrRunsFiveReconnectAttemptsThenSaysNoDevices()
	{
		using (var app = new App())
		{
			// The fixed port lets the second StandIn.Device come up at the same address the app
			// connected to before.
			const string hawkAtFixedPort = StandIn.Hawk + ":40231";
			using (StandIn.Device(hawkAtFixedPort))
				App.MapBothAreas("H1001");
			App.Click("ImpactScreenYesButton");
			App.WaitFor("SetCenterLine");
			// This local check is true while MessagePanel shows the "Failed To Connect" title.
			bool failedToConnect() => App.Visible("MessagePanel") && App.MessageTitle == "Failed To Connect";
			using (StandIn.Device(hawkAtFixedPort))
			{
				// The device closed the connection and is back: the first command reconnects, the next runs.
				App.Click("SetCenterLineAButton");
				Assert.True(App.Until(failedToConnect, 5));
				App.Click("SetCenterLineAButton");
				Assert.True(App.Until(() => App.MessageTitle == "Center Line Verified", 5), App.MessageTitle);
				App.WaitFor("SetGroundPlane", 4);
			}
			// After the using block ends the device is gone, so the ground plane click fails. A
			// time scale of 20 speeds up the reconnect attempts so that "No Devices Connected"
			// appears within the 20-second limit.
			App.Frames(0.5);
			App.Click("SetGroundPlaneAButton");
			Assert.True(App.Until(failedToConnect, 5));
			Time.timeScale = 20f;
			Assert.True(App.Until(() => App.MessageTitle == "No Devices Connected", 20), App.MessageTitle);
		}
	}

	[Fact]
	public void MapHittingAreaFillsTheFalconsInboardZones()
	{
		using (var app = new App())
		using (StandIn.Device())
		{
			// The saved samples are deleted so that connecting cannot skip the mapping screens by
			// replaying a saved file.
			App.DeleteSavedSamples();
			App.Connect("F2001");
			App.WaitFor("MapRoomArea", 90);
			var zones = App.Find("Zones").GetComponentsInChildren<InboardCalibrationZoneComponent>(true);
			// The Falcon's hitting area has 30 inboard zones. Each one ends with its threshold
			// reached and exactly 20 samples.
			Assert.Equal(30, zones.Length);
			Assert.All(zones, zone => Assert.True(zone.GetHasThresholdBeenReached && zone.GetCalibrationSampleCount == 20));
		}
	}

	[Fact]
	public void MapRoomAreaCompletesTheOutboardGridStopsAndSavesTheSamples()
	{
		using (var app = new App())
		using (StandIn.Device())
		{
			App.MapBothAreas("H1001");
			var zones = App.Find("Zones").GetComponentsInChildren<OutboardCalibrationZoneComponent>(true);
			// The room area has 56 outboard zones, and all of them reach their threshold. The
			// mapping then logs "Wand dance finished!" and saves WandSamplesH1001.json.
			Assert.Equal(56, zones.Length);
			Assert.All(zones, zone => Assert.True(zone.GetHasThresholdBeenReached));
			Assert.True(App.Until(() => Env.Log.ToString().Contains("Wand dance finished!"), 5));
			Assert.NotEmpty(Directory.GetFiles(Application.persistentDataPath, "WandSamplesH1001.json", SearchOption.AllDirectories));
		}
	}

	[Fact]
	public void ImpactScreenChoiceAndRoomMeasurements()
	{
		using (var app = new App())
		using (StandIn.Device())
		{
			App.MapBothAreas("H1001");
			App.Click("ImpactScreenNoButton");
			App.WaitFor("SetCenterLine");
			// Choosing No shows the B canvas for the center line. Choosing Yes shows the A
			// canvases for both the center line and the ground plane.
			Assert.True(App.Find("SetCenterLineBCanvas").activeSelf && !App.Find("SetCenterLineACanvas").activeSelf);
			// Back from SetCenterLine goes to EnterRoomMeasurements, and Back again goes to
			// ImpactScreen.
			App.Click("BackButton");
			App.WaitFor("EnterRoomMeasurements");
			App.Click("BackButton");
			App.WaitFor("ImpactScreen");
			App.Click("ImpactScreenYesButton");
			App.WaitFor("SetCenterLine");
			Assert.True(App.Find("SetCenterLineACanvas").activeSelf && App.Find("SetGroundPlaneACanvas").activeSelf);
			App.Click("BackButton");
			App.WaitFor("EnterRoomMeasurements");
			Assert.Equal("2.7", App.Get<TMPro.TMP_InputField>("ScreenHeightField").text);
			// Three deletes clear the earlier width, then 4 . 2 is keyed and sent. Next applies
			// 4.2 both to RoomGenerator.ScreenWidth and to the z scale of the screen model.
			App.Click("ScreenWidthField");
			App.Click("KeyDel");
			App.Click("KeyDel");
			App.Click("KeyDel");
			App.Click("Key4");
			App.Click("KeyDot");
			App.Click("Key2");
			App.Click("NumpadSend");
			App.Click("NextButton");
			App.WaitFor("SetCenterLine");
			Assert.Equal(4.2f, App.Get<RoomGeneratorComponent>("RoomGenerator").ScreenWidth);
			Assert.Equal(4.2f, App.Find("ImpactScreenModel").transform.localScale.z);
		}
	}

	[Fact]
	public void SetCenterLineVerifiesOrShowsTheErrorAndItsHint()
	{
		using (var app = new App())
		using (var device = StandIn.Device())
		{
			App.MapBothAreas("H1001");
			App.Click("ImpactScreenYesButton");
			App.WaitFor("SetCenterLine");
			// Changing the third number from 0 to 45 gives "Wand Out Of Range" and the default
			// hint image. A second number of 2000 gives "Center Line Not Set". The placement with
			// 0 in both middle places is the one that verifies.
			device.Place("centerline -750 0 45 -2900");
			App.Click("SetCenterLineAButton");
			Assert.True(App.Until(() => App.MessageTitle == "Wand Out Of Range", 5));
			Assert.True(App.Find("SetCenterLineAImageDefault").activeSelf);
			device.Place("centerline -750 2000 0 -2900");
			App.Click("SetCenterLineAButton");
			Assert.True(App.Until(() => App.MessageTitle == "Center Line Not Set", 5));
			device.Place("centerline -750 0 0 -2900");
			App.Click("SetCenterLineAButton");
			Assert.True(App.Until(() => App.MessageTitle == "Center Line Verified", 5));
			// Once the line is verified its button hides. SetGroundPlane must not appear within
			// 1.5 s, but it must appear within the next 3 s.
			Assert.False(App.Find("SetCenterLineAButton").activeSelf);
			Assert.False(App.Until(() => App.Visible("SetGroundPlane"), 1.5));
			App.WaitFor("SetGroundPlane", 3);
		}
	}

	[Fact]
	public void SetGroundPlaneVerifiesOrShowsTheError()
	{
		using (var app = new App())
		using (var device = StandIn.Device())
		{
			App.MapBothAreas("H1001");
			App.Click("ImpactScreenYesButton");
			App.WaitFor("SetCenterLine");
			App.Click("SetCenterLineAButton");
			App.WaitFor("SetGroundPlane");
			// A third number of 0 gives "Wand Out Of Range", and 90 verifies. The earlier center
			// line click passes with the device's default placement.
			device.Place("groundplane -1250 -500 0 -2900");
			App.Frames(0.5);
			App.Click("SetGroundPlaneAButton");
			Assert.True(App.Until(() => App.MessageTitle == "Wand Out Of Range", 5));
			device.Place("groundplane -1250 -500 90 -2900");
			App.Click("SetGroundPlaneAButton");
			Assert.True(App.Until(() => App.MessageTitle == "Ground Plane Verified", 5));
			App.WaitFor("FinalizeCalibration", 4);
		}
	}

	[Fact]
	public void FalconWithNewFirmwareGetsMoveWandHints()
	{
		using (var app = new App())
		using (var device = StandIn.Device())
		{
			App.MapBothAreas("F2001");
			App.Click("ImpactScreenNoButton");
			App.WaitFor("SetCenterLine");
			// Each placement gives a direction title together with the matching B image. A second
			// number of -400 asks for right and 400 for left, while a first number of -1000 asks
			// for up and -500 for down.
			foreach (var (place, title, image) in new[]
			{
				("centerline -750 -400 0 -2900", "Move The Wand Right", "SetCenterLineBImageRight"),
				("centerline -750 400 0 -2900", "Move The Wand Left", "SetCenterLineBImageLeft"),
				("centerline -1000 0 0 -2900", "Move The Wand Up", "SetCenterLineBImageUp"),
				("centerline -500 0 0 -2900", "Move The Wand Down", "SetCenterLineBImageDown"),
				("centerline -750 0 90 -2900", "Wand Out Of Range", "SetCenterLineBImageDefault"),
			})
			{
				device.Place(place);
				App.Click("SetCenterLineBButton");
				Assert.True(App.Until(() => App.MessageTitle == title, 5), place);
				Assert.True(App.Find(image).activeSelf, image);
			}
			// One Place call with two lines sets both the center line and the ground plane. The
			// center line verifies, and the ground plane, with -900 in place of -500, asks for the
			// wand to move right.
			device.Place("centerline -750 0 0 -2900\ngroundplane -1250 -900 90 -2900");
			App.Click("SetCenterLineBButton");
			App.WaitFor("SetGroundPlane", 5);
			App.Frames(0.5);
			App.Click("SetGroundPlaneBButton");
			Assert.True(App.Until(() => App.MessageTitle == "Move The Wand Right" && App.Find("SetGroundPlaneBImageRight").activeSelf, 5));
		}
	}

	[Fact]
	public void FinalizeCalibrationSendsTheFileAndShowsTheHeight()
	{
		using (var app = new App())
		using (StandIn.Server())
		using (var device = StandIn.Device())
		{
			App.MapBothAreas("H1001");
			App.SetLines();
			App.Click("CalibrateButton");
			App.WaitFor("CalibrationComplete", 30);
			// The height of 2900 mm is also shown in feet and inches: 2900 / 25.4 = 114.17 in,
			// which is 9 ft 6.2 in.
			Assert.Equal("The device is installed at 2900 mm (9 ft 6.2 in).", App.Text("CalibrationHeightResult"));
			// The calibration file ends up at device-files/H1001/cal.bin under the device's
			// directory, and no height warning shows for 2900 mm.
			Assert.True(File.Exists(Path.Combine(device.Dir, "device-files", "H1001", "cal.bin")));
			Assert.False(App.Visible("HeightWarningPopup"));
		}
	}

	[Fact]
	public void FalconCalibrationWaitsForTheFileAndWarnsOfAHeightOutOfRange()
	{
		using (var app = new App())
		using (StandIn.Server())
		using (var device = StandIn.Device(StandIn.Falcon))
		{
			App.MapBothAreas("F2001");
			// Both placements at -3400 give a height of 3400 mm. That height brings up
			// HeightWarningPopup, which its OK button closes.
			device.Place("centerline -750 0 0 -3400\ngroundplane -1250 -500 90 -3400");
			App.SetLines();
			App.Click("CalibrateButton");
			App.WaitFor("CalibrationComplete", 40);
			Assert.Contains("3400 mm", App.Text("CalibrationHeightResult"));
			Assert.True(File.Exists(Path.Combine(device.Dir, "device-files", "F2001", "cal.bin")));
			// Only cal.bin must be left in the Falcon's folder, with no cal.bin.ef file beside it.
			Assert.False(File.Exists(Path.Combine(device.Dir, "device-files", "F2001", "cal.bin.ef")));
			Assert.True(App.Visible("HeightWarningPopup"));
			App.Click("HeightWarningOkButton");
			Assert.False(App.Visible("HeightWarningPopup"));
		}
	}

	[Fact]
	public void RefusedCalibrationOffersDeleteThatRemovesTheSavedFile()
	{
		using (var app = new App())
		using (StandIn.Server())
		using (var device = StandIn.Device())
		{
			App.MapBothAreas("H1001");
			// A third ground plane number of 105 gets the calibration refused. The error body must
			// equal message 18 of MessagePanel, and the continue button reads "Delete".
			device.Place("centerline -750 0 0 -2900\ngroundplane -1250 -500 105 -2900");
			App.SetLines();
			App.Click("CalibrateButton");
			App.WaitFor("UploadErrorPanel", 30);
			Assert.Equal("Calibration Refused", App.Text("UploadErrorTitle"));
			Assert.Equal(App.Get<MessageComponent>("MessagePanel").GetMessageBody(18), App.Text("UploadErrorBody"));
			Assert.Equal("Delete", App.Find("UploadErrorContinueButton").GetComponentInChildren<TMPro.TMP_Text>().text);
			App.WaitFor("FinalizeCalibration", 2);
			// The files are counted before and after. Delete must remove exactly one saved
			// WandSamplesH1001.json and return to MainMenu.
			var saved = Directory.GetFiles(Application.persistentDataPath, "WandSamplesH1001.json", SearchOption.AllDirectories).Length;
			App.Click("UploadErrorContinueButton");
			App.WaitFor("MainMenu");
			Assert.Equal(saved - 1, Directory.GetFiles(Application.persistentDataPath, "WandSamplesH1001.json", SearchOption.AllDirectories).Length);
		}
	}

	[Fact]
	public void UnreachableServiceSaysUploadFailedAndHidesTheGuide()
	{
		using (var app = new App())
		using (var device = StandIn.Device())
		{
			App.MapBothAreas("H1001");
			App.SetLines();
			App.Click("CalibrateButton");
			// Without StandIn.Server the upload fails, the title reads "Upload Failed", and the
			// guide button stays hidden.
			App.WaitFor("UploadErrorPanel", 30);
			Assert.Equal("Upload Failed", App.Text("UploadErrorTitle"));
			Assert.False(App.Find("UploadErrorGuideButton").activeSelf);
		}
	}
}
