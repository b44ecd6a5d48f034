using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Example
{
	// Does the engine's part for the game scene: loads it, runs frames and passes on a player's actions.
	public class GameHost
	{
		public const float FrameTime = 0.02f;

		readonly string serverUrl;
		readonly float speed;

		public GameHost(string serverUrl, string prefsFile, float speed = 1f)
		{
			this.serverUrl = serverUrl;
			this.speed = speed;
			Engine.Reset();
			PlayerPrefs.FilePath = prefsFile;
		}

		public void Start()
		{
			SceneManager.AddScene("Game", GameScene.Build(serverUrl));
			SceneManager.LoadScene("Game");
			Engine.Step(FrameTime);
		}

		// Runs frames for this many seconds of game time, paced so that game time goes `speed` times as fast as real time.
		public void Run(float seconds)
		{
			var clock = Stopwatch.StartNew();
			for (float t = 0; t < seconds; t += FrameTime)
			{
				Engine.Step(FrameTime);
				int ahead = (int)((t + FrameTime) / speed * 1000 - clock.ElapsedMilliseconds);
				if (ahead > 0) Thread.Sleep(ahead);
			}
		}

		// Runs frames until the condition holds or the game time runs out (never before a few real seconds, as the server answers
		// in real time); tells whether it held.
		public bool RunUntil(Func<bool> condition, float seconds)
		{
			var clock = Stopwatch.StartNew();
			for (float t = 0; t < seconds || clock.ElapsedMilliseconds < 5000; t += 0.1f)
			{
				if (condition()) return true;
				Run(0.1f);
			}
			return condition();
		}

		// One action of the player, as a line: click NAME [N], type NAME TEXT, choose NAME INDEX, toggle NAME, key escape, wait SECONDS, quit.
		public bool Do(string line)
		{
			string[] words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0) return true;
			switch (words[0])
			{
				case "click":
					{
						Button button = Find<Button>(words[1], words.Length > 2 ? int.Parse(words[2]) : 0);
						if (button == null || !button.interactable) return Missing(words[1]);
						button.onClick.Invoke();
						break;
					}
				case "type":
					{
						InputField input = Find<InputField>(words[1]);
						if (input == null) return Missing(words[1]);
						input.text = words.Length > 2 ? words[2] : string.Empty;
						input.onEndEdit.Invoke(input.text);
						break;
					}
				case "choose":
					{
						Dropdown dropdown = Find<Dropdown>(words[1]);
						if (dropdown == null) return Missing(words[1]);
						dropdown.value = int.Parse(words[2]);
						break;
					}
				case "toggle":
					{
						Toggle toggle = Find<Toggle>(words[1]);
						if (toggle == null) return Missing(words[1]);
						toggle.isOn = !toggle.isOn;
						break;
					}
				case "key":
					if (words.Length < 2 || words[1] != "escape") return Missing(line);
					Engine.PressKey(KeyCode.Escape);
					break;
				case "wait":
					Run(float.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture));
					return true;
				case "quit":
					return false;
				default:
					return Missing(line);
			}
			Run(0.3f);
			return true;
		}

		bool Missing(string what)
		{
			Console.WriteLine("? nothing to do for: " + what);
			return true;
		}

		// The active object of that name with a T, the last drawn (topmost) one unless a 1-based index is given.
		public static T Find<T>(string name, int index = 0) where T : Component
		{
			List<T> found = Live().Where(go => go.name == name || go.name == name + "(Clone)").Select(go => go.GetComponent<T>()).Where(c => c != null).ToList();
			if (found.Count == 0) return null;
			return index > 0 ? (index <= found.Count ? found[index - 1] : null) : found[found.Count - 1];
		}

		// Active objects, depth first in drawing order.
		public static IEnumerable<GameObject> Live()
		{
			var stack = new Stack<GameObject>(Engine.Roots().Reverse());
			while (stack.Count > 0)
			{
				GameObject go = stack.Pop();
				if (!go.activeSelf) continue;
				yield return go;
				for (int i = go.transform.childCount - 1; i >= 0; i--) stack.Push(go.transform.GetChild(i).gameObject);
			}
		}

		// What is on screen: each active screen, panel and popup with its visible texts, fields and buttons.
		public static string Screen()
		{
			var text = new StringBuilder();
			var rows = new List<string>();
			foreach (GameObject go in Live())
			{
				if (GameScene.IsPanel(go)) rows.Add("== " + go.name.Replace("(Clone)", string.Empty));
				var line = new List<string>();
				foreach (Component c in go.GetComponents<Component>())
				{
					if (c is Text t && t.text != string.Empty && go.GetComponentInParent<Selectable>() == null) line.Add(Dimmed(go) ? "~" + t.text + "~" : t.text.Replace("\n", " / "));
					if (c is Image image && image.sprite != null && int.TryParse(image.sprite.name, out int sign)) line.Add(Dimmed(go) ? "~signe " + (sign + 1) + "~" : "signe " + (sign + 1));
					if (c is InputField input) line.Add(go.name + ": [" + input.text + "]" + (input.colors.normalColor == Color.white ? string.Empty : " (invalide)"));
					if (c is Dropdown dropdown) line.Add(go.name + ": [" + (dropdown.captionText != null ? dropdown.captionText.text : dropdown.value.ToString()) + "]");
					if (c is Toggle toggle) line.Add(go.name + ": " + (toggle.isOn ? "[x]" : "[ ]"));
					if (c is Button button) line.Add("<" + go.name + Caption(go) + (button.interactable ? string.Empty : " inactif") + (go.GetComponent<Image>() != null && go.GetComponent<Image>().color != Color.white ? " *" : string.Empty) + ">");
				}
				if (line.Count == 0) continue;
				string row = "  " + string.Join("  ", line);
				if (line.Count == 1 && line[0].StartsWith("<") && rows[^1].EndsWith(">") && rows[^1].Length < 100) rows[^1] += row;
				else rows.Add(row);
			}
			foreach (string row in rows) text.AppendLine(row);
			return text.ToString();
		}

		static string Caption(GameObject button)
		{
			Text caption = button.GetComponentInChildren<Text>();
			return caption != null && caption.text != string.Empty ? ": " + caption.text : string.Empty;
		}

		// A ball that the game greyed out (a number or sign that missed).
		static bool Dimmed(GameObject go)
		{
			for (Transform t = go.transform; t != null; t = t.parent)
				if (t.GetComponent<Image>() != null && t.GetComponent<Image>().color.a < 0.5f) return true;
			return false;
		}
	}
}
