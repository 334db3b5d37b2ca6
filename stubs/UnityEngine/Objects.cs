// Stand-in for the Unity engine (UnityEngine.CoreModule): objects, components, transforms and
// the messages Unity sends to scripts. Written from the scripts' calls; not Unity's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Imitates Unity's object model for the scripts: destroyed objects that compare as null, game
	/// objects with component lists, enable and activation messages routed to the player host, a
	/// parent-child transform tree using position and scale, and Resources loading of JSON assets.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
	[AttributeUsage(AttributeTargets.Field)] public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class RequireComponent : Attribute
	{
		public Type Type { get; }
		public RequireComponent(Type type) { Type = type; }
	}
	[AttributeUsage(AttributeTargets.Class)]
	public class CreateAssetMenuAttribute : Attribute
	{
		public string fileName { get; set; }
		public string menuName { get; set; }
		public int order { get; set; }
	}

	public class Object
	{
		public virtual string name { get; set; }
		internal bool destroyed;

		public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;
		public static bool operator ==(Object a, Object b)
		{
			bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
			if (aNull || bNull) return aNull && bNull;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) => !(a == b);
		public override bool Equals(object other) => other is Object o ? this == o : (other == null && destroyed);
		public override int GetHashCode() => base.GetHashCode();
		public override string ToString() => name;

		public static void Destroy(Object obj) => Destroy(obj, 0f);
		public static void Destroy(Object obj, float t) => Player.ScheduleDestroy(obj, t);

		public static T FindObjectOfType<T>() where T : Object
		{
			return Player.AllActiveComponents().OfType<T>().FirstOrDefault();
		}

		public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null, false);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Instantiate(original, position, rotation, null);
		/// <summary>
		/// The rotation argument is ignored here; Unity applies it to the copy.
		/// </summary>
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
		{
			var go = original is Component c ? c.gameObject : (GameObject)(Object)original;
			var copy = Player.Clone(go, parent, position);
			return original is Component ? (T)(Object)copy.GetComponent(original.GetType()) : (T)(Object)copy;
		}
		/// <summary>
		/// worldPositionStays is ignored here, unlike Unity, where it chooses between keeping the
		/// world or the local placement under the parent.
		/// </summary>
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays = false) where T : Object
		{
			var go = original is Component c ? c.gameObject : (GameObject)(Object)original;
			var copy = Player.Clone(go, parent, null);
			return original is Component ? (T)(Object)copy.GetComponent(original.GetType()) : (T)(Object)copy;
		}
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
	}

	public class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool activeSelfField = true;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name)
		{
			this.name = name;
			transform = new Transform();
			Attach(transform);
			Player.RegisterRoot(this);
		}
		internal GameObject(string name, bool rect)
		{
			this.name = name;
			transform = rect ? new RectTransform() : new Transform();
			Attach(transform);
			Player.RegisterRoot(this);
		}
		public static GameObject CreateUI(string name) => new GameObject(name, true);

		public Transform transform { get; private set; }
		public GameObject gameObject => this;
		public bool activeSelf => activeSelfField;
		public bool activeInHierarchy => activeSelfField && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

		void Attach(Component c)
		{
			c.gameObject = this;
			components.Add(c);
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type type)
		{
			foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (GetComponent(req.Type) == null)
					AddComponent(req.Type);
			if (typeof(Transform).IsAssignableFrom(type))
				return transform;
			var c = (Component)Activator.CreateInstance(type, true);
			Attach(c);
			Player.ComponentAdded(c);
			return c;
		}

		public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
		public Component GetComponent(Type type) => components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));
		public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();
		public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();
		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			var list = new List<T>();
			foreach (var go in Player.Walk(this, includeInactive))
				list.AddRange(go.GetComponents<T>());
			return list.ToArray();
		}

		public void SetActive(bool value)
		{
			if (activeSelfField == value) return;
			bool wasActive = activeInHierarchy;
			activeSelfField = value;
			if (wasActive != activeInHierarchy)
				Player.ActiveChanged(this, activeInHierarchy);
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;
		public T GetComponent<T>() => gameObject.GetComponent<T>();
		public Component GetComponent(Type type) => gameObject.GetComponent(type);
		public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
		public override string name { get => gameObject?.name; set => gameObject.name = value; }
	}

	public class Behaviour : Component
	{
		bool enabledField = true;
		public bool enabled
		{
			get => enabledField;
			set
			{
				if (enabledField == value) return;
				enabledField = value;
				if (gameObject != null && gameObject.activeInHierarchy && this is MonoBehaviour mb && mb.awoken)
					Player.Send(this, value ? "OnEnable" : "OnDisable");
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, started;

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (!gameObject.activeInHierarchy)
			{
				Debug.LogError($"Coroutine couldn't be started because the game object '{name}' is inactive!");
				return null;
			}
			return Player.StartCoroutine(this, routine);
		}
		public void StopAllCoroutines() => Player.StopCoroutines(this);
	}

	public class Transform : Component, IEnumerable
	{
		internal Transform parentField;
		internal readonly List<Transform> children = new List<Transform>();
		public Vector3 localPosition { get; set; }
		public Vector3 localScale { get; set; } = Vector3.one;
		public Quaternion rotation { get; set; } = Quaternion.identity;

		public Transform parent { get => parentField; set => SetParent(value); }

		/// <summary>
		/// Parent rotation plays no part in lossyScale or position here, while Unity's transform
		/// applies it.
		/// </summary>
		public Vector3 lossyScale => parentField == null ? localScale : Vector3.Scale(parentField.lossyScale, localScale);
		public Vector3 position
		{
			get => parentField == null ? localPosition : parentField.position + Vector3.Scale(parentField.lossyScale, localPosition);
			set
			{
				if (parentField == null) { localPosition = value; return; }
				var s = parentField.lossyScale;
				var d = value - parentField.position;
				localPosition = new Vector3(s.x == 0 ? 0 : d.x / s.x, s.y == 0 ? 0 : d.y / s.y, s.z == 0 ? 0 : d.z / s.z);
			}
		}

		public void SetParent(Transform newParent) => SetParent(newParent, true);
		public void SetParent(Transform newParent, bool worldPositionStays)
		{
			var world = position;
			bool wasActive = gameObject.activeInHierarchy;
			if (parentField != null) parentField.children.Remove(this);
			else Player.UnregisterRoot(gameObject);
			parentField = newParent;
			if (newParent != null) newParent.children.Add(this);
			else Player.RegisterRoot(gameObject);
			if (worldPositionStays) position = world;
			if (wasActive != gameObject.activeInHierarchy)
				Player.ActiveChanged(gameObject, gameObject.activeInHierarchy);
		}
		public void SetAsLastSibling()
		{
			if (parentField == null) return;
			parentField.children.Remove(this);
			parentField.children.Add(this);
		}
		/// <summary>
		/// Matches only a direct child's exact name; Unity's Find also accepts a slash-separated
		/// path to deeper descendants.
		/// </summary>
		public Transform Find(string childName) => children.FirstOrDefault(c => c.gameObject.name == childName);
		public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
	}

	public class RectTransform : Transform
	{
		public Vector2 anchoredPosition { get; set; }
		public Vector2 sizeDelta { get; set; }
		public Vector2 anchorMin { get; set; }
		public Vector2 anchorMax { get; set; }
		public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
	}

	/// <summary>Loads ScriptableObject assets shipped as JSON in a Resources folder beside the game assembly.</summary>
	public static class Resources
	{
		/// <summary>
		/// Only ScriptableObject types stored as JSON load here, and other types give null; Unity
		/// loads any asset type from its built resources.
		/// </summary>
		public static T Load<T>(string path) where T : Object
		{
			var dir = System.IO.Path.GetDirectoryName(new Uri(typeof(T).Assembly.CodeBase).LocalPath);
			var file = System.IO.Path.Combine(dir, "Resources", path + ".json");
			if (!typeof(ScriptableObject).IsAssignableFrom(typeof(T)) || !System.IO.File.Exists(file))
				return null;
			var asset = (T)Activator.CreateInstance(typeof(T), true);
			Newtonsoft.Json.JsonConvert.PopulateObject(System.IO.File.ReadAllText(file), asset);
			asset.name = path;
			return asset;
		}
	}
}
