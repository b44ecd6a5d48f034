// Stand-in for the Unity engine's UI, events and scene loading (plain, headless: nothing is drawn).
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	public abstract class UnityEventBase
	{
		protected readonly List<Delegate> calls = new List<Delegate>();

		internal UnityEventBase Clone(Func<Delegate, Delegate> map)
		{
			var copy = (UnityEventBase)Activator.CreateInstance(GetType(), true);
			foreach (Delegate d in calls) copy.calls.Add(map(d));
			return copy;
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { calls.Add(call); }
		public void Invoke() { foreach (UnityAction call in calls.ToArray()) call(); }
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) { calls.Add(call); }
		public void Invoke(T0 arg0) { foreach (UnityAction<T0> call in calls.ToArray()) call(arg0); }
	}
}

namespace UnityEngine.UI
{
	public class Graphic : Behaviour
	{
		public Color color = Color.white;
	}

	public class MaskableGraphic : Graphic { }

	public class Text : MaskableGraphic
	{
		public string text = string.Empty;
	}

	public class Image : MaskableGraphic
	{
		public Sprite sprite;
	}

	public class RawImage : MaskableGraphic
	{
		public Texture texture;
	}

	[Serializable]
	public struct ColorBlock
	{
		public Color normalColor;
	}

	public class Selectable : Behaviour
	{
		public bool interactable = true;
		public ColorBlock colors = new ColorBlock { normalColor = Color.white };
	}

	public class Button : Selectable
	{
		[Serializable]
		public class ButtonClickedEvent : UnityEvent { }

		public ButtonClickedEvent onClick = new ButtonClickedEvent();
	}

	public class InputField : Selectable
	{
		[Serializable]
		public class OnChangeEvent : UnityEvent<string> { }

		[Serializable]
		public class SubmitEvent : UnityEvent<string> { }

		[SerializeField] string m_Text = string.Empty;
		public OnChangeEvent onValueChanged = new OnChangeEvent();
		public SubmitEvent onEndEdit = new SubmitEvent();

		public string text
		{
			get { return m_Text; }
			set
			{
				value = value ?? string.Empty;
				if (m_Text == value) return;
				m_Text = value;
				onValueChanged.Invoke(value);
			}
		}
	}

	public class Toggle : Selectable
	{
		[Serializable]
		public class ToggleEvent : UnityEvent<bool> { }

		[SerializeField] bool m_IsOn;
		public ToggleEvent onValueChanged = new ToggleEvent();

		public bool isOn
		{
			get { return m_IsOn; }
			set
			{
				if (m_IsOn == value) return;
				m_IsOn = value;
				onValueChanged.Invoke(value);
			}
		}
	}

	public class Dropdown : Selectable
	{
		[Serializable]
		public class OptionData
		{
			public string text;

			public OptionData(string text) { this.text = text; }
		}

		[Serializable]
		public class DropdownEvent : UnityEvent<int> { }

		[SerializeField] List<OptionData> m_Options = new List<OptionData>();
		[SerializeField] int m_Value;
		public Text captionText;
		public DropdownEvent onValueChanged = new DropdownEvent();

		public List<OptionData> options { get { return m_Options; } }

		public int value
		{
			get { return m_Value; }
			set
			{
				value = Mathf.Clamp(value, 0, Mathf.Max(m_Options.Count - 1, 0));
				if (m_Value == value) return;
				m_Value = value;
				RefreshShownValue();
				onValueChanged.Invoke(value);
			}
		}

		public void ClearOptions()
		{
			m_Options.Clear();
			m_Value = 0;
			RefreshShownValue();
		}

		public void AddOptions(List<string> texts)
		{
			foreach (string t in texts) m_Options.Add(new OptionData(t));
			RefreshShownValue();
		}

		public void RefreshShownValue()
		{
			if (captionText != null) captionText.text = m_Value < m_Options.Count ? m_Options[m_Value].text : string.Empty;
		}
	}
}

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		public string name { get; internal set; }
	}

	public static class SceneManager
	{
		static readonly List<KeyValuePair<string, GameObject>> scenes = new List<KeyValuePair<string, GameObject>>();
		static Scene active;
		static string pending;

		// Stand-in only: a host registers each scene as a prefab whose children are the scene's root objects; loading a scene instantiates it.
		public static void AddScene(string name, GameObject scenePrefab) { scenes.Add(new KeyValuePair<string, GameObject>(name, scenePrefab)); }

		/// <summary>
		/// Before any scene is loaded, this gives a Scene whose name is null. In Unity, a scene is
		/// always active.
		/// </summary>
		public static Scene GetActiveScene() { return active; }

		internal static void Clear()
		{
			scenes.Clear();
			pending = null;
		}

		public static void LoadScene(string sceneName) { pending = sceneName; }

		internal static void LoadPending()
		{
			if (pending == null) return;
			string name = pending;
			pending = null;
			int index = scenes.FindIndex(s => s.Key == name);
			if (index < 0)
			{
				Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
				return;
			}
			foreach (GameObject go in Engine.Roots()) if (!go.dontDestroyOnLoad) Engine.DestroyNow(go);
			active = new Scene { name = name };
			GameObject root = (GameObject)Object.Instantiate(scenes[index].Value);
			foreach (Transform child in root.transform) child.SetParent(null);
			Engine.DestroyNow(root);
		}
	}
}
