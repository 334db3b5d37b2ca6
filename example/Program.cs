// The start: plays the host's part. Sets the player settings, loads the scene and runs the
// player on the typed commands of standard input until it quits.
using System;
using UnityEngine;

public static class Start
{
	public static int Main(string[] args)
	{
		Application.companyName = "Calibration";
		Application.productName = "OverheadCalibration";
		Application.version = "1.4.2";
		// Device discovery goes to this host unless told otherwise; the app's default is the broadcast address.
		var findAddress = Environment.GetEnvironmentVariable("DEVICE_FIND_ADDRESS") ?? "127.0.0.1";
		Player.LoadScene(() => Scene.Build(findAddress));
		Player.Run(Console.In);
		Player.UnloadScene();
		Console.Out.Flush();
		Environment.Exit(0);
		return 0;
	}
}
