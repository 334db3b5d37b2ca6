// Stand-in for the Unity player: loads the scene the host builds, sends Unity's messages, runs
// the player loop with its synchronization context and coroutines, and takes the commands that
// stand in for the input system and the screen (click, type, show). Not Unity's code.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
	internal interface IInstantiateCopy
	{
		object CopyForInstantiate();
	}

	public static class Player
	{
		internal static readonly Stopwatch Clock = Stopwatch.StartNew();
		static readonly List<GameObject> roots = new List<GameObject>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<(Object obj, float time)> pendingDestroys = new List<(Object, float)>();
		static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
		static PlayerSynchronizationContext context;
		static bool loading;
		static double lastFrame;

		public static bool QuitRequested { get; internal set; }

		internal static void RegisterRoot(GameObject go) { if (!roots.Contains(go)) roots.Add(go); }

		/// <summary>Takes an object out of the scene to serve as a prefab: it gets no messages and is found by nothing; Instantiate copies it.</summary>
		public static T MakePrefab<T>(T original) where T : Component
		{
			roots.Remove(original.gameObject);
			return original;
		}
		internal static void UnregisterRoot(GameObject go) => roots.Remove(go);

		/// <summary>Builds a scene: nothing gets a message until the whole scene exists; then Awake for all, then OnEnable.</summary>
		public static void LoadScene(Action build)
		{
			context = new PlayerSynchronizationContext();
			SynchronizationContext.SetSynchronizationContext(context);
			QuitRequested = false;
			loading = true;
			try { build(); }
			finally { loading = false; }
			var behaviours = AllActiveComponents().OfType<MonoBehaviour>().ToList();
			// Every behaviour gets Awake before any gets OnEnable. Unity instead calls each
			// script's OnEnable right after that script's own Awake. So an OnEnable here can rely
			// on Awake having run on all of the scene's scripts, which it cannot do in Unity.
			foreach (var b in behaviours.Where(b => !b.awoken))
			{
				b.awoken = true;
				Send(b, "Awake");
			}
			foreach (var b in behaviours.Where(b => b.enabled && !b.destroyed))
				Send(b, "OnEnable");
		}

		/// <summary>Ends the scene: every object is destroyed and the player may load another.</summary>
		public static void UnloadScene()
		{
			foreach (var go in roots.ToList())
				DestroyNow(go);
			roots.Clear();
			coroutines.Clear();
			pendingDestroys.Clear();
		}

		internal static IEnumerable<GameObject> Walk(GameObject go, bool includeInactive)
		{
			if (go.destroyed || (!includeInactive && !go.activeSelf)) yield break;
			yield return go;
			foreach (var child in go.transform.children.ToList())
				foreach (var g in Walk(child.gameObject, includeInactive))
					yield return g;
		}

		internal static IEnumerable<Component> AllActiveComponents()
		{
			foreach (var root in roots.ToList())
				foreach (var go in Walk(root, false))
					foreach (var c in go.components.ToList())
						if (!c.destroyed)
							yield return c;
		}

		/// <summary>Whether the object is active under one of the scene's roots.</summary>
		internal static bool InScene(GameObject go)
		{
			if (go == null || go.destroyed || !go.activeInHierarchy) return false;
			var top = go.transform;
			while (top.parent != null) top = top.parent;
			return roots.Contains(top.gameObject);
		}

		public static GameObject Find(string name, bool includeInactive = false) =>
			roots.ToList().SelectMany(r => Walk(r, includeInactive)).FirstOrDefault(g => g.name == name);

		internal static void Send(Component c, string message)
		{
			var type = c.GetType();
			MethodInfo method;
			lock (messages)
				if (!messages.TryGetValue((type, message), out method))
				{
					for (var t = type; t != null && method == null; t = t.BaseType)
						method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
					messages[(type, message)] = method;
				}
			if (method == null) return;
			try
			{
				var result = method.Invoke(c, null);
				if (result is IEnumerator routine && c is MonoBehaviour mb)
					StartCoroutine(mb, routine);
			}
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
		}

		internal static void ComponentAdded(Component c)
		{
			if (loading || !(c is MonoBehaviour b) || !c.gameObject.activeInHierarchy) return;
			b.awoken = true;
			Send(b, "Awake");
			if (b.enabled && !b.destroyed) Send(b, "OnEnable");
		}

		internal static void ActiveChanged(GameObject go, bool nowActive)
		{
			if (loading) return;
			foreach (var g in Walk(go, false).ToList())
				foreach (var b in g.components.OfType<MonoBehaviour>().ToList())
				{
					if (nowActive)
					{
						if (!b.awoken) { b.awoken = true; Send(b, "Awake"); }
						if (b.enabled && !b.destroyed) Send(b, "OnEnable");
					}
					else
					{
						if (b.awoken && b.enabled) Send(b, "OnDisable");
						StopCoroutines(b);
					}
				}
		}

		internal static GameObject Clone(GameObject original, Transform parent, Vector3? position)
		{
			var map = new Dictionary<Object, Object>();
			bool wasLoading = loading;
			loading = true;
			GameObject copy;
			try
			{
				copy = CloneTree(original, map);
				copy.name = original.name + "(Clone)";
				foreach (var pair in map.ToList())
					if (pair.Key is Component from && !(from is Transform))
						CopyFields(from, (Component)pair.Value, map);
				if (parent != null) copy.transform.SetParent(parent, false);
				if (position.HasValue) copy.transform.position = position.Value;
			}
			finally { loading = wasLoading; }
			if (!loading && copy.activeInHierarchy)
				foreach (var g in Walk(copy, false).ToList())
					foreach (var c in g.components.ToList())
						ComponentAdded(c);
			return copy;
		}

		static GameObject CloneTree(GameObject original, Dictionary<Object, Object> map)
		{
			var copy = new GameObject(original.name, original.transform is RectTransform) { activeSelfField = original.activeSelf };
			map[original] = copy;
			map[original.transform] = copy.transform;
			copy.transform.localPosition = original.transform.localPosition;
			copy.transform.localScale = original.transform.localScale;
			copy.transform.rotation = original.transform.rotation;
			if (original.transform is RectTransform r && copy.transform is RectTransform rc)
			{
				rc.anchoredPosition = r.anchoredPosition; rc.sizeDelta = r.sizeDelta;
				rc.anchorMin = r.anchorMin; rc.anchorMax = r.anchorMax; rc.pivot = r.pivot;
			}
			foreach (var c in original.components.Where(c => !(c is Transform) && !c.destroyed))
			{
				var cc = (Component)Activator.CreateInstance(c.GetType(), true);
				cc.gameObject = copy;
				copy.components.Add(cc);
				map[c] = cc;
			}
			foreach (var child in original.transform.children)
			{
				var childCopy = CloneTree(child.gameObject, map);
				childCopy.transform.SetParent(copy.transform, false);
			}
			return copy;
		}

		/// <summary>
		/// Every instance field down to Component is copied, including private and unserialized
		/// ones. Any reference value that is not an Object, an Object array or an IInstantiateCopy
		/// ends up shared between the original and the copy. Unity's Instantiate copies only
		/// serialized fields, gives the copy its own lists and serializable objects, and remaps
		/// Object references held in lists as well.
		/// </summary>
		static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
		{
			for (var t = from.GetType(); t != typeof(Component) && t != null; t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.Name == "awoken" || f.Name == "started") continue;
					var value = f.GetValue(from);
					if (value is Object o && o != null && map.TryGetValue(o, out var mapped))
						value = mapped;
					else if (value is Object[] array && f.FieldType.IsArray)
					{
						var copy = Array.CreateInstance(f.FieldType.GetElementType(), array.Length);
						for (int i = 0; i < array.Length; i++)
							copy.SetValue(array[i] != null && map.TryGetValue(array[i], out var m) ? m : array[i], i);
						value = copy;
					}
					else if (value is IInstantiateCopy copyable)
						value = copyable.CopyForInstantiate();
					f.SetValue(to, value);
				}
		}

		internal static void ScheduleDestroy(Object obj, float t)
		{
			if (obj is null) return;
			lock (pendingDestroys)
				pendingDestroys.Add((obj, Time.time + t));
		}

		static void DestroyNow(Object obj)
		{
			if (obj is null || obj.destroyed) return;
			if (obj is GameObject go)
			{
				foreach (var g in Walk(go, true).Reverse().ToList())
				{
					foreach (var c in g.components.ToList())
						DestroyComponent(c, g.activeInHierarchy);
					g.destroyed = true;
				}
				if (go.transform.parentField != null) go.transform.parentField.children.Remove(go.transform);
				roots.Remove(go);
			}
			else if (obj is Component c)
			{
				DestroyComponent(c, c.gameObject.activeInHierarchy);
				c.gameObject.components.Remove(c);
			}
			else obj.destroyed = true;
		}

		static void DestroyComponent(Component c, bool active)
		{
			if (c is MonoBehaviour b && b.awoken)
			{
				if (active && b.enabled) Send(b, "OnDisable");
				Send(b, "OnDestroy");
				StopCoroutines(b);
			}
			c.destroyed = true;
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			var co = new Coroutine { owner = owner };
			co.stack.Push(routine);
			Step(co);
			if (!co.done)
				lock (coroutines) coroutines.Add(co);
			return co;
		}

		internal static void StopCoroutines(MonoBehaviour owner)
		{
			lock (coroutines)
				foreach (var co in coroutines.Where(c => c.owner == (object)owner).ToList())
				{
					co.done = true;
					coroutines.Remove(co);
				}
		}

		static void Step(Coroutine co)
		{
			while (!co.done)
			{
				if (co.stack.Count == 0) { co.done = true; return; }
				var top = co.stack.Peek();
				try
				{
					if (!top.MoveNext()) { co.stack.Pop(); continue; }
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					co.done = true;
					return;
				}
				switch (top.Current)
				{
					case IEnumerator nested:
						co.stack.Push(nested);
						continue;
					case WaitForSeconds w:
						var until = Time.time + w.seconds;
						co.waitingFor = () => Time.time >= until;
						return;
					case WaitForSecondsRealtime w:
						var untilReal = Time.realtimeSinceStartup + w.seconds;
						co.waitingFor = () => Time.realtimeSinceStartup >= untilReal;
						return;
					case WaitUntil w:
						co.waitingFor = w.predicate;
						return;
					case Coroutine other:
						co.waitingFor = () => other.done;
						return;
					// Any other yielded value, null included, resumes on the next frame. In Unity,
					// WaitForEndOfFrame resumes later in the same frame and WaitForFixedUpdate
					// resumes after the next physics step.
					default:
						co.waitingFor = null;
						return;
				}
			}
		}

		/// <summary>One pass of the player loop: posted continuations, Start, Update, coroutines, then due destroys.</summary>
		public static void Frame()
		{
			var now = Clock.Elapsed.TotalSeconds;
			Time.unscaledDeltaTime = (float)Math.Min(now - lastFrame, 0.333);
			Time.deltaTime = Time.unscaledDeltaTime * Time.timeScale;
			Time.time += Time.deltaTime;
			Time.frameCount++;
			lastFrame = now;

			context?.RunPosted();
			// This loop sends only Start and Update, whereas Unity also sends FixedUpdate and
			// LateUpdate each frame.
			var behaviours = AllActiveComponents().OfType<MonoBehaviour>().Where(b => b.enabled && b.awoken).ToList();
			foreach (var b in behaviours.Where(b => !b.started))
			{
				b.started = true;
				Send(b, "Start");
			}
			foreach (var b in behaviours.Where(b => !b.destroyed && b.enabled))
				Send(b, "Update");

			List<Coroutine> running;
			lock (coroutines) running = coroutines.ToList();
			foreach (var co in running)
			{
				if (co.done) continue;
				try
				{
					if (co.waitingFor != null && !co.waitingFor()) continue;
				}
				catch (Exception e) { Debug.LogException(e); co.done = true; }
				co.waitingFor = null;
				Step(co);
			}
			lock (coroutines) coroutines.RemoveAll(c => c.done);

			List<Object> due;
			lock (pendingDestroys)
			{
				due = pendingDestroys.Where(p => p.time <= Time.time).Select(p => p.obj).ToList();
				pendingDestroys.RemoveAll(p => p.time <= Time.time);
			}
			foreach (var obj in due) DestroyNow(obj);
		}

		/// <summary>Runs frames for the given real time.</summary>
		public static void RunFor(double seconds)
		{
			var end = Clock.Elapsed.TotalSeconds + seconds;
			while (Clock.Elapsed.TotalSeconds < end)
			{
				Frame();
				Thread.Sleep(10);
			}
		}

		/// <summary>
		/// The player: frames at about 60 a second, one typed command between two frames. End of
		/// input quits, as closing the window does; the frames after quitting let the quit handlers finish.
		/// </summary>
		public static void Run(TextReader input)
		{
			var commands = new BlockingCollection<string>();
			var reader = new Thread(() =>
			{
				string line;
				while ((line = input.ReadLine()) != null) commands.Add(line);
				commands.Add(null);
			}) { IsBackground = true };
			reader.Start();
			while (!QuitRequested)
			{
				var start = Clock.Elapsed.TotalMilliseconds;
				Frame();
				if (commands.TryTake(out var line))
				{
					if (line == null) Application.Quit();
					else Command(line);
				}
				var left = 16 - (int)(Clock.Elapsed.TotalMilliseconds - start);
				if (left > 0) Thread.Sleep(left);
			}
			RunFor(1.0);
		}

		/// <summary>Runs one typed command and prints what it answers.</summary>
		public static void Command(string line)
		{
			var parts = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length == 0) return;
			switch (parts[0])
			{
				case "show":
					Console.Out.Write(Show());
					break;
				case "click" when parts.Length >= 2:
					var refusal = Click(string.Join(" ", parts.Skip(1)));
					if (refusal != null) Console.Out.WriteLine("click refused: " + refusal);
					break;
				case "type" when parts.Length >= 2:
					var field = Find(parts[1])?.GetComponent<TMPro.TMP_InputField>();
					if (field == null) Console.Out.WriteLine($"type refused: no active input field called {parts[1]}");
					else field.text = parts.Length > 2 ? parts[2] : "";
					break;
				default:
					Console.Out.WriteLine("unknown command: " + line + " (commands: click NAME, type NAME TEXT, show)");
					break;
			}
			Console.Out.Flush();
		}

		/// <summary>A pointer click on the active object called name; returns why it was refused, or null.</summary>
		public static string Click(string name)
		{
			var go = Find(name);
			if (go == null)
				return Find(name, true) != null ? $"{name} is not active" : $"there is no object called {name}";
			var selectable = go.GetComponent<Selectable>();
			if (selectable != null && !selectable.interactable)
				return $"{name} is not interactable";
			for (var t = go.transform; t != null; t = t.parent)
			{
				var group = t.gameObject.GetComponent<CanvasGroup>();
				// A group at alpha zero refuses the click here, and a group that is not
				// interactable refuses it for every handler. In Unity, alpha never stops a click,
				// and a non-interactable group disables only its Selectables.
				if (group != null && (!group.interactable || group.alpha <= 0f))
					return $"{name} is inside {t.gameObject.name}, which is {(group.alpha <= 0f ? "invisible" : "not interactable")}";
			}
			// Only handlers on the clicked object itself are called. Unity's event system reaches
			// an object only through a raycast, so anything covering it takes the click instead.
			// It then sends the click to the nearest object, walking up the hierarchy, that has a
			// handler.
			foreach (var handler in go.GetComponents<IPointerClickHandler>())
				handler.OnPointerClick(new PointerEventData { button = PointerEventData.InputButton.Left });
			var button = go.GetComponent<Button>();
			if (button != null && button.enabled) button.onClick.Invoke();
			var toggle = go.GetComponent<Toggle>();
			if (toggle != null && toggle.enabled)
			{
				var group = toggle.group;
				if (group == null || !toggle.isOn || group.allowSwitchOff) toggle.isOn = !toggle.isOn;
			}
			return null;
		}

		/// <summary>The screen as text: what a person could see, indented under its parent.</summary>
		public static string Show()
		{
			var sb = new StringBuilder();
			foreach (var block in Group(roots.ToList().Select(r => Describe(r, 0))))
				sb.Append(block);
			return sb.ToString();
		}

		static IEnumerable<string> Group(IEnumerable<string> blocks)
		{
			string last = null;
			int count = 0;
			foreach (var b in blocks.Where(b => b != null).Concat(new string[] { null }))
			{
				if (b != null && b == last) { count++; continue; }
				if (last != null)
					yield return count > 1 ? last.Insert(last.IndexOf('\n'), $" (x{count})") : last;
				last = b;
				count = 1;
			}
		}

		static string Describe(GameObject go, int depth)
		{
			if (go.destroyed || !go.activeSelf) return null;
			var group = go.GetComponent<CanvasGroup>();
			if (group != null && group.alpha <= 0f) return null;
			var sb = new StringBuilder(new string(' ', depth * 2) + go.name);
			foreach (var c in go.components)
				sb.Append(Detail(c));
			sb.Append('\n');
			foreach (var block in Group(go.transform.children.ToList().Select(ch => Describe(ch.gameObject, depth + 1))))
				sb.Append(block);
			return sb.ToString();
		}

		static bool Clickable(Selectable s)
		{
			if (!s.interactable) return false;
			for (var t = s.transform; t != null; t = t.parent)
			{
				var g = t.gameObject.GetComponent<CanvasGroup>();
				if (g != null && (!g.interactable || g.alpha <= 0f)) return false;
			}
			return true;
		}

		static string Detail(Component c)
		{
			var inv = System.Globalization.CultureInfo.InvariantCulture;
			switch (c)
			{
				case TMPro.TMP_Text t: return t.enabled ? $" \"{t.text.Replace("\n", " / ")}\"" : "";
				case Text t: return t.enabled ? $" \"{t.text.Replace("\n", " / ")}\"" : "";
				case TMPro.TMP_InputField f: return $" [input \"{f.text}\"{(Clickable(f) ? "" : ", not clickable")}]";
				case Button b: return Clickable(b) ? " [button]" : " [button, not clickable]";
				case Toggle t: return $" [toggle {(t.isOn ? "on" : "off")}{(Clickable(t) ? "" : ", not clickable")}]";
				case Slider s: return string.Format(inv, " [slider {0:F2}]", s.value);
				case CanvasGroup g: return string.Format(inv, " [panel alpha {0:F2}{1}]", g.alpha, g.interactable ? "" : ", not interactable");
				case SpriteRenderer r: return r.enabled ? $" [sprite {r.sprite?.name}]" : " [sprite hidden]";
				case Renderer r: return r.enabled ? string.Format(inv, " [material {0}, alpha {1:F2}]", r.sharedMaterial?.name, r.sharedMaterial?.color.a ?? 0) : " [renderer hidden]";
				case Image i: return i.enabled ? (i.sprite != null ? $" [image {i.sprite.name}]" : "") : " [image hidden]";
				case Camera cam: return cam.enabled ? " [camera on]" : " [camera off]";
				default: return "";
			}
		}

		sealed class PlayerSynchronizationContext : SynchronizationContext
		{
			readonly ConcurrentQueue<(SendOrPostCallback, object)> queue = new ConcurrentQueue<(SendOrPostCallback, object)>();
			readonly int mainThread = Thread.CurrentThread.ManagedThreadId;

			public override void Post(SendOrPostCallback d, object state) => queue.Enqueue((d, state));
			public override void Send(SendOrPostCallback d, object state)
			{
				if (Thread.CurrentThread.ManagedThreadId == mainThread) { d(state); return; }
				using (var done = new ManualResetEventSlim())
				{
					queue.Enqueue((s => { try { d(s); } finally { done.Set(); } }, state));
					done.Wait();
				}
			}
			public override SynchronizationContext CreateCopy() => this;

			/// <summary>An exception that escapes an async void method lands here and is logged; the player lives on.</summary>
			public void RunPosted()
			{
				int n = queue.Count;
				while (n-- > 0 && queue.TryDequeue(out var item))
				{
					try { item.Item1(item.Item2); }
					catch (Exception e) { Debug.LogException(e); }
				}
			}
		}
	}
}
