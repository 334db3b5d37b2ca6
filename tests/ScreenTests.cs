// Sample files, navigation, views, numpad, widgets, logs and settings.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ScreenTests
{
	/// <summary>
	/// The first App session maps both areas for H1001 so a samples file gets written. The second
	/// session starts a fresh App and connects to the same serial. It must reach ImpactScreen
	/// without mapping again, because it reuses that file.
	/// </summary>
	[Fact]
	public void SavedSamplesAreNamedByDateAndSerialAndReplayedOnConnect()
	{
		using (var app = new App())
		using (StandIn.Device())
		{
			App.MapBothAreas("H1001");
		}
		// Last() takes the final match, since earlier runs can leave several dated folders that
		// each hold a file with this name.
		var file = Directory.GetFiles(Application.persistentDataPath, "WandSamplesH1001.json", SearchOption.AllDirectories).Last();
		// The check is on the folder name, not the file name: "FilesCreatedOn", then today's date
		// in ddMMMyy format from the local clock, then an underscore.
		Assert.StartsWith("FilesCreatedOn" + System.DateTime.Now.ToString("ddMMMyy") + "_", Path.GetFileName(Path.GetDirectoryName(file)));
		using (var app = new App())
		using (StandIn.Device())
		{
			App.Connect("H1001");
			App.WaitFor("ImpactScreen", 20);
			// This log line is the evidence that both mapped flags came from the saved samples and
			// not from a new mapping run.
			Assert.Contains("hitting area mapped True, room mapped True", Env.Log.ToString());
		}
	}

	[Fact]
	public void NavigationGoesBackSetsUpTheNextDeviceAndExits()
	{
		using (var app = new App())
		using (StandIn.Device())
		{
			App.Connect("H1001");
			App.Click("BackButton");
			App.WaitFor("DeviceConnection");
			// HandleSetupNextDevice is called on the controller directly rather than through a
			// button, and it must lead back to MainMenu.
			App.Get<CalibrationController>("CalibrationController").HandleSetupNextDevice();
			App.WaitFor("MainMenu");
			// The short wait gives the device list time to settle before it is checked as empty.
			App.Frames(0.2);
			Assert.Empty(App.Find("DeviceList").transform.Cast<Transform>());
			App.Click("ExitButton");
			// The player keeps running after the quit request. One more frame is run, and then the
			// selected device must read as an empty string.
			Assert.True(Player.QuitRequested);
			App.Frames(1);
			Assert.Equal(string.Empty, App.Get<CalibrationFacade>("CalibrationFacade").GetSelectedDevice());
		}
	}

	[Fact]
	public void CameraTogglesKeepOneCameraAndTheChosenToggleLocked()
	{
		using (new App())
		{
			App.Click("OrthographicToggle");
			Assert.False(App.Get<Camera>("PerspectiveCamera").enabled);
			Assert.True(App.Get<Camera>("OrthographicCamera").enabled);
			Assert.False(App.Get<Toggle>("OrthographicToggle").interactable);
			// Player.Click gives different returns for the two clicks on PerspectiveToggle. The
			// first click switches back so only the perspective camera is enabled. The second
			// click is on the toggle that is now the chosen one.
			Assert.Null(Player.Click("PerspectiveToggle"));
			Assert.True(App.Get<Camera>("PerspectiveCamera").enabled && !App.Get<Camera>("OrthographicCamera").enabled);
			Assert.NotNull(Player.Click("PerspectiveToggle"));
		}
	}

	[Fact]
	public void NumpadTakesDigitsOneDotDeletesToZeroAndSends()
	{
		using (new App())
		{
			var numpad = App.Get<NumpadScript>("Numpad");
			App.Get<TMPro.TMP_InputField>("DistanceField").text = "0";
			// Box 3 is the box that writes to DistanceField, as the final assert after SendValue
			// shows.
			numpad.SetSelectedBox(3);
			// A dot typed on a value of "0" leaves it as "0".
			numpad.InputValue(".");
			Assert.Equal("0", App.Text("NumpadValue"));
			// The second dot is ignored because the value already holds one, so the keys 3 . 5 .
			// give "3.5".
			foreach (var key in new[] { "3", ".", "5", "." }) numpad.InputValue(key);
			Assert.Equal("3.5", App.Text("NumpadValue"));
			// The three deletes remove "5", "." and "3". Deleting the last digit leaves "0", not
			// an empty value.
			numpad.Del(); numpad.Del(); numpad.Del();
			Assert.Equal("0", App.Text("NumpadValue"));
			numpad.InputValue("7");
			// The numpad is opened first so that the test can see SendValue close it again:
			// OpenNumpad inactive, ClosedNumpad active.
			numpad.ShowHideNumpad(true);
			numpad.SendValue();
			Assert.Equal("7", App.Get<TMPro.TMP_InputField>("DistanceField").text);
			Assert.False(App.Find("OpenNumpad").activeSelf);
			Assert.True(App.Find("ClosedNumpad").activeSelf);
		}
	}

	[Fact]
	public void WidgetsHelpVideoLoadingAndUploadErrorForms()
	{
		using (new App())
		{
			App.Click("HelpButton");
			Assert.True(App.Find("HelpPanel").activeSelf);
			App.Click("HelpButton");
			Assert.False(App.Find("HelpPanel").activeSelf);

			// The video panel grows to 960x540 anchored at the centre and shrinks back to 320x180
			// when it is clicked. The 0.8-second waits let each resize finish.
			var video = (RectTransform)App.Find("VideoPanel").transform;
			App.Frames(0.1);
			App.Click("VideoExpandButton");
			App.Frames(0.8);
			Assert.Equal(new Vector2(960, 540), video.sizeDelta);
			Assert.Equal(new Vector2(0.5f, 0.5f), video.anchorMin);
			App.Click("VideoPanel");
			App.Frames(0.8);
			Assert.Equal(new Vector2(320, 180), video.sizeDelta);

			// The loading bar must remove itself, so that Find returns null, within 6 seconds.
			Assert.True(App.Until(() => Player.Find("LoadingBar") == null, 6));

			var upload = App.Get<UploadErrorComponent>("UploadErrorPanel");
			// The "with continue" form shows the continue button and hides the guide button. The
			// plain form sets the title, and its guide button writes an OpenURL line to the log.
			upload.DisplayCustomErrorWithContinue("T", "B");
			Assert.True(App.Find("UploadErrorContinueButton").activeSelf && !App.Find("UploadErrorGuideButton").activeSelf);
			upload.DisplayCustomError("Title", "Body");
			Assert.Equal("Title", App.Text("UploadErrorTitle"));
			App.Click("UploadErrorGuideButton");
			Assert.Contains("OpenURL: https://guide.example/gchawk-guide", Env.Log.ToString());
			// The auto-hide form hides the continue button and closes the panel by itself after
			// 0.5 s, which is checked within a 2-second limit.
			upload.DisplayCustomErrorAutoHide("T", "B", 0.5f);
			Assert.False(App.Find("UploadErrorContinueButton").activeSelf);
			Assert.True(App.Until(() => !App.Visible("UploadErrorPanel"), 2));
			// Null arguments are accepted here, and this form shows both the continue and the
			// guide button.
			upload.DisplayCompleteCalibrationErrorMessage(null, null, null);
			Assert.True(App.Find("UploadErrorContinueButton").activeSelf && App.Find("UploadErrorGuideButton").activeSelf);
		}
	}

	[Fact]
	public void LogLinesNameTheCallerAndSettingsLoadFromResources()
	{
		Env.Ensure();
		// The log line holds the sender, the calling method's signature in the form "Void Name()",
		// and the message in single quotes.
		LogProcessor.Log("Sender", "hello", true);
		Assert.Contains("Sender => Void LogLinesNameTheCallerAndSettingsLoadFromResources() : 'hello'", Env.Log.ToString());
		var asset = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "GlobalVariables.json");
		// With the settings asset moved away, Instance is null. The finally block puts the file
		// back even if that assert fails. The next read of Instance then loads the restored file,
		// where _numberButtonsToShow is 3.
		File.Move(asset, asset + ".away");
		try { Assert.Null(GlobalVariablesManager.Instance); }
		finally { File.Move(asset + ".away", asset); }
		Assert.Equal(3, GlobalVariablesManager.Instance._numberButtonsToShow);
	}
}
