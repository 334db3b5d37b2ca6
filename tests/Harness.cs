// Test helpers: the stand-ins as processes on 127.0.0.1, and the example's scene on the player.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Env
{
	public static readonly string Root = Path.Combine(Path.GetTempPath(), "program-tests-" + Process.GetCurrentProcess().Id);
	public static readonly StringWriter Log = new StringWriter();
	static bool ready;

	/// <summary>Settings point the app at this machine: data under a temp folder, HTTP through the server stand-in.</summary>
	public static void Ensure()
	{
		if (ready) return;
		ready = true;
		Directory.CreateDirectory(Root);
		Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Root);
		Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:8765");
		Application.companyName = "Calibration";
		Application.productName = "OverheadCalibration";
		Application.version = "1.4.2";
		File.WriteAllText(Path.Combine(Application.persistentDataPath, "Config.json"), File.ReadAllText(Path.Combine(RepoRoot, "Config.json")));
		Console.SetOut(TextWriter.Synchronized(Log));
	}

	public static string RepoRoot => Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
}

sealed class StandIn : IDisposable
{
	readonly Process process;
	public readonly string Dir = Path.Combine(Env.Root, Guid.NewGuid().ToString("N"));

	StandIn(string project, string args)
	{
		Directory.CreateDirectory(Dir);
		var exe = Path.Combine(Env.RepoRoot, "stubs", project, "bin/Debug/net48", project + ".exe");
		process = Process.Start(new ProcessStartInfo("mono", $"\"{exe}\" {args}")
		{
			WorkingDirectory = Dir, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
		});
		var first = process.StandardOutput.ReadLine();
		while (first != null && !first.Contains(" on "))
			first = process.StandardOutput.ReadLine();
		new Thread(() => { while (process.StandardOutput.ReadLine() != null) { } }) { IsBackground = true }.Start();
	}

	public const string Hawk = "GCHawk:GCH100:H1001:1.0.6.0", Falcon = "Falcon:FF100:F2001:1.7.0.0";
	public static StandIn Device(string args = Hawk + " " + Falcon) => new StandIn("Device", args);
	public static StandIn Server() => new StandIn("CalibrationServer", "--port 8765");

	public void Place(string line) => File.WriteAllText(Path.Combine(Dir, "floorwand.txt"), line + "\n");

	public void Dispose()
	{
		try { process.Kill(); process.WaitForExit(); } catch (InvalidOperationException) { }
	}
}

/// <summary>The example's scene, loaded on the player; frames run while a test waits.</summary>
sealed class App : IDisposable
{
	public App()
	{
		Env.Ensure();
		Time.timeScale = 1f;
		Player.LoadScene(() => Scene.Build("127.0.0.1"));
	}

	public static bool Until(Func<bool> condition, double seconds = 20)
	{
		var end = DateTime.UtcNow.AddSeconds(seconds);
		while (DateTime.UtcNow < end)
		{
			Player.Frame();
			if (condition()) return true;
			Thread.Sleep(5);
		}
		return false;
	}

	public static void Frames(double seconds) => Until(() => false, seconds);

	public static GameObject Find(string name) => Player.Find(name, true) ?? throw new Exception("no object " + name);

	public static T Get<T>(string name) => Find(name).GetComponent<T>();

	public static bool Visible(string panel) => Find(panel).GetComponent<CanvasGroup>().alpha > 0.5f;

	public static string Text(string name) =>
		Find(name).GetComponent<UnityEngine.UI.Text>()?.text ?? Find(name).GetComponent<TMPro.TMP_Text>().text;

	public static void Click(string name) => Assert.Null(Player.Click(name));

	/// <summary>Waits until the panel is shown; fails the test naming what is shown instead.</summary>
	public static void WaitFor(string panel, double seconds = 20) =>
		Assert.True(Until(() => Visible(panel), seconds), $"{panel} not shown:\n{Player.Show()}");

	/// <summary>From the main menu to the device list, online or through the offline screen.</summary>
	public static void OpenDeviceList()
	{
		Frames(2);
		Click("StartButton");
		Until(() => Visible("DeviceConnection") || Visible("InitialInternetCheck"), 5);
		if (Visible("InitialInternetCheck"))
			Click("ContinueOfflineButton");
		WaitFor("DeviceConnection");
	}

	/// <summary>From the main menu on to the chosen device's hitting area.</summary>
	public static void Connect(string serial)
	{
		OpenDeviceList();
		Assert.True(Until(() => Player.Find("Device" + serial) != null, 10), Player.Show());
		Click("Device" + serial);
		Click("ConnectButton");
		WaitFor("MapHittingArea");
	}

	/// <summary>Connects with no saved sample file, so the device's sweep maps both areas, up to the impact screen.</summary>
	public static void MapBothAreas(string serial)
	{
		DeleteSavedSamples();
		Connect(serial);
		WaitFor("ImpactScreen", 90);
	}

	/// <summary>Earlier tests' sample files would be replayed, and each save adds to them.</summary>
	public static void DeleteSavedSamples()
	{
		foreach (var file in Directory.GetFiles(Application.persistentDataPath, "WandSamples*.json", SearchOption.AllDirectories))
			File.Delete(file);
	}

	/// <summary>From the impact screen (with one) through both floor wands to the finalize panel.</summary>
	public static void SetLines()
	{
		Click("ImpactScreenYesButton");
		WaitFor("SetCenterLine");
		Click("SetCenterLineAButton");
		WaitFor("SetGroundPlane");
		Frames(0.5);
		Click("SetGroundPlaneAButton");
		WaitFor("FinalizeCalibration");
		Frames(0.5);
	}

	public static string MessageTitle => Text("MessageTitle");

	public void Dispose()
	{
		Time.timeScale = 1f;
		Player.UnloadScene();
	}
}
