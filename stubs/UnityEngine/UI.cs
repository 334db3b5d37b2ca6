// Stand-in for Unity's UI, TextMeshPro, Video and EventSystems modules: the widgets the scripts
// use, holding their state for the player's `click`, `type` and `show` commands. Written from the
// scripts' calls; not Unity's code.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	/// <summary>
	/// Runtime listeners come and go with Add/RemoveListener; persistent ones stand for what the
	/// scene wires in the editor, and RemoveAllListeners leaves them, as in Unity.
	/// </summary>
	public class UnityEvent : IInstantiateCopy
	{
		readonly List<UnityAction> persistent = new List<UnityAction>();
		readonly List<UnityAction> runtime = new List<UnityAction>();
		public void AddPersistentListener(UnityAction call) => persistent.Add(call);
		public void AddListener(UnityAction call) => runtime.Add(call);
		public void RemoveListener(UnityAction call) => runtime.Remove(call);
		public void RemoveAllListeners() => runtime.Clear();
		public void Invoke()
		{
			foreach (var call in persistent.ToArray()) call();
			foreach (var call in runtime.ToArray()) call();
		}
		object IInstantiateCopy.CopyForInstantiate()
		{
			var copy = (UnityEvent)Activator.CreateInstance(GetType(), true);
			copy.persistent.AddRange(persistent);
			return copy;
		}
	}

	public class UnityEvent<T0> : IInstantiateCopy
	{
		readonly List<UnityAction<T0>> persistent = new List<UnityAction<T0>>();
		readonly List<UnityAction<T0>> runtime = new List<UnityAction<T0>>();
		public void AddPersistentListener(UnityAction<T0> call) => persistent.Add(call);
		public void AddListener(UnityAction<T0> call) => runtime.Add(call);
		public void RemoveListener(UnityAction<T0> call) => runtime.Remove(call);
		public void RemoveAllListeners() => runtime.Clear();
		public void Invoke(T0 arg)
		{
			foreach (var call in persistent.ToArray()) call(arg);
			foreach (var call in runtime.ToArray()) call(arg);
		}
		object IInstantiateCopy.CopyForInstantiate()
		{
			var copy = (UnityEvent<T0>)Activator.CreateInstance(GetType(), true);
			copy.persistent.AddRange(persistent);
			return copy;
		}
	}
}

namespace UnityEngine.EventSystems
{
	public class PointerEventData
	{
		public enum InputButton { Left, Right, Middle }
		public InputButton button { get; set; }
	}

	public interface IPointerClickHandler
	{
		void OnPointerClick(PointerEventData eventData);
	}
}

namespace UnityEngine.UI
{
	using UnityEngine.Events;

	public class Graphic : Behaviour
	{
		public Color color { get; set; } = Color.white;
	}

	public class Image : Graphic
	{
		public Sprite sprite { get; set; }
	}

	public class Text : Graphic
	{
		public string text { get; set; } = "";
	}

	public class Selectable : Behaviour
	{
		public bool interactable { get; set; } = true;
		public Image image => GetComponent<Image>();
	}

	public class Button : Selectable
	{
		public class ButtonClickedEvent : UnityEvent { }
		public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();
	}

	public class Toggle : Selectable
	{
		public class ToggleEvent : UnityEvent<bool> { }
		bool isOnField;
		public ToggleEvent onValueChanged { get; } = new ToggleEvent();
		/// <summary>
		/// Setting group here only stores it, while Unity's Toggle.group setter also registers the
		/// toggle with that group; a group sees a toggle only after RegisterToggle.
		/// </summary>
		public ToggleGroup group { get; set; }
		public bool isOn
		{
			get => isOnField;
			set
			{
				if (isOnField == value) return;
				// Unity keeps a grouped toggle on when turning it off would leave none on and
				// allowSwitchOff is false, but this setter ignores allowSwitchOff and always lets
				// it go off.
				isOnField = value;
				if (value && group != null)
					foreach (var other in group.toggles.Where(t => t != this && t.isOn))
						other.isOn = false;
				onValueChanged.Invoke(value);
			}
		}
	}

	/// <summary>At most one of its toggles is on; with allowSwitchOff false a click cannot turn the chosen one off.</summary>
	public class ToggleGroup : Behaviour
	{
		internal readonly List<Toggle> toggles = new List<Toggle>();
		public bool allowSwitchOff { get; set; }
		public void RegisterToggle(Toggle toggle)
		{
			toggles.Add(toggle);
			toggle.group = this;
		}
	}

	public class Slider : Selectable
	{
		public float minValue { get; set; } = 0f;
		public float maxValue { get; set; } = 1f;
		float valueField;
		/// <summary>
		/// Unity's Slider fires onValueChanged when the value changes, but this stub has no such
		/// event.
		/// </summary>
		public float value { get => valueField; set => valueField = Mathf.Clamp(value, minValue, maxValue); }
	}
}

namespace TMPro
{
	using UnityEngine;
	using UnityEngine.Events;

	public class TMP_Text : UnityEngine.UI.Graphic
	{
		public string text { get; set; } = "";
	}
	public class TextMeshProUGUI : TMP_Text { }
	public class TextMeshPro : TMP_Text { }

	public class TMP_InputField : UnityEngine.UI.Selectable
	{
		public class OnChangeEvent : UnityEvent<string> { }
		string textField = "";
		public OnChangeEvent onValueChanged { get; } = new OnChangeEvent();
		public string text
		{
			get => textField;
			set
			{
				if (textField == value) return;
				textField = value ?? "";
				onValueChanged.Invoke(textField);
			}
		}
	}
}

namespace UnityEngine.Video
{
	/// <summary>Placeholder art: only a name.</summary>
	public class VideoClip : Object { }

	/// <summary>Holds the clip and speed; no video is decoded.</summary>
	public class VideoPlayer : Behaviour
	{
		public VideoClip clip { get; set; }
		public float playbackSpeed { get; set; } = 1f;
	}
}
