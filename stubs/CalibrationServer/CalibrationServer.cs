// Stand-in for the calibration web service: not the service, a small HTTP server on 127.0.0.1
// that answers the endpoints the app's HawkService calls, computing each answer from the upload.
// It takes plain and proxy-form request lines (the run points http_proxy at it).
//
// Usage: mono CalibrationServer.exe [--port N]   (default 8765)
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

static class CalibrationServerStandIn
{
	const int MinSampleSets = 100;
	const double WandLength = 850.011, MaxMeanWandLengthErrorMM = 5, MaxSkewDegrees = 10;
	static readonly Dictionary<string, double> heights = new Dictionary<string, double>();
	static long pings;

	static void Log(string line) => Console.WriteLine($"{DateTime.Now:HH:mm:ss.fff} {line}");

	static int Main(string[] args)
	{
		int port = args.Length >= 2 && args[0] == "--port" ? int.Parse(args[1]) : 8765;
		var listener = new TcpListener(IPAddress.Loopback, port);
		listener.Start();
		Log($"calibration server on 127.0.0.1:{port}");
		while (true)
		{
			var client = listener.AcceptTcpClient();
			new Thread(() => Serve(client)) { IsBackground = true }.Start();
		}
	}

	static void Serve(TcpClient client)
	{
		using (client)
		using (var stream = client.GetStream())
		{
			try
			{
				var requestLine = ReadLine(stream);
				if (string.IsNullOrEmpty(requestLine)) return;
				var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
				string line;
				while (!string.IsNullOrEmpty(line = ReadLine(stream)))
				{
					var colon = line.IndexOf(':');
					if (colon > 0) headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
				}
				if (headers.TryGetValue("Expect", out var expect) && expect.Contains("100-continue"))
					Write(stream, "HTTP/1.1 100 Continue\r\n\r\n");
				var body = ReadBody(stream, headers);
				var parts = requestLine.Split(' ');
				var (status, answer) = Answer(parts[0], parts.Length > 1 ? parts[1] : "/", body);
				Log($"{requestLine} ({body.Length} bytes) -> {status} {Shorten(answer)}");
				var bytes = Encoding.UTF8.GetBytes(answer);
				Write(stream, $"HTTP/1.1 {status} {(status == 200 ? "OK" : "Not Found")}\r\nContent-Type: application/json\r\nContent-Length: {bytes.Length}\r\nConnection: close\r\n\r\n");
				stream.Write(bytes, 0, bytes.Length);
			}
			catch (Exception e) when (e is IOException || e is SocketException) { }
		}
	}

	static string Shorten(string s) => s.Length > 160 ? s.Substring(0, 160) + "..." : s;

	static void Write(Stream stream, string text)
	{
		var bytes = Encoding.ASCII.GetBytes(text);
		stream.Write(bytes, 0, bytes.Length);
	}

	static string ReadLine(Stream stream)
	{
		var sb = new StringBuilder();
		int b;
		while ((b = stream.ReadByte()) >= 0 && b != '\n')
			if (b != '\r') sb.Append((char)b);
		return b < 0 && sb.Length == 0 ? null : sb.ToString();
	}

	static string ReadBody(Stream stream, Dictionary<string, string> headers)
	{
		var body = new MemoryStream();
		if (headers.TryGetValue("Transfer-Encoding", out var te) && te.Contains("chunked"))
		{
			int size;
			while ((size = Convert.ToInt32(ReadLine(stream).Split(';')[0].Trim(), 16)) > 0)
			{
				Copy(stream, body, size);
				ReadLine(stream);
			}
			ReadLine(stream);
		}
		else if (headers.TryGetValue("Content-Length", out var cl))
			Copy(stream, body, int.Parse(cl));
		return Encoding.UTF8.GetString(body.ToArray());
	}

	static void Copy(Stream from, Stream to, int count)
	{
		var buffer = new byte[count];
		int read = 0, n;
		while (read < count && (n = from.Read(buffer, read, count - read)) > 0) read += n;
		to.Write(buffer, 0, read);
	}

	/// <summary>Routes by the part of the path from api/v1/Hawk on, whatever base URL or proxy form comes before it.</summary>
	static (int, string) Answer(string method, string target, string body)
	{
		var at = target.IndexOf("api/v1/Hawk", StringComparison.OrdinalIgnoreCase);
		if (at < 0) return (404, "\"not found\"");
		var path = target.Substring(at);
		var query = path.Contains("?") ? path.Substring(path.IndexOf('?') + 1) : "";
		path = path.Split('?')[0].TrimEnd('/');
		if (method == "GET" && path == "api/v1/Hawk/ping")
			return (200, Interlocked.Increment(ref pings).ToString());
		if (method == "POST" && path == "api/v1/Hawk/request-calibration")
			return (200, Calibrate(JObject.Parse(body)).ToString(Formatting.None));
		if (method == "GET" && path == "api/v1/Hawk/request-calibration-mm")
			return (200, Height(query).ToString(Formatting.None));
		return (404, "\"not found\"");
	}

	static double[] Point(JToken p) => new[] { (double)p["X"], (double)p["Y"], (double)p["Z"] };

	static double Distance(double[] a, double[] b) => Math.Sqrt(a.Zip(b, (x, y) => (x - y) * (x - y)).Sum());

	/// <summary>Direction of a floor wand on the floor, in degrees, from its tip to its fourth point.</summary>
	static double FloorAngle(JArray points)
	{
		var tip = Point(points[0]);
		var handle = Point(points[3]);
		return Math.Atan2(handle[2] - tip[2], handle[0] - tip[0]) * 180 / Math.PI;
	}

	/// <summary>
	/// Calibrates when there are enough sample sets and both floor wands hold world points; the
	/// mean wand length error of the sets and the skew between the two floor wands must be small.
	/// The file is made from the upload; the floor height found from the floor wands is kept as
	/// the device's height.
	/// </summary>
	static JObject Calibrate(JObject info)
	{
		var wand = (JObject)info["CalibrationWand"] ?? new JObject();
		var sets = (wand["SampleSets"] as JArray ?? new JArray()).OfType<JObject>().ToList();
		var zeroAzimuth = wand["ZeroAzimuthSampleSet"]?["WorldPoints"] as JArray ?? new JArray();
		var orthogonal = wand["OrthogonalSampleSet"]?["WorldPoints"] as JArray ?? new JArray();
		var device = wand["DeviceInfo"] as JObject ?? new JObject();
		string status = "Completed", file;

		var lengths = sets.Select(s => s["WorldPoints"] as JArray).Where(p => p != null && p.Count >= 5)
			.Select(p => Math.Abs(Distance(Point(p[0]), Point(p[4])) - WandLength)).ToList();
		if (sets.Count < MinSampleSets || zeroAzimuth.Count < 4 || orthogonal.Count < 4 || lengths.Count == 0)
		{
			status = "Failed";
			file = $"Not enough samples to calibrate: {sets.Count} sample sets (at least {MinSampleSets}), floor wand points {zeroAzimuth.Count} and {orthogonal.Count}";
		}
		else
		{
			var mean = lengths.Average();
			var skew = Math.Abs(Math.Abs(FloorAngle(orthogonal) - FloorAngle(zeroAzimuth)) % 180 - 90);
			var floor = (Point(zeroAzimuth[0])[1] + Point(orthogonal[0])[1]) / 2;
			if (mean > MaxMeanWandLengthErrorMM)
			{
				status = "Failed";
				file = $"Mean wand length error {mean:F2} mm exceeds {MaxMeanWandLengthErrorMM} mm";
			}
			else if (skew > MaxSkewDegrees)
			{
				status = "Failed";
				file = $"Skew between center line and ground plane {skew:F1} degrees exceeds {MaxSkewDegrees}";
			}
			else
			{
				var key = $"{device["ModelNumber"]}/{device["SerialNumber"]}";
				lock (heights) heights[key] = -floor;
				var calibration = new JObject
				{
					["DeviceInfo"] = device,
					["SampleSetCount"] = sets.Count,
					["SampleCount"] = sets.Sum(s => (s["Samples"] as JArray)?.Count ?? 0),
					["MeanWandLengthErrorMM"] = Math.Round(mean, 3),
					["SkewDegrees"] = Math.Round(skew, 3),
					["FloorHeightMM"] = Math.Round(floor, 1),
					["CenterLineDegrees"] = Math.Round(FloorAngle(zeroAzimuth), 3)
				};
				file = Convert.ToBase64String(Encoding.UTF8.GetBytes(calibration.ToString(Formatting.None)));
			}
		}
		return new JObject
		{
			["CalibrationId"] = Guid.NewGuid().ToString(),
			["CalibrationResult"] = new JObject { ["Status"] = status, ["File"] = file }
		};
	}

	static JObject Height(string query)
	{
		var values = query.Split('&').Select(p => p.Split('=')).Where(p => p.Length == 2)
			.ToDictionary(p => p[0], p => Uri.UnescapeDataString(p[1]));
		values.TryGetValue("ModelNumber", out var model);
		values.TryGetValue("DeviceSerial", out var serial);
		double height;
		bool found;
		lock (heights) found = heights.TryGetValue($"{model}/{serial}", out height);
		if (!found)
			return new JObject { ["HeightMM"] = null, ["Error"] = $"No calibration found for {model} {serial}", ["HeightFriendly"] = null };
		var inches = height / 25.4;
		return new JObject
		{
			["HeightMM"] = Math.Round(height, 1),
			["Error"] = null,
			["HeightFriendly"] = $"{height:F0} mm ({Math.Floor(inches / 12)} ft {inches % 12:F1} in)"
		};
	}
}
