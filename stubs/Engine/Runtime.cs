// Stand-in for the Unity engine (plain, headless): time, input, logging, preferences, resources, assets and yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class Time
	{
		public static float deltaTime { get; internal set; }
		public static float time { get; internal set; }
		public static int frameCount { get; internal set; }
		public static float timeScale { get; set; } = 1f;
	}

	public enum KeyCode { None = 0, Escape = 27 }

	public static class Input
	{
		public static bool GetKeyDown(KeyCode key) { return Engine.keysDown.Contains(key); }
	}

	public static class Physics
	{
		public static Vector3 gravity { get; set; } = new Vector3(0, -9.81f, 0);
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
	}

	public static class Screen
	{
		public static int sleepTimeout { get; set; }
	}

	public enum RuntimePlatform { Android = 11 }

	public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		public static event LogCallback logMessageReceived;

		/// <summary>
		/// Always reports Android, whatever the host runs on; Unity reports the platform actually
		/// running.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }

		// Stand-in only: what the game asked the device to open, and whether it asked to quit.
		public static string lastOpenedURL;
		public static bool quitRequested;

		public static void OpenURL(string url)
		{
			// Nothing is opened: the address is only recorded and logged, while Unity hands it to
			// the device to open.
			lastOpenedURL = url;
			Debug.Log("Application.OpenURL " + url);
		}

		public static void Quit()
		{
			// The process keeps running and only the flag is set and a line logged, whereas Unity
			// closes the player.
			quitRequested = true;
			Debug.Log("Application.Quit");
		}

		internal static void Raise(string condition, string stackTrace, LogType type)
		{
			LogCallback handler = logMessageReceived;
			if (handler != null) handler(condition, stackTrace, type);
		}

		internal static void ClearHandlers() { logMessageReceived = null; }
	}

	public static class Debug
	{
		// Stand-in only: where log lines go (the console's error stream unless a host says otherwise).
		public static TextWriter output = Console.Error;

		public static void Log(object message) { Write(message, LogType.Log); }
		public static void LogWarning(object message) { Write(message, LogType.Warning); }
		public static void LogError(object message) { Write(message, LogType.Error); }

		public static void LogException(Exception exception)
		{
			Write(exception.GetType().FullName + ": " + exception.Message, LogType.Exception, exception.StackTrace ?? string.Empty);
		}

		static void Write(object message, LogType type, string stackTrace = null)
		{
			string text = message == null ? "Null" : message.ToString();
			TextWriter writer = output;
			if (writer != null)
			{
				lock (writer) writer.WriteLine((type == LogType.Log ? string.Empty : type + ": ") + text + (type == LogType.Exception ? "\n" + stackTrace : string.Empty));
			}
			// Handlers run on whichever thread logged, unlike Unity, whose logMessageReceived
			// fires only on the main thread.
			Application.Raise(text, stackTrace ?? string.Empty, type);
		}
	}

	public static class PlayerPrefs
	{
		static readonly Dictionary<string, object> values = new Dictionary<string, object>();
		static string file;

		// Stand-in only: the file the preferences are kept in; setting it loads what the file holds.
		public static string FilePath
		{
			get { return file; }
			set
			{
				file = value;
				values.Clear();
				if (file == null || !File.Exists(file)) return;
				foreach (var entry in JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(file)))
				{
					JsonElement v = entry.Value;
					if (v.ValueKind == JsonValueKind.String) values[entry.Key] = v.GetString();
					else if (v.TryGetProperty("f", out JsonElement f)) values[entry.Key] = f.GetSingle();
					else values[entry.Key] = v.GetProperty("i").GetInt32();
				}
			}
		}

		public static int GetInt(string key, int defaultValue = 0) { return values.TryGetValue(key, out object v) && v is int i ? i : defaultValue; }
		public static float GetFloat(string key, float defaultValue = 0f) { return values.TryGetValue(key, out object v) && v is float f ? f : defaultValue; }
		public static string GetString(string key, string defaultValue = "") { return values.TryGetValue(key, out object v) && v is string s ? s : defaultValue; }
		public static void SetInt(string key, int value) { Set(key, value); }
		public static void SetFloat(string key, float value) { Set(key, value); }
		public static void SetString(string key, string value) { Set(key, value ?? string.Empty); }
		public static bool HasKey(string key) { return values.ContainsKey(key); }
		public static void DeleteKey(string key) { if (values.Remove(key)) Save(); }

		public static void DeleteAll()
		{
			values.Clear();
			Save();
		}

		static void Set(string key, object value)
		{
			// When FilePath is set, each change rewrites the whole file at once; Unity keeps
			// changes in memory until Save is called or the application quits.
			values[key] = value;
			Save();
		}

		public static void Save()
		{
			if (file == null) return;
			var data = new Dictionary<string, object>();
			foreach (var entry in values)
			{
				if (entry.Value is string) data[entry.Key] = entry.Value;
				else if (entry.Value is float f) data[entry.Key] = new Dictionary<string, float> { { "f", f } };
				else data[entry.Key] = new Dictionary<string, int> { { "i", (int)entry.Value } };
			}
			File.WriteAllText(file, JsonSerializer.Serialize(data));
		}
	}

	public static class Resources
	{
		static readonly Dictionary<string, Object> registered = new Dictionary<string, Object>();
		static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

		// Stand-in only: the folder that holds the text resources, and the objects a host registers under a path.
		public static string Folder = Path.Combine(AppContext.BaseDirectory, "Resources");

		public static void Register(string path, Object obj) { registered[path] = obj; }

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

		public static Object Load(string path, Type type)
		{
			if (registered.TryGetValue(path, out Object obj) && type.IsInstanceOfType(obj)) return obj;
			string key = type.Name + ":" + path;
			if (loaded.TryGetValue(key, out obj)) return obj;
			string dir = Path.Combine(Folder, Path.GetDirectoryName(path) ?? string.Empty);
			string[] files = Directory.Exists(dir) ? Directory.GetFiles(dir, Path.GetFileName(path) + ".*") : new string[0];
			// Sprite, Texture, Texture2D and AudioClip give a new empty object even when no file
			// matches, so these loads never return null; Unity returns null for a path with no
			// asset.
			if (files.Length > 0 && type.IsAssignableFrom(typeof(TextAsset)))
				obj = new TextAsset(File.ReadAllBytes(files[0]));
			else if (type == typeof(Sprite) || type == typeof(Texture2D) || type == typeof(Texture) || type == typeof(AudioClip))
				obj = (Object)Activator.CreateInstance(type == typeof(Texture) ? typeof(Texture2D) : type, true);
			if (obj == null) return null;
			obj.name = Path.GetFileName(path);
			loaded[key] = obj;
			return obj;
		}
	}

	public class TextAsset : Object
	{
		readonly byte[] data;

		public TextAsset() : this(new byte[0]) { }
		internal TextAsset(byte[] data) { this.data = data; }

		public string text { get { return System.Text.Encoding.UTF8.GetString(data); } }
		public byte[] bytes { get { return data; } }
	}

	public class Texture : Object { }

	public class Texture2D : Texture
	{
		public Texture2D() { }
		public Texture2D(int width, int height) { }

		// Keeps nothing (nothing is drawn); tells only whether the bytes are a PNG or JPEG image.
		public bool LoadImage(byte[] bytes)
		{
			return bytes != null && bytes.Length > 2 && ((bytes[0] == 0x89 && bytes[1] == (byte)'P') || (bytes[0] == 0xFF && bytes[1] == 0xD8));
		}
	}

	public class Sprite : Object { }

	public class AudioClip : Object
	{
		public float length { get; set; } = 1f;
	}

	public class AudioSource : Behaviour
	{
		float startTime;
		bool playing;

		public AudioClip clip;
		public float volume = 1f;
		public float pitch = 1f;
		public bool loop;

		public bool isPlaying { get { return playing && (loop || (clip != null && Time.time - startTime < clip.length / Mathf.Max(pitch, 0.01f))); } }

		public void Play()
		{
			playing = true;
			startTime = Time.time;
		}

		public void Stop() { playing = false; }
	}

	public class Camera : Behaviour
	{
		public float aspect = 16f / 9f;
	}

	public class Canvas : Behaviour { }

	public class Material : Object
	{
		public Texture mainTexture;
		public Color color = Color.white;
	}

	public class Renderer : Component
	{
		Material own;
		public bool enabled = true;
		public Material material { get { return own ?? (own = new Material()); } set { own = value; } }
	}

	public class MeshRenderer : Renderer { }

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute { }

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		/// <summary>
		/// Only one required type can be given, while Unity's RequireComponent also takes two or
		/// three.
		/// </summary>
		public Type m_Type0;
		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
	}

	public class YieldInstruction { }

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}
}
