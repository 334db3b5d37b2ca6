// Stand-in for the overhead camera device(s): not the device's firmware, a plain program that
// answers what the app's DeviceNet and CalibrationSystem send, on 127.0.0.1 only. Every answer is
// computed from the request and the settings below. Written from the app's calls.
//
// Usage: mono Device.exe [--floor x0,x1,z0,z1] [--wand-height MM] [--floor-height MM]
//          [--placement FILE] [--files DIR] [--interval MS] [--discovery-port N]
//          PRODUCT:MODEL:SERIAL:FIRMWARE[:TCPPORT] ...
//   e.g. GCHawk:GCH100:H1001:1.0.6.0 Falcon:FF100:F2001:1.7.0.0
// The placement file holds one line per floor wand: `centerline|groundplane TIPX TIPZ DIRECTION FLOORY`
// (mm; direction in degrees, 0 = handle toward +X, 90 = toward +Z). It is read at each request.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

static class DeviceStandIn
{
	// Message ids as the app's MessageID and GchMessageID define them.
	const ushort DeviceAlive = 32, HostAlive = 33, DeviceAliveReceived = 34;
	const ushort GetVersion = 515, GetVersionResponse = 4611;
	const ushort StartCalibration = 559, StopCalibration = 560, WandSampleData = 60, CalibrationFinished = 61;
	const ushort ProcessFloorWand = 0x231, ProcessFloorWandResponse = 0x1231;
	const ushort SendFile = 532, SendFileResponse = 4628, FileExists = 585, FileExistsResponse = 4681;
	const ushort ResetAlarm = 0x204, ResetAlarmResponse = 0x1204;
	static readonly double[] WandSeparations = { 0, 99.9998, 350.012, 599.9988, 850.011 };
	static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

	static double floorX0 = -1700, floorX1 = 900, floorZ0 = -1200, floorZ1 = 1200;
	static double floorHeight = -2900, wandHeight = 900;
	static int intervalMs = 4, discoveryPort = 9965;
	static string placementFile = "floorwand.txt", filesDir = "device-files";
	static readonly object logLock = new object();
	static readonly List<Timer> consumeTimers = new List<Timer>();

	class Unit
	{
		public string Product, Model, Serial, Firmware;
		public int Port;
		public bool IsFalcon => Model == "FF100";
		public override string ToString() => $"{Product} {Model} {Serial}";
	}

	static void Log(string line)
	{
		lock (logLock) Console.WriteLine($"{DateTime.Now:HH:mm:ss.fff} {line}");
	}

	static int Main(string[] args)
	{
		var units = new List<Unit>();
		for (int i = 0; i < args.Length; i++)
		{
			string Next() => args[++i];
			switch (args[i])
			{
				case "--floor":
					var f = Next().Split(',').Select(v => double.Parse(v, Inv)).ToArray();
					(floorX0, floorX1, floorZ0, floorZ1) = (f[0], f[1], f[2], f[3]);
					break;
				case "--wand-height": wandHeight = double.Parse(Next(), Inv); break;
				case "--floor-height": floorHeight = double.Parse(Next(), Inv); break;
				case "--placement": placementFile = Next(); break;
				case "--files": filesDir = Next(); break;
				case "--interval": intervalMs = int.Parse(Next()); break;
				case "--discovery-port": discoveryPort = int.Parse(Next()); break;
				default:
					var p = args[i].Split(':');
					units.Add(new Unit { Product = p[0], Model = p[1], Serial = p[2], Firmware = p[3], Port = p.Length > 4 ? int.Parse(p[4]) : 0 });
					break;
			}
		}
		if (!File.Exists(placementFile))
			File.WriteAllText(placementFile, $"centerline -750 0 0 {floorHeight.ToString(Inv)}\ngroundplane -1250 -500 90 {floorHeight.ToString(Inv)}\n");

		foreach (var unit in units)
		{
			var listener = new TcpListener(IPAddress.Loopback, unit.Port);
			listener.Start();
			unit.Port = ((IPEndPoint)listener.LocalEndpoint).Port;
			Log($"{unit}: firmware {unit.Firmware}, TCP 127.0.0.1:{unit.Port}");
			new Thread(() => Accept(unit, listener)) { IsBackground = true }.Start();
		}

		var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, discoveryPort));
		Log($"discovery on UDP 127.0.0.1:{discoveryPort}, {units.Count} device(s)");
		while (true)
		{
			IPEndPoint from = null;
			var data = udp.Receive(ref from);
			if (data.Length < 6) continue;
			var id = BitConverter.ToUInt16(data, 0);
			Log($"UDP got {id} ({data.Length - 6} bytes) from {from}");
			if (id != HostAlive) continue;
			foreach (var unit in units)
			{
				var reply = Frame(DeviceAlive, AlivePayload(unit));
				udp.Send(reply, reply.Length, from);
				Log($"UDP sent {DeviceAlive} ({reply.Length - 6} bytes) for {unit} to {from}");
			}
		}
	}

	/// <summary>The 83-byte device alive layout: names, a data channel (1), one port.</summary>
	static byte[] AlivePayload(Unit unit)
	{
		var b = new byte[83];
		void Put(string s, int offset, int length) { var bytes = Encoding.ASCII.GetBytes(s); Buffer.BlockCopy(bytes, 0, b, offset, Math.Min(length, bytes.Length)); }
		Put(unit.Product, 0, 20);
		Put(unit.Serial, 20, 8);
		Put(unit.Model, 28, 8);
		Put("01JAN2026", 36, 9);
		Put("1", 45, 4);
		b[49] = 1;
		b[50] = 1;
		Buffer.BlockCopy(BitConverter.GetBytes((ushort)unit.Port), 0, b, 51, 2);
		return b;
	}

	static byte[] Frame(ushort id, byte[] payload)
	{
		var data = new byte[payload.Length + 6];
		Buffer.BlockCopy(BitConverter.GetBytes(id), 0, data, 0, 2);
		Buffer.BlockCopy(BitConverter.GetBytes(payload.Length), 0, data, 2, 4);
		Buffer.BlockCopy(payload, 0, data, 6, payload.Length);
		return data;
	}

	static void Accept(Unit unit, TcpListener listener)
	{
		while (true)
		{
			var client = listener.AcceptTcpClient();
			Log($"{unit}: connection from {client.Client.RemoteEndPoint}");
			new Thread(() => Serve(unit, client)) { IsBackground = true }.Start();
		}
	}

	static void Serve(Unit unit, TcpClient client)
	{
		var stream = client.GetStream();
		var sendLock = new object();
		var sweepStop = new ManualResetEventSlim(true);
		void Send(ushort id, byte[] payload)
		{
			var data = Frame(id, payload);
			lock (sendLock) stream.Write(data, 0, data.Length);
			Log($"{unit}: sent {id} ({payload.Length} bytes)");
		}
		try
		{
			var header = new byte[6];
			while (ReadExactly(stream, header))
			{
				var id = BitConverter.ToUInt16(header, 0);
				var payload = new byte[BitConverter.ToInt32(header, 2)];
				if (!ReadExactly(stream, payload)) break;
				Log($"{unit}: got {id} ({payload.Length} bytes)");
				switch (id)
				{
					case GetVersion:
						Send(GetVersionResponse, VersionPayload(unit.Firmware));
						break;
					case StartCalibration:
						if (!sweepStop.IsSet) break;
						sweepStop.Reset();
						new Thread(() => Sweep(unit, Send, sweepStop)) { IsBackground = true }.Start();
						break;
					case StopCalibration:
						sweepStop.Set();
						break;
					case ProcessFloorWand:
						Send(ProcessFloorWandResponse, FloorWand(payload.Length >= 4 ? BitConverter.ToUInt32(payload, 0) : 0));
						break;
					case SendFile:
						Send(SendFileResponse, new[] { StoreFile(unit, payload) });
						break;
					case FileExists:
						var path = Path.Combine(UnitFolder(unit), Path.GetFileName(Encoding.UTF8.GetString(payload)));
						Send(FileExistsResponse, BitConverter.GetBytes(File.Exists(path) ? (int)new FileInfo(path).Length : -1));
						break;
					case ResetAlarm:
						Send(ResetAlarmResponse, BitConverter.GetBytes(1u));
						break;
				}
			}
		}
		catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is SocketException) { }
		sweepStop.Set();
		Log($"{unit}: connection closed");
		client.Close();
	}

	static bool ReadExactly(Stream stream, byte[] buffer)
	{
		int read = 0;
		while (read < buffer.Length)
		{
			int n = stream.Read(buffer, read, buffer.Length - read);
			if (n <= 0) return false;
			read += n;
		}
		return true;
	}

	/// <summary>Tiva major.minor.release packed as 8/8/16 bits, then the build number, then DSP, radio and FPGA.</summary>
	static byte[] VersionPayload(string firmware)
	{
		var p = firmware.Split('.').Select(uint.Parse).Concat(new uint[] { 0, 0, 0, 0 }).ToArray();
		var tiva = (p[0] << 24) | ((p[1] & 255) << 16) | (p[2] & 65535);
		return new[] { tiva, p[3], 0x01020304u, tiva, 0x02000000u }.SelectMany(BitConverter.GetBytes).ToArray();
	}

	/// <summary>
	/// Sweeps the wand over the floor area, row by row, pass after pass (each pass offset by half a
	/// step), until stop; then reports how many sets it sent.
	/// </summary>
	static void Sweep(Unit unit, Action<ushort, byte[]> send, ManualResetEventSlim stop)
	{
		const double step = 75;
		uint frame = 0, sent = 0;
		try
		{
			for (int pass = 0; !stop.IsSet; pass++)
			{
				double offset = pass % 2 * step / 2;
				for (double x = floorX0 + offset; x <= floorX1 && !stop.IsSet; x += step)
					for (double z = floorZ0 + offset; z <= floorZ1 && !stop.IsSet; z += step)
					{
						var tip = new[] { x, floorHeight + wandHeight, z };
						var world = WandPoints(tip, new[] { 0.0, 1, 0 });
						var cameras = CamerasSeeing(x, z);
						send(WandSampleData, SampleSet(++frame, cameras, world));
						sent++;
						stop.Wait(intervalMs);
					}
			}
		}
		catch (Exception e) when (e is IOException || e is ObjectDisposedException) { return; }
		send(CalibrationFinished, BitConverter.GetBytes(sent));
	}

	/// <summary>
	/// The outboard pair (0 and 3) sees the whole floor area; inboard camera 1 sees the hitting
	/// area's +Z half and camera 2 its -Z half (they overlap near Z = 0).
	/// </summary>
	static List<byte> CamerasSeeing(double x, double z)
	{
		var cameras = new List<byte>();
		bool onFloor = x >= floorX0 - 100 && x <= floorX1 + 100;
		if (onFloor && z <= floorZ1 + 100 && z >= floorZ0 - 100) { cameras.Add(0); cameras.Add(3); }
		bool inHittingArea = x >= -1650 && x <= -200 && Math.Abs(z) <= 1050;
		if (inHittingArea && z >= -110) cameras.Add(1);
		if (inHittingArea && z <= 110) cameras.Add(2);
		return cameras.OrderBy(c => c).ToList();
	}

	static double[][] WandPoints(double[] tip, double[] direction) =>
		WandSeparations.Select(s => new[] { tip[0] + direction[0] * s, tip[1] + direction[1] * s, tip[2] + direction[2] * s }).ToArray();

	/// <summary>
	/// Image point of a world point for a camera looking down from above: image x follows world Z
	/// and image y world X, so a wand along X reads as up and one along Z as right.
	/// </summary>
	static float[] Image(byte camera, double[] p)
	{
		double cameraZ = camera == 0 ? -1000 : camera == 3 ? 1000 : camera == 1 ? 150 : -150;
		double focal = camera == 0 || camera == 3 ? 1458 : 6041;
		double depth = Math.Max(100, -p[1]);
		return new[] { (float)(1298 + focal * (p[2] - cameraZ) / depth), (float)(1024 + focal * (p[0] + 900) / depth) };
	}

	static byte[] SampleSet(uint frame, List<byte> cameras, double[][] world)
	{
		using (var ms = new MemoryStream())
		using (var w = new BinaryWriter(ms))
		{
			w.Write(frame);
			w.Write((byte)cameras.Count);
			w.Write((byte)world.Length);
			foreach (var camera in cameras)
			{
				w.Write(frame);
				w.Write(camera);
				w.Write((byte)world.Length);
				foreach (var point in world)
					foreach (var v in Image(camera, point)) w.Write(v);
			}
			foreach (var point in world)
				foreach (var v in point) w.Write((float)v);
			return ms.ToArray();
		}
	}

	/// <summary>
	/// A floor wand from the placement file: result 0 with cameras 0 and 3 when both see its tip,
	/// else result 4 (wand detection failure) with the cameras that do.
	/// </summary>
	static byte[] FloorWand(uint setType)
	{
		var key = setType == 0 ? "centerline" : "groundplane";
		var line = File.ReadAllLines(placementFile).Select(l => l.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
			.FirstOrDefault(l => l.Length >= 5 && l[0] == key);
		var v = line?.Skip(1).Select(s => double.Parse(s, Inv)).ToArray() ?? new[] { -750, 0, 0, floorHeight };
		var angle = v[2] * Math.PI / 180;
		var world = WandPoints(new[] { v[0], v[3], v[1] }, new[] { Math.Cos(angle), 0, Math.Sin(angle) });
		var cameras = CamerasSeeing(v[0], v[1]).Where(c => c == 0 || c == 3).ToList();
		Log($"floor wand {key}: tip ({v[0]}, {v[1]}), direction {v[2]}, floor {v[3]}, cameras {string.Join(",", cameras)}");
		var set = SampleSet(0, cameras, world);
		return BitConverter.GetBytes(cameras.Count == 2 ? 0u : 4u).Concat(set).ToArray();
	}

	static string UnitFolder(Unit unit)
	{
		var folder = Path.Combine(filesDir, unit.Serial);
		Directory.CreateDirectory(folder);
		return folder;
	}

	/// <summary>
	/// A Hawk takes 0x07, a length and that many bytes; a Falcon a name length, the name and the
	/// file. A whole file is stored and answered 0x00, anything else 0x01; a Falcon consumes its
	/// cal.bin.ef shortly after.
	/// </summary>
	static byte StoreFile(Unit unit, byte[] payload)
	{
		string name;
		byte[] data;
		if (unit.IsFalcon)
		{
			if (payload.Length < 2 || payload[0] == 0 || payload.Length <= 1 + payload[0]) return 0x01;
			name = Encoding.UTF8.GetString(payload, 1, payload[0]);
			data = payload.Skip(1 + payload[0]).ToArray();
		}
		else
		{
			if (payload.Length < 5 || payload[0] != 0x07 || BitConverter.ToUInt32(payload, 1) != payload.Length - 5) return 0x01;
			name = "cal.bin";
			data = payload.Skip(5).ToArray();
		}
		var path = Path.Combine(UnitFolder(unit), Path.GetFileName(name));
		File.WriteAllBytes(path, data);
		Log($"{unit}: stored {data.Length} bytes as {path}");
		if (unit.IsFalcon)
			lock (consumeTimers) consumeTimers.Add(new Timer(_ =>
			{
				File.Copy(path, Path.ChangeExtension(path, null), true);
				File.Delete(path);
				Log($"{unit}: consumed {name}");
			}, null, 1500, Timeout.Infinite));
		return 0x00;
	}
}
