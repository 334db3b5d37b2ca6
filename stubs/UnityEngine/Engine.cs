// Stand-in for Unity's application, logging, time, coroutine, rendering and physics surface that
// the scripts call. Rendering is a placeholder: renderers only hold their material and colour,
// which `show` prints. Written from the scripts' calls; not Unity's code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	/// <summary>
	/// Imitates Unity's runtime surface for the scripts: application settings, console logging,
	/// clocks, coroutine handles, renderers that only hold a material, and a ray test that only
	/// hits mesh colliders.
	/// </summary>
	public enum RuntimePlatform { WindowsPlayer, OSXPlayer, LinuxPlayer, WindowsEditor, LinuxEditor }
	public enum LogType { Error, Assert, Warning, Log, Exception }
	public enum StackTraceLogType { None, ScriptOnly, Full }

	public static class Application
	{
		static readonly Dictionary<LogType, StackTraceLogType> stackTraceLogTypes = new Dictionary<LogType, StackTraceLogType>();

		/// <summary>Player settings; the host sets them before the player runs.</summary>
		public static string version { get; set; } = "1.0";
		public static string productName { get; set; } = "Program";
		public static string companyName { get; set; } = "DefaultCompany";
		/// <summary>
		/// Always reports LinuxPlayer in this stub, whereas Unity reports the platform the player
		/// actually runs on.
		/// </summary>
		public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;

		public static string persistentDataPath
		{
			get
			{
				var config = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
				if (string.IsNullOrEmpty(config))
					config = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config");
				var path = Path.Combine(config, "unity3d", companyName, productName);
				Directory.CreateDirectory(path);
				return path;
			}
		}

		public static event Action quitting;

		public static void Quit()
		{
			if (Player.QuitRequested) return;
			Player.QuitRequested = true;
			quitting?.Invoke();
		}

		/// <summary>
		/// Only logs the URL in this stub; Unity hands it to the system to open.
		/// </summary>
		public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);

		/// <summary>
		/// Stored only, and the Debug methods here ignore it, unlike Unity, where it sets how much
		/// stack trace each log type prints.
		/// </summary>
		public static void SetStackTraceLogType(LogType logType, StackTraceLogType stackTraceType) => stackTraceLogTypes[logType] = stackTraceType;
	}

	public static class Debug
	{
		static readonly object consoleLock = new object();
		static void Write(string prefix, object message)
		{
			lock (consoleLock)
				Console.Out.WriteLine(prefix + message);
			Console.Out.Flush();
		}
		public static void Log(object message) => Write("", message);
		public static void LogError(object message) => Write("Error: ", message);
		public static void LogException(Exception exception) => Write("Exception: ", exception);
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f) { }
		public static void Assert(bool condition) { if (!condition) LogError("Assertion failed"); }
	}

	public static class Time
	{
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
		public static float unscaledDeltaTime { get; internal set; }
		public static float realtimeSinceStartup => (float)Player.Clock.Elapsed.TotalSeconds;
		public static float timeScale { get; set; } = 1f;
		public static int frameCount { get; internal set; }
	}

	public class YieldInstruction { }
	public sealed class Coroutine : YieldInstruction
	{
		internal readonly Stack<System.Collections.IEnumerator> stack = new Stack<System.Collections.IEnumerator>();
		internal MonoBehaviour owner;
		internal Func<bool> waitingFor;
		internal bool done;
	}
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}
	public sealed class WaitForSecondsRealtime : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSecondsRealtime(float time) { seconds = time; }
	}
	public sealed class WaitUntil : YieldInstruction
	{
		internal readonly Func<bool> predicate;
		public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
	}

	/// <summary>Placeholder art: only a name.</summary>
	public class Sprite : Object { }

	public class Material : Object
	{
		public Color color { get; set; } = Color.white;
		public Material() { name = "Material"; }
		public Material(Material source) { name = source.name; color = source.color; }
	}

	public class Renderer : Component
	{
		Material shared;
		bool instanced;
		public bool enabled { get; set; } = true;
		public Material sharedMaterial { get => shared; set { shared = value; instanced = false; } }
		/// <summary>As in Unity, reading the material gives this renderer its own copy.</summary>
		public Material material
		{
			get
			{
				if (!instanced && shared != null)
				{
					shared = new Material(shared);
					instanced = true;
				}
				return shared;
			}
			set => sharedMaterial = value;
		}
	}
	public class MeshRenderer : Renderer { }
	public class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;
	}

	public class Camera : Behaviour
	{
		public bool orthographic { get; set; }
	}

	public class Mesh : Object
	{
		public Vector3[] vertices { get; set; } = new Vector3[0];
		public int[] triangles { get; set; } = new int[0];
	}
	public class MeshFilter : Component
	{
		public Mesh mesh { get; set; }
		/// <summary>
		/// Here mesh and sharedMesh are one reference; in Unity reading mesh gives the filter its
		/// own copy.
		/// </summary>
		public Mesh sharedMesh { get => mesh; set => mesh = value; }
	}

	public class Collider : Component
	{
		/// <summary>Every collider made, so a ray does not walk the whole scene; destroyed ones are dropped as rays run.</summary>
		internal static readonly List<Collider> all = new List<Collider>();
		public Collider() { lock (all) all.Add(this); }
		public bool enabled { get; set; } = true;
		internal virtual bool Raycast(Ray ray, float maxDistance, out float distance) { distance = 0; return false; }
	}

	/// <summary>Hit test against the mesh triangles, placed by the transform's position and scale.</summary>
	public class MeshCollider : Collider
	{
		public Mesh sharedMesh { get; set; }
		/// <summary>
		/// Rotation is not applied here, unlike Unity, which tests against the fully transformed
		/// mesh.
		/// </summary>
		internal override bool Raycast(Ray ray, float maxDistance, out float distance)
		{
			distance = float.MaxValue;
			if (sharedMesh == null) return false;
			var pos = transform.position;
			var scale = transform.lossyScale;
			var v = sharedMesh.vertices.Select(p => pos + Vector3.Scale(scale, p)).ToArray();
			var t = sharedMesh.triangles;
			bool hit = false;
			for (int i = 0; i + 2 < t.Length; i += 3)
				if (RayTriangle(ray, v[t[i]], v[t[i + 1]], v[t[i + 2]], out var d) && d <= maxDistance && d < distance)
				{
					distance = d;
					hit = true;
				}
			return hit;
		}

		static bool RayTriangle(Ray ray, Vector3 a, Vector3 b, Vector3 c, out float distance)
		{
			distance = 0;
			var e1 = b - a;
			var e2 = c - a;
			var p = Vector3.Cross(ray.direction, e2);
			var det = Vector3.Dot(e1, p);
			if (Math.Abs(det) < 1e-9f) return false;
			var s = ray.origin - a;
			var u = Vector3.Dot(s, p) / det;
			if (u < 0 || u > 1) return false;
			var q = Vector3.Cross(s, e1);
			var w = Vector3.Dot(ray.direction, q) / det;
			if (w < 0 || u + w > 1) return false;
			distance = Vector3.Dot(e2, q) / det;
			return distance >= 0;
		}
	}

	public struct RaycastHit
	{
		public Collider collider { get; internal set; }
		public float distance { get; internal set; }
		public Vector3 point { get; internal set; }
		public Transform transform => collider.transform;
	}

	public static class Physics
	{
		/// <summary>Every enabled collider of an active object that the ray crosses within maxDistance.</summary>
		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity)
		{
			var hits = new List<RaycastHit>();
			List<Collider> colliders;
			lock (Collider.all)
			{
				Collider.all.RemoveAll(c => c.destroyed);
				colliders = Collider.all.ToList();
			}
			foreach (var collider in colliders)
				if (collider.enabled && Player.InScene(collider.gameObject) && collider.Raycast(ray, maxDistance, out var d))
					hits.Add(new RaycastHit { collider = collider, distance = d, point = ray.GetPoint(d) });
			return hits.ToArray();
		}
	}

	public class CanvasGroup : Component
	{
		public float alpha { get; set; } = 1f;
		public bool interactable { get; set; } = true;
		public bool blocksRaycasts { get; set; } = true;
	}
}
